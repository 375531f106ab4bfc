/*
 * Thin wrappers over SdlUtils.PosEmployeeAccount and SdhPosTab for staff account features. The two
 * methods that change a tab write an activity log entry only when their call succeeds.
 */
using SdlUtils;
using System.Collections.Generic;

namespace StandalonePOS
{
    public class EmployeeAccounts
    {
        public static bool AllowEmployeeAccount(int pUserID)
        {
            return PosEmployeeAccount.AllowEmployeeAccount(pUserID);
        }

        public static bool IsStaffAcc(int pAccountID)
        {
            return PosEmployeeAccount.IsStaffAcc(pAccountID);
        }

        /// <summary>
        /// Looks up the product by ID and passes it on, so the price rules for staff see the full
        /// product. An account ID of -1 is used when none is supplied.
        /// </summary>
        public static decimal GetStaffAmount(int pProductID, decimal pAmountPrice, int pQty, int pPOSTabID, int pStorageAreaID, int pAccountID = -1)
        {
            SdhProduct pProduct = SdhProducts.GetProduct(pProductID);

            return SdlUtils.PosEmployeeAccount.GetStaffAmount(pProduct, pAmountPrice, pQty, pPOSTabID, pStorageAreaID, pAccountID);
        }

        /// <summary>
        /// The tab is loaded before the call, and the staff rate is applied to its existing
        /// transactions as one operation.
        /// </summary>
        public static bool ApplyStaffAmountToTable(int pPOSTabID, int pActiveUserID)
        {
            SdhPosTab pTab = new SdhPosTab();
            pTab.Load(pPOSTabID);
            bool lReturn = SdlUtils.PosEmployeeAccount.ApplyStaffAmountToTable(pTab, pActiveUserID);
            if (lReturn)
            {
                SdlActivityLog.AddActivity("User chose to apply the staff rate to existing table transactions.", SdlUtils.Enums.ActivityCategory.POS, pPOSTabID, pActiveUserID);

            }

            return lReturn;
        }

        /// <summary>
        /// Renames the tab by appending the name, so tab T5 allocated to X becomes "T5 - (X)". It
        /// also clears the contact and rooms before saving.
        /// </summary>
        public static bool AllocateTableToAccount(int pPOSTabID, int pAccountID, string pName, int pActiveUserID)
        {
            SdhPosTab pTab = new SdhPosTab();
            pTab.Load(pPOSTabID);
            pTab.AccountID = pAccountID;
            pTab.Name = pTab.Name + " - (" + pName + ")";
            pTab.ContactID = -1; //no contact allowed
            pTab.Rooms = new List<int>(); //no rooms allowed
            // Save returns a list whose first element is taken as the success flag. The cast
            // throws if that element is not a bool.
            bool lReturn = (bool)((List<object>)pTab.Save())[0];
            if (lReturn)
            {
                SdlActivityLog.AddActivity("Allocated table '" + pTab.Name + "' to the employee account of " + pName, SdlUtils.Enums.ActivityCategory.POS, pPOSTabID, pActiveUserID);
            }

            return lReturn;
        }
    }
}
