/*
 * Works out cash-up report figures: per-payment-type sums of float-control users' transactions,
 * the cash denomination total, closed-to-account and closed-to-reservation sales, the float
 * received, and the cash and payout totals the user entered. Each query covers either one cash-up
 * number or, when consolidated, the member cash-ups that getConsCashUpIDs reads from SxConsCashup
 * and GetCashupString joins into an IN list. GetBytes exports the workbook held in mExcel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;

namespace TorteBex.Cashup 
{
	public partial class CashUpNewReport
	{
		/// <summary>
		/// Workbook that GetBytes collapses and serialises; it must be assigned before GetBytes is
		/// called.
		/// </summary>
		ClosedXML mExcel;	
		int mRow = 1;
		int mCol = 1;
        System.Drawing.Font mFontBold = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9, System.Drawing.FontStyle.Bold);
        /// <summary>
        /// All four outputs start at zero, so if LoadUserCashPayments returns null every amount
        /// stays zero, including the two computer amounts.
        /// </summary>
        void getComputerUserValues(int pCashUpID, bool pIsConsolidated, out decimal userCashAmount, out decimal userPayoutAmount, out decimal computerCashAmount, out decimal computerPayoutAmount)
        {
            userCashAmount = 0;
            userPayoutAmount = 0;
            computerCashAmount = 0;
            computerPayoutAmount = 0;

            List<SdlUtils.Structs.UserCashupPayments> userPayments = SdlUtils.CashupPayments.LoadUserCashPayments(pCashUpID, pIsConsolidated);

            if (userPayments != null) 
            {
                // User amounts are summed in memory, keeping only rows whose type ID is positive
                // and equals the cash or payout constant. Computer amounts come from the
                // transaction table through getPaymentAmount, which flips positive sums to
                // negative.
                userCashAmount = userPayments.Sum(p => p.PaymentTypeID > 0 && p.PaymentTypeID == SdlUtils.Cashup.kCashID ? p.Amount : decimal.Zero);
                userPayoutAmount = userPayments.Sum(p => p.PaymentTypeID > 0 && p.PaymentTypeID == SdlUtils.Cashup.kPayoutID ? p.Amount : decimal.Zero);

                computerCashAmount = getPaymentAmount(SdlUtils.Cashup.kCashID, pCashUpID, pIsConsolidated);

                // Get payout
                computerPayoutAmount = getPaymentAmount(SdlUtils.Cashup.kPayoutID, pCashUpID, pIsConsolidated);
            }
        }

		/// <summary>
		/// Reads every CashUpNumber linked to the consolidated cash-up; an unmatched ID gives an
		/// empty list, and any database or conversion error is rethrown with the cause as the inner
		/// exception.
		/// </summary>
		List<int> getConsCashUpIDs(int pCashUpID)
		{
			List<int> cashupIDs = new List<int>();
			try
			{
				foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1(
								"SELECT CashUpNumber FROM SxConsCashup WHERE ConsCashUpNumber=" + pCashUpID, "")).Rows)
				{
					cashupIDs.Add(Convert.ToInt32(row[0]));
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Could not get IDs", ex);
			}
			return cashupIDs;
		}

		/// <summary>
		/// Sums transaction amounts for one payment type, counting only users flagged FloatControl,
		/// over one cash-up or over the consolidated group.
		/// </summary>
		decimal getPaymentAmount(int payTypeID, int cashupID, bool pConsolidated = false)
		{
			string cashupIDs = "";
			if (pConsolidated)
			{
				cashupIDs = GetCashupString(getConsCashUpIDs(cashupID));
			}

			decimal paymentAmount = 0;
			string sqlPaymentAmount = "SELECT SUM (Amount) FROM SdTransactions WHERE PaymentTypeID=" + payTypeID + " AND UserID IN (SELECT UserID FROM SdUsers (NOLOCK) WHERE FloatControl=" + DatabaseHandler.SQLBoolean(true) + ")";
			if (pConsolidated)
			{
				sqlPaymentAmount += " AND CashUpNumber in (" + cashupIDs + " )";
			}
			else
			{
				sqlPaymentAmount += " AND CashUpNumber=" + cashupID;
			}

			// SUM yields a single row, so the loop copies one value; a null sum is converted by
			// SQLObjectGetDecimal.
			foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sqlPaymentAmount, "")).Rows)
            {
				paymentAmount = SBase.Utils.SQLObjectGetDecimal(row[0]);
            }
			// Output as a negative value
			if (paymentAmount > 0 && payTypeID != 20)
			{
				paymentAmount *= -1;
			}
			return paymentAmount;
		}

        /// <summary>
        /// Totals the Total column of SXCashUps for the cash-up or its consolidated members and
        /// keeps the stored sign.
        /// </summary>
        decimal getCashDenominations(int pCashUpID, bool pIsConsolidated)
        {
            string cashupIDs = "";
            if (pIsConsolidated)
            {
                cashupIDs = GetCashupString(getConsCashUpIDs(pCashUpID));
            }

            decimal sum = 0;
            string sql = "";
            sql = "SELECT SUM(Total) FROM SXCashUps ";
            if (pIsConsolidated)
            {
                sql += " WHERE CashUpNumber in (" + cashupIDs + " )";
            }
            else
            {
                sql += " WHERE CashUpNumber=" + pCashUpID;
            }

            foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sql, "")).Rows)
            {
                sum = SBase.Utils.SQLObjectGetDecimal(row[0]);
            }
            return sum;
        }

		/// <summary>
		/// Chooses its query by the exact text of pName. The two Closed to options sum
		/// float-control users' transactions, and Float Amount sums FloatReceived; any other name
		/// builds no query and returns 0.
		/// </summary>
		decimal getClosedToAmount(string pName, int cashupID, bool pConsolidated = false)
		{
			string cashupIDs = "";
			if (pConsolidated)
			{
				cashupIDs = GetCashupString(getConsCashUpIDs(cashupID));
			}

			decimal paymentAmount = 0;
			string sqlPaymentAmount = "";
			if (pName == "Closed to Account")
			{
				sqlPaymentAmount = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK) ";
				if (pConsolidated)
				{
					sqlPaymentAmount += " WHERE CashUpNumber in (" + cashupIDs + " )";
				}
				else
				{
					sqlPaymentAmount += " WHERE CashUpNumber=" + cashupID;
				}

				// Account sales are POS receipt or tab transactions that carry an AccountID but no
				// ReservationID, plus transactions on tabs whose SdPosTabs row has an external
				// account and no external reservation.
				sqlPaymentAmount += " AND ((T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
									"OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalAccountID IS NOT NULL AND P.ExternalReservationID IS NULL)))";
				sqlPaymentAmount += " AND UserID IN (SELECT UserID FROM SdUsers (NOLOCK) WHERE FloatControl=" + DatabaseHandler.SQLBoolean(true) + ")";
			}
			else if (pName == "Closed to Reservation")
			{
				sqlPaymentAmount = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK) ";
				if (pConsolidated)
				{
					sqlPaymentAmount += " WHERE CashUpNumber in (" + cashupIDs + " )";
				}
				else
				{
					sqlPaymentAmount += " WHERE CashUpNumber=" + cashupID;
				}

				// Reservation sales are POS receipt or tab transactions that carry a
				// ReservationID, plus transactions on tabs that have an external reservation set.
				sqlPaymentAmount += "AND ((T.ReservationID IS NOT NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
									"OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalReservationID IS NOT NULL)))";
				sqlPaymentAmount += " AND UserID IN (SELECT UserID FROM SdUsers (NOLOCK) WHERE FloatControl=" + DatabaseHandler.SQLBoolean(true) + ")";
			}
			else if (pName == "Float Amount")
			{
				sqlPaymentAmount = "SELECT SUM(FloatReceived) FROM SXCashUps ";
				if (pConsolidated)
				{
					sqlPaymentAmount += " WHERE CashUpNumber in (" + cashupIDs + " )";
				}
				else
				{
					sqlPaymentAmount += " WHERE CashUpNumber=" + cashupID;
				}
			}

			if (!string.IsNullOrEmpty(sqlPaymentAmount))
			{
				foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sqlPaymentAmount, "")).Rows)
				{
					paymentAmount = SBase.Utils.SQLObjectGetDecimal(row[0]);
				}
			}

			//Reverse the sign to be -
			if(pName == "Float Amount")
			{
				paymentAmount *= -1;
			}
			return paymentAmount;
		}

		/// <summary>
		/// Joins the IDs into text for an IN clause. For [3, 7] the loop builds "3 ,7 ," and
		/// removing the last character leaves "3 ,7 "; an empty list returns an empty string.
		/// </summary>
		public static String GetCashupString(List<int> pIDs)
		{
			string cashupIDs = "";
			if (pIDs.Count > 0)
			{
				for (int i = 0; i < pIDs.Count; i++)
				{
					cashupIDs += pIDs[i] + " ,";
				}
				cashupIDs = cashupIDs.Remove((cashupIDs.Length - 1), 1); //remove the last ","
			}
			return cashupIDs;
		}

		public byte[] GetBytes()
		{
			// Collapses grouped rows before the workbook is turned into a byte array.
			mExcel.collapseRows();
			return mExcel.GetAsStreamBytes();
		}

	}
}
