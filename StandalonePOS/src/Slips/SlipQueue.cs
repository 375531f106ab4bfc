/*
 * Reads the whole SlipQueue table, oldest first, and hands it to the printing side in three forms:
 * raw slip data, formatted docket data and cash drawer open requests, each a separate pass over
 * every queued row. Raw rows are turned into slips by the builder matching their SlipType, and
 * each produced item is tagged with its row's QueueID. UpdatePOSPrinterQueue takes the per-item
 * results back by that ID, deleting printed rows and recording a failure reason on the rest. Only
 * LoadAll throws; the other methods log exceptions to file and return what they gathered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using POSSlipBuilder.Controllers;
using POSSlipBuilder.Models;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using StandalonePOS.Slips.Models;

namespace StandalonePOS.Slips
{
	public class SlipQueue
	{
		/// <summary>
		/// Load all documents queued for slip printing
		/// </summary>
		/// <returns></returns>
		public static List<QueueItem> LoadAll()
		{
			// Stays empty when the table has no rows; it is never null.
			List<QueueItem> _slips = new List<QueueItem>();
			try
			{
				// Same 24 columns and ordinals as QueueItem.Load, oldest DateQueued first, with no
				// filter, so rows that already failed are included.
				string SQL = " SELECT QueueID,PosTabID,UserID,POSTerminalID,SlipType,DateQueued,TransactionIDs,CashupID,ReservationID,AccountName,RoomName,PrintRaw,UserFirstName,UserLastName,SupervisorID,ShowDeletedTables,InvoiceID,FailureReason,ProductsPerPrinterList,OrderItems,IsVoid,IsCashDrawer,TransactionsToPlate,AllTransactions "
					         + "FROM SlipQueue ORDER BY DateQueued ASC";

				using(IDatabase _database = DatabaseHandler.GetDatabaseHandler(String.Empty))
				{
					_database.CreateCommand(SQL);

					using(var dr = _database.ExecuteReader())
					{
						while(dr.Read())
						{
							// The default constructor runs before the initializer, but every
							// property is then overwritten from the row, with lists parsed exactly
							// as in QueueItem.Load.
							_slips.Add
							(
								new QueueItem
								{
									QueueID = _database.SQLGetId(dr, 0),
									PosTabID = _database.SQLGetId(dr, 1),
									UserID = _database.SQLGetId(dr, 2),
									POSTerminalID = _database.SQLGetId(dr, 3),
									SlipType = (SlipTypes)_database.SQLGetId(dr, 4),
									DateQueued = _database.SQLGetDateTime(dr, 5),
									TransactionIDs = _database.SQLGetString(dr, 6).Length > 0 ? _database.SQLGetString(dr, 6).Split(',').Select(int.Parse).ToList() : new List<int>(),
									CashupID = _database.SQLGetId(dr, 7),
									ReservationID = _database.SQLGetId(dr, 8),
									AccountName = _database.SQLGetString(dr, 9),
									RoomName = _database.SQLGetString(dr, 10),
									PrintRaw = _database.SQLGetBoolean(dr, 11),
									UserFirstName = _database.SQLGetString(dr, 12),
									UserLastName = _database.SQLGetString(dr, 13),
									SupervisorID = _database.SQLGetId(dr, 14),
									ShowDeletedTables = _database.SQLGetBoolean(dr, 15),
									InvoiceID = _database.SQLGetId(dr, 16),
									FailureReason = _database.SQLGetString(dr, 17),
									ProductsPerPrinterList = QueueItem.GetObjectFromJson<List<POSProductsPerPrinter>>(_database.SQLGetString(dr, 18)),
									OrderItems = QueueItem.GetObjectFromJson<List<PosTransactionListViewDetails>>(_database.SQLGetString(dr, 19)),
									IsVoid = _database.SQLGetBoolean(dr, 20),
									IsCashDrawer = _database.SQLGetBoolean(dr, 21),
									TransactionsToPlate = _database.SQLGetString(dr, 22).Length > 0 ? _database.SQLGetString(dr, 22).Split(',').Select(int.Parse).ToList() : new List<int>(),
									AllTransactions = _database.SQLGetString(dr, 23).Length > 0 ? _database.SQLGetString(dr, 23).Split(',').Select(int.Parse).ToList() : new List<int>()
								}
							);
						}
					}
				}
			}
			catch(Exception)
			{
				// Errors reach the callers below, each of which catches and logs them.
				throw;
			}

			return _slips;
		}

		/// <summary>
		/// Gather documnet data from the Queue pre serializing
		/// </summary>
		/// <param name="pInstalledPrinters"></param>
		/// <returns></returns>
		public static List<SlipData> GetSlipsToPrint(List<string> pInstalledPrinters)
		{
			List<SlipData> _slips = new List<SlipData>();

			try
			{
				// Each call re-reads the whole queue, so a row stays in every pass until
				// UpdatePOSPrinterQueue deletes it.
				List<QueueItem> _queuedItems = LoadAll();

				if(_queuedItems.Count <= 0)
				{
					return _slips;
				}

				//Filter out dockets that don't print raw -> handled as formatted dockets
				_queuedItems.RemoveAll(S => S.SlipType == SlipTypes.Docket && !S.PrintRaw);

				foreach(var Slip in _queuedItems)
				{
					// Starts as an empty list, so a SlipType with no case below, such as
					// CashDrawer, adds nothing.
					List<SlipData> _slipDataList = new List<SlipData>();
					// Per-row try: a row whose builder throws is logged and skipped, stays queued,
					// and the remaining rows are still processed.
					try
					{
						switch(Slip.SlipType)
						{
							case SlipTypes.Order:
								// The out values from the builders are not used in this pass.
								_slipDataList = Order.GetSlips(Slip, pInstalledPrinters, out bool unused1, out bool unused2);
								break;
							case SlipTypes.PlateControl:
								_slipDataList = PlateControlSlip.GetSlips(Slip, pInstalledPrinters, out string unused);
								break;
							case SlipTypes.Docket:
								_slipDataList = Docket.GetSlips(Slip);

								// A null docket result deletes the row at once, because no slip
								// would carry its QueueID back for a later delete.
								if(_slipDataList == null)
								{
									QueueItem.Delete(Slip.QueueID);
								}

								break;
							case SlipTypes.Cashup:
								_slipDataList = Cashup.GetSlips(Slip);
								break;
							case SlipTypes.Payout:
								_slipDataList = Payout.GetSlips(Slip);
								break;
						}

						if(_slipDataList != null)
						{
							foreach(SlipData item in _slipDataList)
							{
								// Tagging each slip with its row's ID lets UpdatePOSPrinterQueue
								// act on the right row; a single row may yield several slips that
								// share the ID.
								item.SlipQueueID = Slip.QueueID;
								_slips.Add(item);
							}
						}
					}
					catch(Exception ex)
					{
						SBase.Utils.WriteLog(ex, Utils.LogType.File);
					}
				}
			}
			catch(Exception ex)
			{
				// Reached only when LoadAll fails; the list returned is then empty.
				Utils.WriteLog(ex, Utils.LogType.File);
			}

			return _slips;
		}

		/// <summary>
		/// Get items for docket printing using the SlipDataModel
		/// </summary>
		/// <returns></returns>
		public static List<DocketConstructionData> GetFormattedDocketSlipsToPrint()
		{
			List<DocketConstructionData> ret = new List<DocketConstructionData>();

			try
			{
				List<QueueItem> _queuedItems = LoadAll();
				if(_queuedItems.Count <= 0)
				{
					return ret;
				}

				//Get Printable Dockets:
				_queuedItems = _queuedItems.Where(S => S.SlipType == SlipTypes.Docket && !S.PrintRaw).ToList();
				if(_queuedItems.Count <= 0)
				{
					return ret;
				}

				foreach(QueueItem Slip in _queuedItems)
				{
					DocketConstructionData _docket = Docket.GetFormattedSlipData(Slip);

					// A null result is treated as printed: the row is deleted through
					// UpdatePOSPrinterQueue so it is not offered again.
					if(_docket == null)
					{
						//Delete item and continue:
						UpdateQueueModel data = new UpdateQueueModel {Printed = true, QueueID = Slip.QueueID};
						UpdatePOSPrinterQueue(new List<UpdateQueueModel> {data});
						continue;
					}

					// Lets the print report name this row when it calls UpdatePOSPrinterQueue.
					_docket.SlipQueueID = Slip.QueueID;

					ret.Add(_docket);
				}
			}
			catch(Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.File);
			}

			return ret;
		}

		/// <summary>
		/// Get items for  cash dra  printing using the SlipDataModel
		/// </summary>
		/// <returns></returns>
		public static List<CashDrawerConstructionData> GetCashDrawerItemsToOpen()
		{
			List<CashDrawerConstructionData> ret = new List<CashDrawerConstructionData>();

			try
			{
				List<QueueItem> _queuedItems = LoadAll();
				if(_queuedItems.Count <= 0)
				{
					return ret;
				}


				//Get Cash Drawer Items to print!!
				_queuedItems = _queuedItems.Where(S => S.SlipType == SlipTypes.CashDrawer && S.IsCashDrawer).ToList();
				if(_queuedItems.Count <= 0)
				{
					return ret;
				}

				// Each request targets the printer of the row's terminal; the row is not removed
				// here and stays queued until it is reported as printed.
				foreach(QueueItem Slip in _queuedItems)
				{
					//Get Cash drawer printer for the current terminal!
					SdhTerminal _terminal = SdhTerminals.Load(Slip.POSTerminalID);

					//Create Data for printing:
					var _data = new CashDrawerConstructionData
					{
						PrinterName = _terminal.Printer,
						SlipQueueID = Slip.QueueID
					};

					ret.Add(_data);
				}
			}
			catch(Exception ex)
			{
				// The try wraps the whole loop, so an exception for one row stops the pass and the
				// requests built before it are returned.
				Utils.WriteLog(ex, Utils.LogType.File);
			}

			return ret;
		}

		/// <summary>
		/// Updates the queu printing status after printing from POS -> print success / failure
		/// </summary>
		/// <param name="pData"></param>
		/// <returns></returns>
		public static bool UpdatePOSPrinterQueue(List<UpdateQueueModel> pData)
		{
			try
			{
				// Printed entries are deleted; unprinted ones keep their row, with FailureReason
				// set, so they are offered again on the next pass.
				foreach(UpdateQueueModel _response in pData)
				{
					if(!_response.Printed)
					{
						QueueItem.PrintFailure(_response.QueueID, _response.FailureReason);
						continue;
					}
					QueueItem.Delete(_response.QueueID);
				}
			}
			catch(Exception ex)
			{
				// An exception, including a null list, stops processing; entries handled before it
				// stay applied and false is returned.
				Utils.WriteLog(ex, Utils.LogType.File);
				return false;
			}

			// True even when a delete or failure update matched no row, because their results are
			// not checked.
			return true;
		}
	}
}
