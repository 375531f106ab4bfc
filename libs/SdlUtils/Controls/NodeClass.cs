using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SdlUtils.Controls
{
    /// <summary>The charge screen's tree: the categories, each with the products that may be charged.</summary>
    public class NodeClass
    {
        /// <summary>A category (ParentID -1, ID its ProductTypeID) or a product under one (ID its ProductID).</summary>
        public class Node
        {
            public int ID;
            public int ParentID = -1;
            public string Text = "";
            public bool IsProduct;
        }

        /// <summary>
        /// The active categories and their active products that are not hidden; of the rooms only pRoomID (the room of the
        /// reservation charged); where the terminal pActiveTerminalID has categories linked (SxPosTerminalCategories), only those.
        /// </summary>
        public static List<Node> LoadChargeNodes(int pRoomID, int pActiveTerminalID)
        {
            List<int> lTerminalTypes = SdlData.GetTable("SELECT DISTINCT CategoryID FROM SxPosTerminalCategories WITH (NOLOCK) WHERE PosTerminalID = " + pActiveTerminalID)
                                              .Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "CategoryID")).ToList();
            List<Node> lNodes = new List<Node>();
            foreach (SdhProductType lType in SdlCache.ProductTypes.Where(T => T.IsActive && (lTerminalTypes.Count == 0 || lTerminalTypes.Contains(T.ProductTypeID))).OrderBy(T => T.Name))
            {
                List<Node> lProducts = SdlCache.Products.Where(P => P.ProductTypeID == lType.ProductTypeID && P.IsActive && !P.IsHidden && (!lType.IsAccommodation || P.ProductID == pRoomID))
                                                        .OrderBy(P => P.Name).Select(P => new Node() { ID = P.ProductID, ParentID = lType.ProductTypeID, Text = P.Name, IsProduct = true }).ToList();
                if (lProducts.Count > 0)
                {
                    lNodes.Add(new Node() { ID = lType.ProductTypeID, Text = lType.Name });
                    lNodes.AddRange(lProducts);
                }
            }
            return lNodes;
        }
    }
}
