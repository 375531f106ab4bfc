using System.Data;

namespace SdlUtils.Structs
{
    /// <summary>A parameter of a query: its name (with @), type and value.</summary>
    public struct DBParam
    {
        public string Name;
        public DbType DBType;
        public object Value;
    }
}
