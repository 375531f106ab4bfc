/*
 * Builds the Debtors Monthly Movement report for one month-end as a ClosedXML sheet, which is then
 * converted into a Report. GetMonthEndMovementReport reads the month-end date and opening balance,
 * then writes the balance row and a formatted header row. It then calls getDebtorsMovement, which
 * runs one grouped query over that month-end's transactions and writes a row for each
 * reservation/account pair, an extra red row where there are reversals, and the closing totals.
 * Both methods write through the shared mRow cursor, so data rows continue directly below the
 * header. getBillAccountSQL supplies the condition that ties each summed subquery to its outer
 * group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using DatabaseHandlers;

namespace TorteBex.Month_End 
{
	public class DebtorMonthlyMovement
	{
		/// <summary>
		/// Sheet that GetMonthEndMovementReport builds; each call replaces it with a new one.
		/// </summary>
		ClosedXML mExcelView;
		/// <summary>
		/// Next row to write, shared by the header code and the data code. It starts at 1 and is
		/// not reset when a new sheet is created.
		/// </summary>
		int mRow = 1;

		/// <summary>
		/// Layout order: opening balance on row 1, column headers on row 2 (mRow advances after the
		/// balance cell), then data from row 3 onward. Column widths, formats and alignment are all
		/// set before any data row is written.
		/// </summary>
		public Report GetMonthEndMovementReport(int pMonthEndID)
		{
			mExcelView = new ClosedXML("Debtors Monthly Movement");
			decimal openingBalance = 0;
            // If the month-end has no row this falls back to the current time, and that time then
            // appears in the title.
            DateTime monthEndDate = getMonthEndDate(pMonthEndID);
			List<string> paramList = new List<string>()
			{
				"This report will generate a list of all the debtor accounts after completing a Month-end.",
				"User is given the option of which Month-end to use to generate the report.",
				"The report shows any payments, expenses or reversals that were made by a debtor account in the chosen Month-end.",
				"An opening balance is given for the chosen month as well as the total debtors amount that will be carried forward to the next month and a total movement amount of debtors within the selected month."
			};

			List<string> headers = new List<string>()
			{
				string.Format("Debtors Monthly Movement for Month-end ({0} - {1:MMMM yyyy})", pMonthEndID, monthEndDate)
			};

			// Shown in the first row and added again to the carry-forward figure at the end.
			openingBalance = getOpeningBalance(pMonthEndID);

			//Write out some info and headers
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Open Balance");
            mExcelView.setCellValue(mRow++, 2, openingBalance.ToString("0.00"));
			mExcelView.setColWidth(1, 12);
            mExcelView.setColWidth(2, 15);
            mExcelView.setColWidth(3, 15);
            mExcelView.setColWidth(4, 15);
            mExcelView.setColWidth(5, 12);
            mExcelView.setColWidth(6, 12);
			mExcelView.setColWidth(7, 12);
			mExcelView.setColWidth(8, 20);
			mExcelView.setColWidth(9, 15);
            mExcelView.setColWidth(10, 12);
            mExcelView.setColWidth(11, 12);
			mExcelView.setColWidth(12, 12);
			mExcelView.setColWidth(13, 12);
            mExcelView.setColWidth(14, 12);
            mExcelView.setColAlignment(9, HorizontalAlignment.Right);
            mExcelView.setColAlignment(10, HorizontalAlignment.Right);
            mExcelView.setColAlignment(11, HorizontalAlignment.Right);
            mExcelView.setColAlignment(12, HorizontalAlignment.Right);
            mExcelView.setColAlignment(13, HorizontalAlignment.Right);
            mExcelView.setColAlignment(14, HorizontalAlignment.Right);
			mExcelView.addRowToColumnHeadersRange(mRow);
			mExcelView.setRowFontBold(mRow);
			mExcelView.setRowHeight(mRow, 24);
			mExcelView.setRowWrapText(mRow);
			mExcelView.setCellValue(mRow, 1, "Folio");
			mExcelView.setCellValue(mRow, 2, "Guest");
			mExcelView.setCellValue(mRow, 3, "Company");
			mExcelView.setCellValue(mRow, 4, "Group");
			mExcelView.setColFormat(5, "dd/MM/yyyy");
			mExcelView.setCellValue(mRow, 5, "Arrival Date");
			mExcelView.setColFormat(6, "dd/MM/yyyy");
			mExcelView.setCellValue(mRow, 6, "Departure Date");
			// Column 7 uses Excel's text format "@", so product codes are kept as written and are
			// not read as numbers.
			mExcelView.setColFormat(7, "@");
			mExcelView.setCellValue(mRow, 7, "Code");
			mExcelView.setCellValue(mRow, 8, "Description");			
			// Columns 9 to 14 hold amounts: they get currency format here and right alignment
			// above.
			mExcelView.setColFormat(9, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 9, "Charges (Sales)");
			mExcelView.setColFormat(10, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 10, "Levies");
			mExcelView.setColFormat(11, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 11, "Expenses (COS)");
			mExcelView.setColFormat(12, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 12, "Payments (Receipts)");
			mExcelView.setColFormat(13, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 13, "Tax");
			mExcelView.setColFormat(14, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 14, "Balance");

			// Appends data and totals below the header using the same mRow; the sheet, title line
			// and description lines then go to the converter.
			getDebtorsMovement(pMonthEndID, monthEndDate, openingBalance);
			return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, "Debtors Monthly Movement", headers, paramList);
		}
        
		/// <summary>
		/// Uses MonthEndDate from the last matching row; with no row the value stays DateTime.Now.
		/// Errors are rethrown wrapped.
		/// </summary>
		DateTime getMonthEndDate(int pMonthEndID)
		{
			DateTime monthEndDate = DateTime.Now;
			try
			{
				foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds (NOLOCK) WHERE MonthEndID=" + pMonthEndID, "")).Rows)
				{
					monthEndDate = SBase.Utils.SQLObjectGetDateTime(row["MonthEndDate"]);
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Could not get Month-end Date", ex);
			}
			return monthEndDate;
		}

		/// <summary>
		/// An ID of zero or below returns 0 without querying. Otherwise OpenBalance from the first
		/// row is used, or 0 when no row matches.
		/// </summary>
		decimal getOpeningBalance(int pMonthEndID)
		{
			decimal openBalance = 0;
			try
			{
				if(pMonthEndID <= 0)
				{
					return openBalance;
				}

				DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT OpenBalance FROM SdlMonthEnds (NOLOCK) WHERE MonthEndID=" + pMonthEndID, ""));
				if(dt.Rows.Count > 0)
				{
					openBalance = SBase.Utils.SQLObjectGetDecimal(dt.Rows[0].ItemArray[0]);
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Could not get opening balance", ex);
			}
			return openBalance;
		}

		/// <summary>
		/// The query returns one row for each distinct ReservationID/AccountID pair among
		/// transactions whose MonthEndID or Reversed_MonthEndID is this month-end. Each figure is a
		/// correlated subquery over SdTransactions under its own alias, filtered by a where-clause
		/// from SdlPastelExport and tied to the group by getBillAccountSQL.
		/// </summary>
		void getDebtorsMovement(int pMonthEndID, DateTime pMonthEndDate, decimal pOpenBal)
		{
			decimal charges = 0;
			decimal levies = 0;
			decimal expenses = 0;
			decimal payments = 0;
            decimal reversals = 0;
            decimal tax = 0;
            decimal totalAmount = 0;
            decimal reversedCharges = 0;
            decimal reversedLevies = 0;
            decimal reversedExpenses = 0;
            decimal reversedPayments = 0;
			decimal totalMonthlyCharges = 0;
			decimal totalMonthlyLevies = 0;
			decimal totalMonthlyExpenses = 0;
			decimal totalMonthlyPayments = 0;
			decimal totalMonthlyTax = 0;
			decimal totalMonthlyAmount = 0;
            // Supplies the where-clauses that define charges, levies, expenses, payments and
            // reversals for this month-end; the table name inside each clause is replaced with the
            // subquery's alias.
            SdlUtils.SdlPastelExport expUtil = new SdlUtils.SdlPastelExport(pMonthEndID, pMonthEndDate, false);
			// For reversals only the "SdTransactions." prefix is replaced and the sum is
			// multiplied by -1. The four Reversed columns sum Amount times -1 for rows whose
			// ProductID, LevyID, ExpenseTypeID or PaymentTypeID is set and whose
			// Reversed_MonthEndID equals this month-end (the >= and <= pair pins it to one value).
			// Those rows are matched to the group with the same four cases that getBillAccountSQL
			// uses.
			string sqlDebtorsMovement = @" SELECT t.ReservationID
													,t.AccountID
													,(SELECT TOP 1 g.Lastname FROM " + SdlUtils.SdlCache.GetSharedTableName("SdContacts") + @" g (NOLOCK) WHERE g.Contactid=(SELECT TOP 1 Contactid FROM SdReservations r (NOLOCK) WHERE r.ReservationID=t.ReservationID))
													,(SELECT TOP 1 a.Name FROM " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + @" a (NOLOCK) WHERE a.AccountID=t.AccountID)
													,(SELECT TOP 1 Groupname FROM SdReservations r (NOLOCK) WHERE r.ReservationID=t.ReservationID)
													,(SELECT TOP 1 DateArrival FROM SdReservations r (NOLOCK) WHERE r.ReservationID=t.ReservationID)
													,(SELECT TOP 1 DateDepart FROM SdReservations r (NOLOCK) WHERE r.ReservationID=t.ReservationID)
													,(SELECT TOP 1 ProductID FROM SdReservations r (NOLOCK) WHERE r.ReservationID=t.ReservationID)
													,(SELECT TOP 1 SUM(tc.Amount) 
														FROM SdTransactions tc (NOLOCK) " + (expUtil.GetChargesSQLWhere()).Replace("SdTransactions", "tc") + "  AND " + getBillAccountSQL("tc") + @")
													,(SELECT TOP 1 SUM(l.Amount) 
														FROM SdTransactions l (NOLOCK) " + (expUtil.GetLeviesSQLWhere()).Replace("SdTransactions", "l") + "  AND " + getBillAccountSQL("l") + @")
													,(SELECT TOP 1 SUM(e.Amount) 
														FROM SdTransactions e (NOLOCK) " + (expUtil.GetExpensesSQLWhere()).Replace("SdTransactions", "e") + "  AND " + getBillAccountSQL("e") + @")
													,(SELECT TOP 1 SUM(p.Amount) 
														FROM SdTransactions p (NOLOCK) " + (expUtil.GetPaymentsSQLWhere()).Replace("SdTransactions", "p") + "  AND " + getBillAccountSQL("p") + @")
													,(SELECT TOP 1 (SUM(r.Amount) * (-1)) 
														FROM SdTransactions r (NOLOCK) " + (expUtil.GetReversalsSQLWhere()).Replace("SdTransactions.", "r.") + "  AND " + getBillAccountSQL("r") + @")
													,SUM(t.Tax1)
													,SUM(t.Amount)
,(SELECT TOP 1 SUM(tcr.Amount*-1) 
FROM SdTransactions tcr(NOLOCK) 
WHERE tcr.ProductID IS NOT NULL AND ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + @" AND tcr.Reversed_MonthEndID >= " + pMonthEndID + @" AND tcr.Reversed_MonthEndID <= " + pMonthEndID + @" AND((t.AccountID IS NULL AND t.ReservationID IS NULL AND tcr.ReservationID IS NULL AND tcr.AccountID IS NULL)
												OR(t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND tcr.ReservationID = t.ReservationID AND tcr.AccountID IS NULL )  
												OR(t.AccountID IS NOT NULL AND t.ReservationID IS NULL AND tcr.ReservationID IS NULL AND tcr.AccountID = t.AccountID )    
												OR(t.AccountID IS NOT NULL AND t.ReservationID IS NOT NULL AND tcr.ReservationID = t.ReservationID AND tcr.AccountID = t.AccountID)) ) as ReversedCharges
,(SELECT TOP 1 SUM(lr.Amount*-1) 
FROM SdTransactions lr(NOLOCK)  
WHERE lr.LevyID IS NOT NULL AND ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + @" AND lr.Reversed_MonthEndID >= " + pMonthEndID + @" AND lr.Reversed_MonthEndID <= " + pMonthEndID + @" AND((t.AccountID IS NULL AND t.ReservationID IS NULL AND lr.ReservationID IS NULL AND lr.AccountID IS NULL)
												OR(t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND lr.ReservationID = t.ReservationID AND lr.AccountID IS NULL)  
												OR(t.AccountID IS NOT NULL AND t.ReservationID IS NULL AND lr.ReservationID IS NULL AND lr.AccountID = t.AccountID)    
												OR(t.AccountID IS NOT NULL AND t.ReservationID IS NOT NULL AND lr.ReservationID = t.ReservationID AND lr.AccountID = t.AccountID)) ) as ReversedLevies
,(SELECT TOP 1 SUM(er.Amount*-1) 
FROM SdTransactions er(NOLOCK)  
WHERE er.ExpenseTypeID IS NOT NULL AND ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + @" AND er.Reversed_MonthEndID >= " + pMonthEndID + @" AND er.Reversed_MonthEndID <= " + pMonthEndID + @" AND((t.AccountID IS NULL AND t.ReservationID IS NULL AND er.ReservationID IS NULL AND er.AccountID IS NULL)
												OR(t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND er.ReservationID = t.ReservationID AND er.AccountID IS NULL)  
												OR(t.AccountID IS NOT NULL AND t.ReservationID IS NULL AND er.ReservationID IS NULL AND er.AccountID = t.AccountID)    
												OR(t.AccountID IS NOT NULL AND t.ReservationID IS NOT NULL AND er.ReservationID = t.ReservationID AND er.AccountID = t.AccountID)) ) as ReversedExpenses

,(SELECT TOP 1 SUM(pr.Amount*-1) 
FROM SdTransactions pr(NOLOCK)  
WHERE pr.PaymentTypeID IS NOT NULL AND ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + @" AND pr.Reversed_MonthEndID >= " + pMonthEndID + @" AND pr.Reversed_MonthEndID <= " + pMonthEndID + @" AND((t.AccountID IS NULL AND t.ReservationID IS NULL AND pr.ReservationID IS NULL AND pr.AccountID IS NULL)
												OR(t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND pr.ReservationID = t.ReservationID AND pr.AccountID IS NULL)  
												OR(t.AccountID IS NOT NULL AND t.ReservationID IS NULL AND pr.ReservationID IS NULL AND pr.AccountID = t.AccountID)    
												OR(t.AccountID IS NOT NULL AND t.ReservationID IS NOT NULL AND pr.ReservationID = t.ReservationID AND pr.AccountID = t.AccountID)) ) as ReversedPayments

                                            FROM SdTransactions t (NOLOCK)
                                            WHERE  (t.MonthEndID=" + pMonthEndID + " OR t.Reversed_MonthEndID=" + pMonthEndID + @")
									        GROUP BY t.ReservationID, t.AccountID
                                            ORDER BY t.ReservationID, t.AccountID";

			try
			{
                List<SdlUtils.Structs.DBParam> param = new List<SdlUtils.Structs.DBParam>();
                param.Add(new SdlUtils.Structs.DBParam() { Name = "@DateChanged", DBType = DbType.DateTime, Value = pMonthEndDate });

				// Columns are read by position, so their order in the query must stay as it is:
				// 0-1 IDs; 2-7 guest, company, group, arrival, departure and product; 8-12
				// charges, levies, expenses, payments and reversals; 13-14 summed tax and amount;
				// 15-18 reversed charges, levies, expenses and payments.
				foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlDebtorsMovement, param)).Rows)
				{
					int reservationID = SBase.Utils.SQLObjectGetId(row[0]);
					int accountID = SBase.Utils.SQLObjectGetId(row[1]);
					string guestName = SBase.Utils.SQLObjectGetString(row[2]);
					string companyName = SBase.Utils.SQLObjectGetString(row[3]);
					string groupName = SBase.Utils.SQLObjectGetString(row[4]);
					DateTime arrivalDate = SBase.Utils.SQLObjectGetDateTime(row[5]);
					DateTime departureDate = SBase.Utils.SQLObjectGetDateTime(row[6]);
					int productID = SBase.Utils.SQLObjectGetId(row[7]);
					charges = SBase.Utils.SQLObjectGetDecimal(row[8]);
					levies = SBase.Utils.SQLObjectGetDecimal(row[9]);
					expenses = SBase.Utils.SQLObjectGetDecimal(row[10]);
					payments = SBase.Utils.SQLObjectGetDecimal(row[11]);
					reversals = SBase.Utils.SQLObjectGetDecimal(row[12]);
                    tax = SBase.Utils.SQLObjectGetDecimal(row[13]);
                    totalAmount = SBase.Utils.SQLObjectGetDecimal(row[14]);
					reversedCharges = SBase.Utils.SQLObjectGetDecimal(row[15]);
                    reversedLevies = SBase.Utils.SQLObjectGetDecimal(row[16]);
                    reversedExpenses = SBase.Utils.SQLObjectGetDecimal(row[17]);
                    reversedPayments = SBase.Utils.SQLObjectGetDecimal(row[18]);

					// A group with neither a reservation nor an account is labelled Casual Sales
					// in the guest column.
					if (accountID <= 0 && reservationID <= 0)
					{
						guestName = "Casual Sales";
					}
					
					 // Advanced before writing, so the first data row lands directly below the
					 // header row.
					 mRow++;
                     // The folio cell stays blank when there is no reservation.
                     if (reservationID > 0)
                        mExcelView.setCellValue(mRow, 1, reservationID.ToString());
                     mExcelView.setCellValue(mRow, 2, guestName);
                    mExcelView.setCellValue(mRow, 3, companyName);
					mExcelView.setCellValue(mRow, 4, groupName);
					// Dates equal to SqlDateTime.MinValue are left blank instead of being printed.
					if (arrivalDate != SqlDateTime.MinValue.Value) { mExcelView.setCellValue(mRow, 5, arrivalDate.ToString("dd/MM/yyyy")); }
					if (departureDate != SqlDateTime.MinValue.Value) { mExcelView.setCellValue(mRow, 6, departureDate.ToString("dd/MM/yyyy"));}
					mExcelView.setCellValue(mRow, 7, SdlUtils.SdhProducts.GetProductName(productID));
					mExcelView.setCellValue(mRow, 8, SdlUtils.SdhProducts.GetProductDescription(productID));					
					mExcelView.setCellValue(mRow, 9, charges);
					mExcelView.setCellValue(mRow, 10, levies);
					mExcelView.setCellValue(mRow, 11, expenses);
					mExcelView.setCellValue(mRow, 12, payments);
					//August 2017: When there is a reversal row below, do not set that amount in another colum in this current row
					if (reversals == 0) { mExcelView.setCellValue(mRow, 13, tax); }
					else {
                        // With a reversal, the tax appears only on the red row below, negated, so
                        // this row shows 0.
                        mExcelView.setCellValue(mRow, 13, 0);
                    }
					

					// The balance nets reversals into the group's amount: a total of 100 with
					// reversals of -40 shows 60.
					mExcelView.setCellValue(mRow, 14, totalAmount+reversals);
					// A non-zero reversal adds a second, red row for the same group. It shows the
					// reversed charges, levies, expenses and payments, the tax negated, and the
					// reversals sum as its balance, and each of these is added to the monthly
					// totals.
					if(reversals != 0)
					{
						mRow++;
						mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);
						if (reservationID > 0)
                            mExcelView.setCellValue(mRow, 1, reservationID.ToString());
                        mExcelView.setCellValue(mRow, 2, guestName);
                        mExcelView.setCellValue(mRow, 3, companyName);
						mExcelView.setCellValue(mRow, 4, groupName);
						if (arrivalDate != SqlDateTime.MinValue.Value) { mExcelView.setCellValue(mRow, 5, arrivalDate.ToString("dd/MM/yyyy")); }
						if (departureDate != SqlDateTime.MinValue.Value) { mExcelView.setCellValue(mRow, 6, departureDate.ToString("dd/MM/yyyy")); }
						mExcelView.setCellValue(mRow, 7, SdlUtils.SdhProducts.GetProductName(productID));
						mExcelView.setCellValue(mRow, 8, SdlUtils.SdhProducts.GetProductDescription(productID));
						mExcelView.setCellValue(mRow, 9, reversedCharges);
						mExcelView.setCellValue(mRow, 10, reversedLevies);
						mExcelView.setCellValue(mRow, 11, reversedExpenses);
						mExcelView.setCellValue(mRow, 12, reversedPayments);
						mExcelView.setCellValue(mRow, 13, tax*(-1));
						mExcelView.setCellValue(mRow, 14, reversals);
						totalMonthlyCharges += reversedCharges;
						totalMonthlyLevies += reversedLevies;
						totalMonthlyExpenses += reversedExpenses;
						totalMonthlyPayments += reversedPayments;
						totalMonthlyTax += tax*(-1);
						totalMonthlyAmount += reversals;
					}
					// Each group adds its main-row figures here. Tax counts only when there was no
					// reversal, and the amount total adds totalAmount plus reversals on top of
					// anything the red row added.
					totalMonthlyCharges += charges;
					totalMonthlyLevies += levies;
					totalMonthlyExpenses += expenses;
					totalMonthlyPayments += payments;
					totalMonthlyTax += (reversals == 0 ? tax : 0);
					totalMonthlyAmount += totalAmount+reversals;
				}

				// Two increments leave one blank row between the last data row and the totals row.
				mRow++;
				mRow++;
				mExcelView.setRowFontBold(mRow);
				mExcelView.mergeAndAlign(mRow, 1, mRow, 2, HorizontalAlignment.Left, System.Windows.Forms.VisualStyles.VerticalAlignment.Center);
				mExcelView.setCellValue(mRow, 1, "Totals for the month");
				mExcelView.setCellValue(mRow, 9, totalMonthlyCharges);
				mExcelView.setCellValue(mRow, 10, totalMonthlyLevies);
				mExcelView.setCellValue(mRow, 11, totalMonthlyExpenses);
				mExcelView.setCellValue(mRow, 12, totalMonthlyPayments);
				mExcelView.setCellValue(mRow, 13, totalMonthlyTax);
				// The post-increment places the carry-forward line directly under the totals.
				mExcelView.setCellValue(mRow++, 14, totalMonthlyAmount);

				//Calc amount debtors to carry forward to next month
				decimal debtorsToCarryForward = totalMonthlyCharges + totalMonthlyLevies + totalMonthlyExpenses + totalMonthlyPayments;

				// The carry-forward figure is the opening balance plus the charge, levy, expense
				// and payment totals; tax and the amount total are not part of it. For example, an
				// opening balance of 1000 with charges 500, levies 20, expenses 0 and payments
				// -300 gives 1220.
				mExcelView.setRowFontBold(mRow);
				mExcelView.mergeAndAlign(mRow, 1, mRow, 2, HorizontalAlignment.Left, System.Windows.Forms.VisualStyles.VerticalAlignment.Center);
				mExcelView.setCellValue(mRow, 1, "Debtors total carried forward");
				mExcelView.setCellValue(mRow, 14, (pOpenBal + debtorsToCarryForward));

				mExcelView.setPageOrientation(true);
			}
			catch(Exception ex)
			{
				// Any failure in the query or in writing the sheet is raised as one exception,
				// with the cause as the inner exception.
				throw new Exception("Could not load the data", ex);
			}
		}

		/// <summary>
		/// Builds a NULL-aware match between the outer group alias t and the given alias on both
		/// ReservationID and AccountID, covering all four null/non-null combinations. A group with
		/// reservation 12 and no account matches only rows with ReservationID 12 and a null
		/// AccountID, and the casual group matches rows where both are null. The outer query must
		/// use the alias t.
		/// </summary>
		string getBillAccountSQL(string pTableName)
		{
			return  @"((t.AccountID IS NULL AND t.ReservationID IS NULL AND " + pTableName + @".ReservationID IS NULL AND " + pTableName + @".AccountID IS NULL)
													OR (t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND " + pTableName + @".ReservationID=t.ReservationID AND " + pTableName + @".AccountID IS NULL)
													OR (t.AccountID IS NOT NULL AND t.ReservationID IS NULL AND " + pTableName + @".ReservationID IS NULL AND " + pTableName + @".AccountID=t.AccountID)
													OR (t.AccountID IS NOT NULL AND t.ReservationID IS NOT NULL AND " + pTableName + @".ReservationID=t.ReservationID AND " + pTableName + @".AccountID=t.AccountID))";
		}
	}
}
