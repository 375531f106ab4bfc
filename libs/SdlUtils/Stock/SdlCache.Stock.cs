using System.Collections.Generic;
using System.Linq;

namespace SdlUtils
{
    public partial class SdlCache
    {
        /// <summary>True where a POS terminal takes the stock of one of the categories from the storage area (SxPosTerminalCategories).</summary>
        public static bool IsCategoryAndStorageLinkedToTerminal(List<int> pCategoryIDs, int pStorageAreaID)
        {
            return Terminals.Any(T => T.CategoryStoragePrinterList.Any(C => C.StorageAreaID == pStorageAreaID && C.CategoryID > 0 && pCategoryIDs.Contains(C.CategoryID)));
        }
    }
}
