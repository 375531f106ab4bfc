using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>A contact's profile instances (SxContactProfileInstance) as they were and as they are to be.</summary>
    public struct SavedContactIntanceStruct
    {
        public List<int> OldInstances;
        public List<int> NewInstances;
    }
}
