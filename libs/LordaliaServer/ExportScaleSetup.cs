using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DatabaseHandlers;
using SdlUtils;
using SdlUtils.Structs;

namespace LordaliaServer.Services
{
    /// <summary>
    /// The setup of an HL label scale: which products it sells under which PLU, and the EAN prefix of its barcodes
    /// (SdVenue.ScaleEANCode; a barcode is the prefix, the 5-digit PLU, the weight or price and a check digit). The CSV file
    /// is what the scale imports: a line a product it sells.
    /// </summary>
    public class ExportScaleSetup
    {
        readonly string mCSV = "";

        /// <summary>The export of the list's products that the scale sells; the CSV is made only where pGenerateCSV.</summary>
        public ExportScaleSetup(int pEANCode, bool pGenerateCSV, List<ScaleSetupListItem> pScaleSetupList)
        {
            if (!pGenerateCSV)
            {
                return;
            }
            StringBuilder lCSV = new StringBuilder("PLU,Name,Description,Price,Barcode\r\n");
            foreach (ScaleSetupListItem lItem in (pScaleSetupList ?? new List<ScaleSetupListItem>()).Where(I => I.SoldViaScale).OrderBy(I => I.PLU))
            {
                lCSV.Append(lItem.PLU.ToString(CultureInfo.InvariantCulture) + "," + quoted(lItem.ProductName) + "," + quoted(lItem.Description) + "," +
                            lItem.Price.ToString("0.00", CultureInfo.InvariantCulture) + "," + pEANCode.ToString("00", CultureInfo.InvariantCulture) + lItem.PLU.ToString("00000", CultureInfo.InvariantCulture) + "\r\n");
            }
            mCSV = lCSV.ToString();
        }

        /// <summary>
        /// Keeps the scale's EAN prefix and, for each product of the list, whether the scale sells it and its PLU. False, with
        /// nothing kept, where a product the scale sells has no PLU of 1 to 99999 or shares its PLU with another.
        /// </summary>
        public static bool SaveScaleSetup(int pEANCode, List<ScaleSetupListItem> pScaleSetupList)
        {
            List<ScaleSetupListItem> lList = pScaleSetupList ?? new List<ScaleSetupListItem>();
            List<ScaleSetupListItem> lSold = lList.Where(I => I.SoldViaScale).ToList();
            if (lSold.Any(I => I.PLU < 1 || I.PLU > 99999) || lSold.Select(I => I.PLU).Distinct().Count() < lSold.Count)
            {
                return false;
            }
            using (DatabaseHandlers.DatabaseInterface.IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("UPDATE SdVenue SET ScaleEANCode = " + pEANCode + " WHERE VenueID = " + SdlCache.ActiveVenue.VenueID, null);
                lDb.ExecuteNonQuery();
                foreach (ScaleSetupListItem lItem in lList)
                {
                    lDb.CreateCommand("UPDATE SdlProducts SET SoldViaScale = " + DatabaseHandler.SQLBoolean(lItem.SoldViaScale) + ", ScaleProductID = " + SBase.Utils.SQLSetIdStr(lItem.PLU) +
                                      " WHERE ProductID = " + lItem.ProductID, null);
                    lDb.ExecuteNonQuery();
                }
            }
            return true;
        }

        /// <summary>The CSV file (UTF-8; empty where it was not made).</summary>
        public byte[] DownloadCSVFile()
        {
            return Encoding.UTF8.GetBytes(mCSV);
        }

        static string quoted(string pText)
        {
            return "\"" + (pText ?? "").Replace("\"", "\"\"") + "\"";
        }
    }
}
