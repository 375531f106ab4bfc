using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// The profile of contacts: classes (a sport, a diet; SdlProfileClasses), their instances (golf, vegetarian; SdlProfileInstances)
    /// and the instances each contact has (SxContactProfileInstance). A multi class lets a contact hold more than one of its instances.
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

        /// <summary>The classes by name.</summary>
        public static void LoadClasses(ref List<profileClass> pClasses)
        {
            pClasses.AddRange(PosDb.Rows("SELECT ProfileClassID, Name, IsMulti FROM SdlProfileClasses WITH (NOLOCK) ORDER BY Name",
                                         (D, R) => new profileClass() { ClassID = D.SQLGetId(R, 0), Name = D.SQLGetString(R, 1), IsMulti = D.SQLGetBoolean(R, 2) }));
        }

        /// <summary>The instances of a class by name.</summary>
        public static void LoadInstances(int pClassID, ref List<profileInstance> pInstances)
        {
            pInstances.AddRange(PosDb.Rows("SELECT ProfileInstanceID, ProfileClassID, Name FROM SdlProfileInstances WITH (NOLOCK) WHERE ProfileClassID = " + pClassID + " ORDER BY Name",
                                           (D, R) => new profileInstance() { InstanceID = D.SQLGetId(R, 0), ClassID = D.SQLGetId(R, 1), Name = D.SQLGetString(R, 2) }));
        }

        /// <summary>The instances the contact has.</summary>
        public static void LoadInstanceValues(int pContactID, ref List<int> pInstances)
        {
            pInstances.AddRange(PosDb.Rows("SELECT ProfileInstanceID FROM SxContactProfileInstance WITH (NOLOCK) WHERE ContactID = " + pContactID + " ORDER BY ProfileInstanceID", (D, R) => D.SQLGetId(R, 0)));
        }

        /// <summary>Gives the contact the new instances in place of the old: an old one not among the new goes, a new one not held is added.</summary>
        public static bool SaveInstanceValues(int pContactID, List<int> pOldInstances, List<int> pNewInstances)
        {
            List<int> lNew = pNewInstances ?? new List<int>();
            foreach (int lInstance in (pOldInstances ?? new List<int>()).Except(lNew))
            {
                PosDb.Execute("DELETE FROM SxContactProfileInstance WHERE ContactID=" + pContactID + " AND ProfileInstanceID=" + lInstance);
            }
            foreach (int lInstance in lNew.Distinct())
            {
                PosDb.Execute("IF NOT EXISTS (SELECT * FROM SxContactProfileInstance WHERE ContactID=" + pContactID + " AND ProfileInstanceID=" + lInstance + ") " +
                              "INSERT INTO SxContactProfileInstance (ContactID, ProfileInstanceID) VALUES (" + pContactID + ", " + lInstance + ")");
            }
            return true;
        }

        /// <summary>Adds a class; false where the name is empty or a class has it.</summary>
        public static bool InsertClass(string pName)
        {
            string lName = (pName ?? "").Trim();
            return lName.Length > 0 && !nameTaken("SdlProfileClasses", lName, "") &&
                   PosDb.Execute("INSERT INTO SdlProfileClasses (Name, IsMulti) VALUES (" + Utils.SQLString(lName, false) + ", " + DatabaseHandler.SQLBoolean(false) + ")") > 0;
        }

        /// <summary>Adds an instance to a class; false where the class is unknown, the name empty or an instance of the class has it.</summary>
        public static bool InsertInstance(string pName, int pClassID)
        {
            string lName = (pName ?? "").Trim();
            return lName.Length > 0 && Utils.CountRows("SdlProfileClasses", "WHERE ProfileClassID = " + pClassID) > 0 && !nameTaken("SdlProfileInstances", lName, " AND ProfileClassID = " + pClassID) &&
                   PosDb.Execute("INSERT INTO SdlProfileInstances (ProfileClassID, Name) VALUES (" + pClassID + ", " + Utils.SQLString(lName, false) + ")") > 0;
        }

        /// <summary>Renames a class; false where it is unknown, the name empty or another class has it.</summary>
        public static bool Class_Rename(int pClassID, string pName)
        {
            string lName = (pName ?? "").Trim();
            return lName.Length > 0 && !nameTaken("SdlProfileClasses", lName, " AND ProfileClassID <> " + pClassID) &&
                   PosDb.Execute("UPDATE SdlProfileClasses SET Name = " + Utils.SQLString(lName, false) + " WHERE ProfileClassID = " + pClassID) > 0;
        }

        /// <summary>Renames an instance; false where it is unknown, the name empty or another instance of its class has it.</summary>
        public static bool Instance_Rename(int pInstanceID, string pName)
        {
            string lName = (pName ?? "").Trim();
            return lName.Length > 0 && !nameTaken("SdlProfileInstances", lName, " AND ProfileInstanceID <> " + pInstanceID +
                                                  " AND ProfileClassID = (SELECT ProfileClassID FROM SdlProfileInstances WHERE ProfileInstanceID = " + pInstanceID + ")") &&
                   PosDb.Execute("UPDATE SdlProfileInstances SET Name = " + Utils.SQLString(lName, false) + " WHERE ProfileInstanceID = " + pInstanceID) > 0;
        }

        /// <summary>Lets a contact hold more than one instance of the class (pMulti) or one; false for an unknown class.</summary>
        public static bool Class_ChangeMulti(int pClassID, bool pMulti)
        {
            return PosDb.Execute("UPDATE SdlProfileClasses SET IsMulti = " + DatabaseHandler.SQLBoolean(pMulti) + " WHERE ProfileClassID = " + pClassID) > 0;
        }

        /// <summary>Deletes a class with its instances, which the contacts that held them lose; false for an unknown class.</summary>
        public static bool Class_Delete(int pClassID)
        {
            string lInstances = "SELECT ProfileInstanceID FROM SdlProfileInstances WHERE ProfileClassID = " + pClassID;
            PosDb.Execute("DELETE FROM SxContactProfileInstance WHERE ProfileInstanceID IN (" + lInstances + ")");
            PosDb.Execute("DELETE FROM SdlProfileInstances WHERE ProfileClassID = " + pClassID);
            return PosDb.Execute("DELETE FROM SdlProfileClasses WHERE ProfileClassID = " + pClassID) > 0;
        }

        /// <summary>Deletes an instance, which the contacts that held it lose; false for an unknown instance.</summary>
        public static bool Instance_Delete(int pInstanceID)
        {
            PosDb.Execute("DELETE FROM SxContactProfileInstance WHERE ProfileInstanceID = " + pInstanceID);
            return PosDb.Execute("DELETE FROM SdlProfileInstances WHERE ProfileInstanceID = " + pInstanceID) > 0;
        }

        static bool nameTaken(string pTable, string pName, string pAndWhere)
        {
            return Utils.CountRows(pTable, "WHERE LOWER(Name) = " + Utils.SQLString(pName.ToLowerInvariant(), false) + pAndWhere) > 0;
        }
    }
}
