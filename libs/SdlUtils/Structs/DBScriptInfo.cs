namespace SdlUtils.Structs
{
    /// <summary>One script of UpdateDB.xml, as stored in SsScripts.</summary>
    public struct DBScriptInfo
    {
        public int mScriptID;
        public string mName;
        public bool mReplicationOnly;
        public string mScript;
    }
}
