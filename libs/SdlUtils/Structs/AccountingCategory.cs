using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>A category of the accounting package's accounts (SdlGLCodes.GLAccountType) with the GL accounts the program maps to in it.</summary>
    public class AccountingCategory
    {
        public string Category = "";
        public List<string> GLAccounts = new List<string>();
    }
}
