/*
 * Builds a monthly income-by-room spreadsheet report from posted transactions that were
 * transferred from room reservations, and converts it into a Report. IncomeAnalByRoomReport
 * assembles one SQL batch, shaped by the four flags, that stages the month's transactions in a
 * temp table. It then groups them per room with occupancy subqueries and writes the rows through
 * the shared sheet, row and column fields. countNon24HoursReservations is called once per room
 * group when hourly rooms are included, and it reuses the caller's date parameters.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using SBase;

namespace TorteBex.Revenue
{
	public class IncomeAnalByRoom
	{
		/// <summary>
		/// Sheet being filled; a new one is created on every report call, so an earlier report's
		/// content never carries over.
		/// </summary>
		private ClosedXML mExcelView;
		/// <summary>
		/// Write cursor shared by the report loop: mCol is reset to 1 for each data row and mRow
		/// only ever grows.
		/// </summary>
		private int mCol;
		private int mRow;
		/// <summary>
		/// Kept so the date parameters and the days-in-month count use the same start date.
		/// </summary>
		private DateTime mStartDate;

		public Report IncomeAnalByRoomReport(DateTime pStartDate,bool pComplimentary,bool pGhostHouse,bool pHourly,bool pTaxInclusive)
		{
			mStartDate = pStartDate;

			string lReportName,lSQL;
			List<string> lDescription = new List<string>();
			List<string> lParameters = new List<string>();

			lParameters.Add("Generated for "+pStartDate.ToString("MM/yyyy"));
			lReportName = "Income Analysis by Room";
			lDescription.Add("This report produces an analysis per room for a user specified month.");
			lDescription.Add("Occupancy statistics such as number of beds available per room, number of beds booked per room and occupancy percentage per room is analysed.");
			lDescription.Add("Income and expenses occurred for each room is shown in detail for selected month");
			lDescription.Add("Items in the report are order by the room (product) ID number and then by the contact ID number.");

			mExcelView = new ClosedXML("Income Analysis by Room");
			mCol = 1; mRow = 1;
			// Three 20-wide columns: line label, guest/company, and the right-aligned currency
			// amount.
			mExcelView.setColWidth(mCol++, 20); mExcelView.setColWidth(mCol++, 20);
			mExcelView.setColWidth(mCol, 20);  mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
			mExcelView.setColFormat(mCol++, mExcelView.getCurrencyFormat());

			// Stages matching transactions in #FirstTable; Tax1 is only selected when it must
			// later be subtracted from Amount.
			lSQL = "select (select R.ProductID from SdReservations R (NOLOCK) where R.ReservationID=TransferedFrom_ReservationID) as Room_ProductID,ContactID,AccountID,ProductID,LevyID,ExpenseTypeID,PaymentTypeID,Amount";
			if(!pTaxInclusive)
				lSQL+=",Tax1";
			lSQL+=",ReservationID";
			// Keeps non-cancelled transactions effective in the calendar month of @Date that were
			// transferred from an active reservation with a product and no conference flags.
			lSQL+=
			"	Into #FirstTable "+
				"from SdTransactions (NOLOCK) "+
				"where Cancel_TransactionID is null "+
					  "and YEAR(DateEffective)=YEAR(@Date) "+
					  "and MONTH(DateEffective)=MONTH(@Date) "+
			  		  "and TransferedFrom_ReservationID is not null "+
			  		  "and (select R.ProductID from SdReservations R (NOLOCK) where R.ReservationID=TransferedFrom_ReservationID) is not null "+
			  		  "and (select R.IsConfRoom from SdReservations R (NOLOCK) where R.ReservationID=TransferedFrom_ReservationID)="+DatabaseHandlers.DatabaseHandler.SQLBoolean(false)+" "+
			  		  "and (select R.IsConference from SdReservations R (NOLOCK) where R.ReservationID=TransferedFrom_ReservationID)="+DatabaseHandlers.DatabaseHandler.SQLBoolean(false)+" "+
			  		  "and (select R.IsActive from SdReservations R (NOLOCK) where R.ReservationID=TransferedFrom_ReservationID)="+DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
			if(!pComplimentary)
			{
				lSQL+=
			  	" and (select R.ReservationTypeID from SdReservations R (NOLOCK) where R.ReservationTypeID <>"+(int)SdlUtils.Enums.ReservationTypes.Complimentary+" and R.ReservationID=TransferedFrom_ReservationID)="+DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
			}
			// With ghost houses excluded, only products whose type is not a ghost room remain.
			if(!pGhostHouse)
			{
				lSQL+=
				" and (SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WHERE SdlProductTypes.IsGhostRoom = "+DatabaseHandlers.DatabaseHandler.SQLBoolean(false)+")))";
			}
			// With hourly rooms excluded, only 24-hour room types remain, plus non-24-hour
			// ghost-room types when ghost houses are included.
			if(!pHourly)
			{
				if (pGhostHouse)
				{
					lSQL+=
					" and (SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WHERE (SdlProductTypes.Is24Hours = "+DatabaseHandlers.DatabaseHandler.SQLBoolean(true)+" OR (SdlProductTypes.IsGhostRoom = "+DatabaseHandlers.DatabaseHandler.SQLBoolean(true)+" AND SdlProductTypes.Is24Hours = "+DatabaseHandlers.DatabaseHandler.SQLBoolean(false)+")) AND ProductTypeType = "+(int)SdlUtils.Enums.ProductTypeTypes.Room+")))";
				}
				else
				{
					lSQL+=
					" and (SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WHERE SdlProductTypes.Is24Hours = "+DatabaseHandlers.DatabaseHandler.SQLBoolean(true)+" AND ProductTypeType = "+(int)SdlUtils.Enums.ProductTypeTypes.Room+")))";
				}
			}
			// In the grouped select, the Product column reads 'Accommodation' when the
			// transaction's product has the same name and description as the reservation's room,
			// and otherwise shows the product name.
			lSQL+=
			"	select Room_ProductID,(select name + ' - ' + description from SdlProducts (NOLOCK) where ProductID=Room_ProductID) as Room,(select case when (name + ' - ' + description = (select name + ' - ' + description from SdlProducts (NOLOCK) where ProductID=Room_ProductID)) then 'Accommodation' else Name end from SdlProducts (NOLOCK) where ProductID=#FirstTable.ProductID) as Product,(select name from SdlLevies (NOLOCK) where LevyID=#FirstTable.LevyID) as Levy,(select Name from SdlExpenseTypes (NOLOCK) where ExpenseTypeID=#FirstTable.ExpenseTypeID) as Expense,(select name from SdlPaymentTypes (NOLOCK) where PaymentTypeID=#FirstTable.PaymentTypeID) as Payment,(select ISNULL(Firstname, '') + ' ' + ISNULL(Lastname, '') from "+SdlUtils.SdlCache.GetSharedTableName("SdContacts")+" (NOLOCK) where ContactID=#FirstTable.ContactID) as Contact,(select name from "+SdlUtils.SdlCache.GetSharedTableName("SdAccounts")+" (NOLOCK) where AccountID=#FirstTable.AccountID) as Account";
			if(pTaxInclusive)
				lSQL+=",sum(Amount) as Amount";
			else
				lSQL+=",(sum(Amount)- sum(Tax1)) as Amount";
			// RN counts each overlapping reservation's nights clipped to the month window [@Date,
			// @Date3]. For example, with March as the month, an arrival on Feb 28 and departure on
			// Mar 3 gives DATEDIFF(Mar 1, Mar 3) = 2.
			lSQL+=",(select SUM(case when DateArrival<@Date then DATEDIFF(dd, @Date, case when DateDepart>@Date3 then @Date3 else DateDepart end) else case when DateDepart>@Date3 then DATEDIFF(dd, DateArrival, @Date3) else DATEDIFF(dd, DateArrival, DateDepart) end end) from SdReservations (NOLOCK) where DateDepart>@Date and DateArrival<=@Date2 and IsActive="+DatabaseHandlers.DatabaseHandler.SQLBoolean(true)+" and NoShow="+DatabaseHandlers.DatabaseHandler.SQLBoolean(false)+" and ProductID=Room_ProductID "+(!pComplimentary?" AND ReservationTypeID <>"+1:"")+" ) AS RN";
			// BN is the same clipped night count multiplied by the guest count (adults plus three
			// child columns), giving bed-nights.
			lSQL+=",(select SUM(case when DateArrival<@Date then ((Adults + Child1 + Child2 + Child3) * DATEDIFF(dd, @Date, case when DateDepart>@Date3 then @Date3 else DateDepart end)) else case when DateDepart>@Date3 then ((Adults + Child1 + Child2 + Child3) * DATEDIFF(dd, DateArrival, @Date3)) else ((Adults + Child1 + Child2 + Child3) * DATEDIFF(dd, DateArrival, DateDepart)) end end) from SdReservations (NOLOCK) where DateDepart>@Date and DateArrival<=@Date2 and IsActive="+DatabaseHandlers.DatabaseHandler.SQLBoolean(true)+" and NoShow="+DatabaseHandlers.DatabaseHandler.SQLBoolean(false)+" and ProductID=Room_ProductID "+(!pComplimentary?" AND ReservationTypeID <>"+1:"")+") AS BN";
			lSQL += ",(select R.Is24Hours FROM SdReservations R where R.ReservationID = #FirstTable.ReservationID) as Is24HourBooking";
			// Ordering by Room_ProductID first keeps each room's rows contiguous, which the
			// per-room totals in the loop depend on; the temp table is dropped in the same batch.
			lSQL+=" from #FirstTable group by Room_ProductID, ContactID, AccountID, ProductID, LevyID, ExpenseTypeID, PaymentTypeID, ReservationID order by Room_ProductID, ContactID, AccountID DROP TABLE #FirstTable";

			// Tracks which room group is open; -1 means none yet, so no total is written before
			// the first header.
			decimal lRoomTotal = 0;
			int lLastProductID = -1, lProductID;

			try
			{
				List<SdlUtils.Structs.DBParam> lParms = new List<SdlUtils.Structs.DBParam>();
				lParms.Add(new SdlUtils.Structs.DBParam() { Name = "@Date", Value = mStartDate.Date, DBType = DbType.DateTime });
				// Last day of the month. For a start of 2024-03-01, subtracting one second from
				// 2024-04-01 gives 2024-03-31 23:59:59, and .Date makes it 2024-03-31.
				lParms.Add(new SdlUtils.Structs.DBParam() { Name = "@Date2", Value = mStartDate.Date.AddMonths(1).AddSeconds(-1).Date, DBType = DbType.DateTime });
				// Exclusive month end, one day after @Date2 (2024-04-01 in the example above).
				lParms.Add(new SdlUtils.Structs.DBParam() { Name = "@Date3", Value = mStartDate.Date.AddMonths(1).AddSeconds(-1).Date.AddDays(1).Date, DBType = DbType.DateTime });
				
				foreach(DataRow pRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL,lParms)).Rows)
				{
					mCol = 1; lProductID = Utils.SQLObjectGetId(pRow[0]);

					// A new Room_ProductID closes the previous group with a bold total, skips a
					// blank row and writes the room's header block.
					if(lLastProductID != lProductID)
					{
						if(lLastProductID > 0)
						{
							mExcelView.setRowFontBold(mRow); mExcelView.setCellValue(mRow, 2, "Total"); mExcelView.setCellValue(mRow++, 3, lRoomTotal);
						}
						mRow++; lRoomTotal = 0; lLastProductID = lProductID;

						mExcelView.setRowFontBold(mRow); mExcelView.setCellValue(mRow, 1, Utils.SQLObjectGetString(pRow[1])); mExcelView.setCellValue(mRow, 2, "Guest/Company"); mExcelView.setCellValue(mRow++, 3, "Amount");
						// The hourly-versus-statistics choice for the whole room group is made
						// from the first row's reservation only.
						bool lIs24Hours = Utils.SQLGetObjectBoolean(pRow[11]);
						if(pHourly && !lIs24Hours)
						{
							// Capacity is the room type's max pax times the days in the month,
							// e.g. 2 × 31 = 62.
							int lAvailBeds = SdlUtils.SdlCache.GetMaxPax(SdlUtils.SdlCache.GetProductTypeID(lProductID)) * DateTime.DaysInMonth(mStartDate.Year, mStartDate.Month);
							// Reads column 10 (BN); a value that reads as -1 is treated as 0.
							int lNights = Utils.SQLObjectGetId(pRow[10]) == -1 ? 0 : Convert.ToInt32(pRow[10]);
							decimal hoursNon24HoursReservations = this.countNon24HoursReservations(lParms, lProductID);
							mExcelView.setCellValue(mRow++, 1, (lAvailBeds - lNights).ToString() + " Rooms Available to Sell");
							mExcelView.setCellValue(mRow++, 1, hoursNon24HoursReservations.ToString() + " Hour(s) Reservation(s)");
						}
						else
						{
							int lAvailBeds = SdlUtils.SdlCache.GetMaxPax(SdlUtils.SdlCache.GetProductTypeID(lProductID)) * DateTime.DaysInMonth(mStartDate.Year, mStartDate.Month);
							int lNights = Utils.SQLObjectGetId(pRow[9]) == -1 ? 0 : Convert.ToInt32(pRow[9]);
							int lBeds = Utils.SQLObjectGetId(pRow[10]) == -1 ? 0 : Convert.ToInt32(pRow[10]);
							// Truncates to two decimals rather than rounding, and divides by 1
							// when capacity is not positive. For example, 45 booked of 62 gives
							// 0.72580… × 10000 = 7258.06, truncated to 7258, /100 = 72.58.
							decimal lPercentage = Math.Truncate(((decimal)lBeds / (lAvailBeds <= 0 ? 1 : lAvailBeds)) * 10000) / 100;
							mExcelView.setCellValue(mRow++, 1, lAvailBeds.ToString() + " Beds Available to Sell"); mExcelView.setCellValue(mRow++, 1, lBeds.ToString() + " Beds Booked"); mExcelView.setCellValue(mRow++, 1, lPercentage.ToString("0.00") + " % Occupancy"); mExcelView.setCellValue(mRow++, 1, lNights.ToString() + " Nights Booked");
						}
					}
	
					// Column 1 takes the first non-empty of product, levy, expense type or payment
					// type. If all are empty, mCol stays at 1, so the name and amount shift one
					// column left.
					if(Utils.SQLObjectGetString(pRow[2]) != "")
						mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(pRow[2]));
					else if(Utils.SQLObjectGetString(pRow[3]) != "")
						mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(pRow[3]));
					else if(Utils.SQLObjectGetString(pRow[4]) != "")
						mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(pRow[4]));
					else if(Utils.SQLObjectGetString(pRow[5]) != "")
						mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(pRow[5]));
					// The contact name is preferred over the account name for the guest/company
					// column.
					if(Utils.SQLObjectGetString(pRow[6]) != "")
						mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(pRow[6]));
					else
						mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(pRow[7]));
					lRoomTotal += Utils.SQLObjectGetDecimal(pRow[8]);
					mExcelView.setCellValue(mRow++, mCol++, Utils.SQLObjectGetDecimal(pRow[8]));
				}

				// Writes the total of the last room group, which no later room change would
				// otherwise close.
				if(lLastProductID > 0)
				{
					mExcelView.setRowFontBold(mRow); mExcelView.setCellValue(mRow, 2, "Total"); mExcelView.setCellValue(mRow++, 3, lRoomTotal);
				}

				// The start date is passed as both period bounds of the converted report.
				return ReportConverter.Converter.ConvertFromExcel(mExcelView, lReportName, lParameters, lDescription, pStartDate, pStartDate, true);
			}
			catch(Exception e)
			{
				// Any failure, from SQL or from the sheet, is rethrown with a generic message and
				// the original kept as the inner exception.
				throw new Exception("Could not load the details", e);
			}
		}

		private decimal countNon24HoursReservations(List<SdlUtils.Structs.DBParam> parms, int productID)
		{
			decimal cummulativeHours = 0;
			foreach(DataRow pRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2
				(

					"select datediff(minute, StartTime, EndTime) FROM SdReservations WHERE Is24Hours = "+ DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +" AND ProductID = " + productID.ToString() + " AND DateArrival>= @Date AND DateDepart <= @Date3 AND IsActive = "+DatabaseHandlers.DatabaseHandler.SQLBoolean(true)+" AND IsConference = "+DatabaseHandlers.DatabaseHandler.SQLBoolean(false)+" AND IsConfRoom = "+DatabaseHandlers.DatabaseHandler.SQLBoolean(false)+" AND(ProductID IN(SELECT ProductID FROM SdlProducts WHERE ProductTypeID IN(SELECT ProductTypeID FROM SdlProductTypes WHERE IsConferenceRoom = "+DatabaseHandlers.DatabaseHandler.SQLBoolean(false)+")))",parms)).Rows)
			{
				// Each row is one reservation's StartTime-to-EndTime length in minutes.
				cummulativeHours+= Utils.SQLObjectGetId(pRow[0]);
			}
			return cummulativeHours / 60;
		}
	}
}
