using System.Collections.Generic;
using DatabaseHandlers;

namespace SdlUtils
{
    /// <summary>
    /// The profile of contacts: classes (a sport, a diet; IsMulti where a contact may hold more than one of its instances),
    /// their instances (a golfer, a vegetarian; SdlProfileClasses, SdlProfileInstances) and the instances each contact has
    /// (SxContactProfileInstance). They are kept where the venues share their contacts.
    /// </summary>
    public partial class SdlProfiles
    {
        public class profileClass
        {
            public int ClassID;
            public string Name = "";
            public bool IsMulti;
        }

        public class profileInstance
        {
            public int InstanceID;
            public int ClassID;
            public string Name = "";
        }

        /// <summary>The active classes by name.</summary>
        public static void LoadClasses(ref List<profileClass> pClasses)
        {
            pClasses.AddRange(PosDb.Rows("SELECT ClassID, Name, IsMulti FROM " + SdlCache.GetSharedTableName("SdlProfileClasses") + " WITH (NOLOCK) WHERE IsActive = " +
                                         DatabaseHandler.SQLBoolean(true) + " ORDER BY Name",
                                         (D, R) => new profileClass() { ClassID = D.SQLGetId(R, 0), Name = D.SQLGetString(R, 1), IsMulti = D.SQLGetBoolean(R, 2) }));
        }

        /// <summary>The active instances of a class by name.</summary>
        public static void LoadInstances(int pClassID, ref List<profileInstance> pInstances)
        {
            pInstances.AddRange(PosDb.Rows("SELECT InstanceID, ClassID, Name FROM " + SdlCache.GetSharedTableName("SdlProfileInstances") + " WITH (NOLOCK) WHERE ClassID = " + pClassID +
                                           " AND IsActive = " + DatabaseHandler.SQLBoolean(true) + " ORDER BY Name",
                                           (D, R) => new profileInstance() { InstanceID = D.SQLGetId(R, 0), ClassID = D.SQLGetId(R, 1), Name = D.SQLGetString(R, 2) }));
        }

        /// <summary>The instances the contact has, of active classes and themselves active.</summary>
        public static void LoadInstanceValues(int pContactID, ref List<int> pInstances)
        {
            pInstances.AddRange(PosDb.Rows("SELECT X.ProfileInstanceID FROM " + SdlCache.GetSharedTableName("SxContactProfileInstance") + " X WITH (NOLOCK) INNER JOIN " +
                                           SdlCache.GetSharedTableName("SdlProfileInstances") + " I WITH (NOLOCK) ON I.InstanceID = X.ProfileInstanceID INNER JOIN " +
                                           SdlCache.GetSharedTableName("SdlProfileClasses") + " C WITH (NOLOCK) ON C.ClassID = I.ClassID WHERE X.ContactID = " + pContactID +
                                           " AND I.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND C.IsActive = " + DatabaseHandler.SQLBoolean(true) + " ORDER BY X.ProfileInstanceID",
                                           (D, R) => D.SQLGetId(R, 0)));
        }
    }
}
