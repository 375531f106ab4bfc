/*
 * Represents one row of the SlipQueue table: one record type carries the fields of every slip
 * kind, so a single class implements all the slip interfaces and is read through whichever one its
 * SlipType needs. Save inserts when QueueID is not positive, first drawing a new ID from the
 * "SlipQueue" sequence, and otherwise updates the row in place. Load here and SlipQueue.LoadAll
 * read the same 24 columns by ordinal, so all three statements must change together. Integer lists
 * are stored as comma-separated text and the two object lists as JSON through the static helpers
 * at the end. Delete and PrintFailure act on a row by ID alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Newtonsoft.Json;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;
using StandalonePOS.Slips.Interfaces;

namespace StandalonePOS.Slips
{
	/// <summary>
	/// Save writes every column whatever the SlipType, so fields that a slip kind does not use are
	/// stored with their constructor defaults: -1, an empty string, an empty list or false.
	/// </summary>
	public class QueueItem : IQueueItem, IOrder, IPayout, ICashup, IPlateControl, IDocket
	{
		#region Properties
		/// <summary>
		/// Stays -1 until saved; any value of 0 or below makes Save insert a new row instead of
		/// updating one.
		/// </summary>
		public int QueueID { get; set; }
		/// <summary>
		/// Stored as an int column and cast back to the enum on load.
		/// </summary>
		public SlipTypes SlipType { get; set; }
		public int PosTabID { get; set; }
		public int UserID { get; set; }
		public int POSTerminalID { get; set; }
		/// <summary>
		/// SlipQueue.LoadAll orders rows by this column, so it decides the order in which queued
		/// slips are handed out.
		/// </summary>
		public DateTime DateQueued { get; set; }
		/// <summary>
		/// Persisted as comma-separated text, e.g. [12, 15] is stored as "12,15".
		/// </summary>
		public List<int> TransactionIDs { get; set; }
		public int CashupID { get; set; }
		public int ReservationID { get; set; }
		public string AccountName { get; set; }
		public string RoomName { get; set; }
		/// <summary>
		/// Defaults to true; a docket with this false is left out of the raw slip pass in SlipQueue
		/// and goes to the formatted docket pass instead.
		/// </summary>
		public bool PrintRaw { get; set; }
		public string UserFirstName { get; set; }
		public string UserLastName { get; set; }
		public int SupervisorID { get; set; }
		public bool ShowDeletedTables { get; set; }
		public int InvoiceID { get; set; }
		/// <summary>
		/// Written through PrintFailure when printing fails; the row itself stays queued.
		/// </summary>
		public string FailureReason { get; set; }
		/// <summary>
		/// This list and OrderItems are persisted as JSON text rather than as separate columns.
		/// </summary>
		public List<POSProductsPerPrinter> ProductsPerPrinterList { get; set; }
		public List<PosTransactionListViewDetails> OrderItems { get; set; }
		public bool IsVoid { get; set; }
		/// <summary>
		/// SlipQueue picks up a cash drawer request only when SlipType is CashDrawer and this is
		/// true.
		/// </summary>
		public bool IsCashDrawer { get; set; }
		public List<int> TransactionsToPlate { get; set; }
		public List<int> AllTransactions { get; set; }
		#endregion

		/// <summary>
		/// The default constructor runs first so every field has its default; pOrderID is then
		/// passed to Load as the queue ID. Load's result is not kept, so a missing row leaves
		/// QueueID at -1.
		/// </summary>
		public QueueItem(int pOrderID) : this()
		{
			// 0 or a negative value gives an unsaved, default item without touching the database.
			if(pOrderID > 0)
			{
				Load(pOrderID);
			}
		}

		public QueueItem()
		{
			// -1 marks an ID as not set; Save relies on QueueID being 0 or below to choose an
			// insert.
			QueueID = -1;
			SlipType = SlipTypes.Order;
			PosTabID = -1;
			UserID = -1;
			POSTerminalID = -1;
			// Uses local time at construction, so the queue position reflects when the item was
			// created rather than when it was saved.
			DateQueued = DateTime.Now;
			// Lists start empty so Save can join and serialize them as built; an empty list is
			// stored as an empty string and read back as an empty list.
			TransactionIDs = new List<int>();
			CashupID = -1;
			ReservationID = -1;
			AccountName = string.Empty;
			RoomName = string.Empty;
			PrintRaw = true;
			UserFirstName = string.Empty;
			UserLastName = string.Empty;
			SupervisorID = -1;
			ShowDeletedTables = false;
			InvoiceID = -1;
			FailureReason = string.Empty;
			ProductsPerPrinterList = new List<POSProductsPerPrinter>();
			OrderItems = new List<PosTransactionListViewDetails>();
			IsVoid = false;
			IsCashDrawer = false;
			TransactionsToPlate = new List<int>();
			AllTransactions = new List<int>();
		}

		/// <summary>
		/// Save Slip thats Queued for printing
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			bool blRes = false;
			try
			{
				string SQL = string.Empty;

				// The new ID is taken from the sequence and set on the instance before the insert
				// runs, so a later Save on the same instance updates that row.
				if(QueueID <= 0)
				{
					QueueID = SdlUtils.SdlSequence.GetNextValue("SlipQueue");
					SQL = " INSERT INTO SlipQueue ( QueueID,PosTabID,UserID,POSTerminalID,SlipType,DateQueued,TransactionIDs,CashupID,ReservationID,AccountName,RoomName,PrintRaw,UserFirstName,UserLastName,SupervisorID,ShowDeletedTables,InvoiceID,FailureReason,ProductsPerPrinterList,OrderItems,IsVoid,IsCashDrawer,TransactionsToPlate,AllTransactions ) VALUES "
						+ " (  @QueueID,@PosTabID,@UserID,@POSTerminalID,@SlipType,@DateQueued,@TransactionIDs,@CashupID,@ReservationID,@AccountName,@RoomName,@PrintRaw,@UserFirstName,@UserLastName,@SupervisorID,@ShowDeletedTables,@InvoiceID,@FailureReason,@ProductsPerPrinterList,@OrderItems,@IsVoid,@IsCashDrawer,@TransactionsToPlate,@AllTransactions )";
				}
				else
				{
					// Every column except the key is rewritten; if the row was deleted in the
					// meantime, no row matches and Save returns false.
					SQL = " UPDATE SlipQueue SET "
						  + " PosTabID=@PosTabID,UserID=@UserID,POSTerminalID=@POSTerminalID,SlipType=@SlipType,DateQueued=@DateQueued,TransactionIDs=@TransactionIDs,CashupID=@CashupID,ReservationID=@ReservationID,AccountName=@AccountName,RoomName=@RoomName,PrintRaw=@PrintRaw,"
						  + "UserFirstName=@UserFirstName,UserLastName=@UserLastName,SupervisorID=@SupervisorID,ShowDeletedTables=@ShowDeletedTables,InvoiceID=@InvoiceID,FailureReason=@FailureReason,ProductsPerPrinterList=@ProductsPerPrinterList,OrderItems=@OrderItems,IsVoid=@IsVoid,IsCashDrawer=@IsCashDrawer,TransactionsToPlate=@TransactionsToPlate,AllTransactions=@AllTransactions "
						  + " WHERE QueueID=@QueueID";
				}

				using(IDatabase _database = DatabaseHandler.GetDatabaseHandler(String.Empty))
				{
					_database.CreateCommand(SQL);

					// One parameter set serves both statements; in the UPDATE, @QueueID is used
					// only in the WHERE clause.
					_database.AddParameter("@QueueID", DbType.Int32, QueueID, ParameterDirection.Input);
					_database.AddParameter("@PosTabID", DbType.Int32, PosTabID, ParameterDirection.Input);
					_database.AddParameter("@UserID", DbType.Int32, UserID, ParameterDirection.Input);
					_database.AddParameter("@POSTerminalID", DbType.Int32, POSTerminalID, ParameterDirection.Input);
					// The enum value is passed under DbType.Int32, matching the int cast that Load
					// uses to read it back.
					_database.AddParameter("@SlipType", DbType.Int32, SlipType, ParameterDirection.Input);
					_database.AddParameter("@DateQueued", DbType.DateTime, DateQueued, ParameterDirection.Input);
					// Joins the IDs with commas, e.g. [3, 7, 9] gives "3,7,9"; an empty list gives
					// an empty string, which Load turns back into an empty list.
					_database.AddParameter("@TransactionIDs", DbType.String, String.Join(",", TransactionIDs.Select(n => n.ToString()).ToArray()), ParameterDirection.Input);
					_database.AddParameter("@CashupID", DbType.Int32, CashupID, ParameterDirection.Input);
					_database.AddParameter("@ReservationID", DbType.Int32, ReservationID, ParameterDirection.Input);
					_database.AddParameter("@AccountName", DbType.String, AccountName, ParameterDirection.Input);
					_database.AddParameter("@RoomName", DbType.String, RoomName, ParameterDirection.Input);
					_database.AddParameter("@PrintRaw", DbType.Boolean, PrintRaw, ParameterDirection.Input);
					_database.AddParameter("@UserFirstName", DbType.String, UserFirstName, ParameterDirection.Input);
					_database.AddParameter("@UserLastName", DbType.String, UserLastName, ParameterDirection.Input);
					_database.AddParameter("@SupervisorID", DbType.Int32, SupervisorID, ParameterDirection.Input);
					_database.AddParameter("@ShowDeletedTables", DbType.Boolean, ShowDeletedTables, ParameterDirection.Input);
					_database.AddParameter("@InvoiceID", DbType.Int32, InvoiceID, ParameterDirection.Input);
					_database.AddParameter("@FailureReason", DbType.String, FailureReason, ParameterDirection.Input);
					// Compact JSON with null members left out; Load deserializes it back into the
					// same list type.
					_database.AddParameter("@ProductsPerPrinterList", DbType.String, ConvertJsonToString(ProductsPerPrinterList), ParameterDirection.Input);
					_database.AddParameter("@OrderItems", DbType.String, ConvertJsonToString(OrderItems), ParameterDirection.Input);
					_database.AddParameter("@IsVoid", DbType.Boolean, IsVoid, ParameterDirection.Input);
					_database.AddParameter("@IsCashDrawer", DbType.Boolean, IsCashDrawer, ParameterDirection.Input);
					_database.AddParameter("@TransactionsToPlate", DbType.String, String.Join(",", TransactionsToPlate.Select(n => n.ToString()).ToArray()), ParameterDirection.Input);
					_database.AddParameter("@AllTransactions", DbType.String, String.Join(",", AllTransactions.Select(n => n.ToString()).ToArray()), ParameterDirection.Input);
					// Success means exactly one row was affected; 0 rows gives false, and an
					// exception propagates instead of returning false.
					blRes = _database.ExecuteNonQuery() == 1;
				}
			}
			catch(Exception)
			{
				// Database and serialization errors reach the caller unchanged rather than
				// becoming a false result.
				throw;
			}

			return blRes;
		}

		/// <summary>
		/// Load current queued slip based on ID
		/// </summary>
		/// <param name="pQueueID"></param>
		/// <returns></returns>
		public bool Load(int pQueueID)
		{
			// Stays false when no row has this ID; in that case every field keeps its current
			// value.
			bool blRes = false;

			try
			{
				string SQL = " SELECT QueueID,PosTabID,UserID,POSTerminalID,SlipType,DateQueued,TransactionIDs,CashupID,ReservationID,AccountName,RoomName,PrintRaw,UserFirstName,UserLastName,SupervisorID,ShowDeletedTables,InvoiceID,FailureReason,ProductsPerPrinterList,OrderItems,IsVoid,IsCashDrawer,TransactionsToPlate,AllTransactions "
					+ "FROM SlipQueue WHERE QueueID=@QueueID";

				using(IDatabase _database = DatabaseHandler.GetDatabaseHandler(String.Empty))
				{
					_database.CreateCommand(SQL);

					_database.AddParameter("@QueueID", DbType.Int32, pQueueID, ParameterDirection.Input);

					using(var dr = _database.ExecuteReader())
					{
						// Only the first row is read; the ordinals below follow the column order
						// of the SELECT above.
						if(dr.Read())
						{
							QueueID = _database.SQLGetId(dr, 0);
							PosTabID = _database.SQLGetId(dr, 1);
							UserID = _database.SQLGetId(dr, 2);
							POSTerminalID = _database.SQLGetId(dr, 3);
							// An int that matches no SlipTypes member still casts without error
							// and gives a value outside the named cases.
							SlipType = (SlipTypes)_database.SQLGetId(dr, 4);
							DateQueued = _database.SQLGetDateTime(dr, 5);
							// Reverses Save's join, e.g. "3,7,9" gives [3, 7, 9] and empty text
							// gives an empty list; a piece that is not an integer makes int.Parse
							// throw.
							TransactionIDs = _database.SQLGetString(dr, 6).Length > 0 ? _database.SQLGetString(dr, 6).Split(',').Select(int.Parse).ToList() : new List<int>();
							CashupID = _database.SQLGetId(dr, 7);
							ReservationID = _database.SQLGetId(dr, 8);
							AccountName = _database.SQLGetString(dr, 9);
							RoomName = _database.SQLGetString(dr, 10);
							PrintRaw = _database.SQLGetBoolean(dr, 11);
							UserFirstName = _database.SQLGetString(dr, 12);
							UserLastName = _database.SQLGetString(dr, 13);
							SupervisorID = _database.SQLGetId(dr, 14);
							ShowDeletedTables = _database.SQLGetBoolean(dr, 15);
							InvoiceID = _database.SQLGetId(dr, 16);
							FailureReason = _database.SQLGetString(dr, 17);
							// Text that holds the JSON literal null deserializes to a null list
							// rather than an empty one.
							ProductsPerPrinterList = GetObjectFromJson<List<POSProductsPerPrinter>>(_database.SQLGetString(dr, 18));
							OrderItems = GetObjectFromJson<List<PosTransactionListViewDetails>>(_database.SQLGetString(dr, 19));
							IsVoid = _database.SQLGetBoolean(dr, 20);
							IsCashDrawer = _database.SQLGetBoolean(dr, 21);
							TransactionsToPlate = _database.SQLGetString(dr, 22).Length > 0 ? _database.SQLGetString(dr, 22).Split(',').Select(int.Parse).ToList() : new List<int>();
							AllTransactions = _database.SQLGetString(dr, 23).Length > 0 ? _database.SQLGetString(dr, 23).Split(',').Select(int.Parse).ToList() : new List<int>();
							blRes = true;
						}
					}
				}
			}
			catch(Exception)
			{
				// Parse and database errors propagate to the caller; the constructor does not
				// catch them either.
				throw;
			}

			return blRes;
		}

		/// <summary>
		/// Remove queue item from queue for printing
		/// </summary>
		/// <param name="pQueueID"></param>
		/// <returns></returns>
		public static bool Delete(int pQueueID)
		{
			// Static so a row can be removed by ID without loading it, as SlipQueue does after
			// printing.
			bool blRes = false;
			try
			{
				string SQL = "DELETE FROM SlipQueue WHERE QueueID=@QueueID";
				using(IDatabase _database = DatabaseHandler.GetDatabaseHandler(String.Empty))
				{
					_database.CreateCommand(SQL);
					_database.AddParameter("@QueueID", DbType.Int32, pQueueID, ParameterDirection.Input);
					// True when any row was removed; an unknown ID gives false.
					blRes = _database.ExecuteNonQuery() > 0;
				}
			}
			catch(Exception)
			{
				throw;
			}

			return blRes;
		}

		/// <summary>
		/// Update the failure reason for a slip that failed to print
		/// </summary>
		/// <param name="pQueueID"></param>
		/// <param name="pReason"></param>
		/// <returns></returns>
		public static bool PrintFailure(int pQueueID, string pReason)
		{
			bool blRes = false;
			try
			{
				// Only FailureReason changes, so the row remains queued and SlipQueue.LoadAll
				// returns it again on its next pass.
				string SQL = "UPDATE SlipQueue SET FailureReason=@FailureReason WHERE QueueID=@QueueID";
				using(IDatabase _database = DatabaseHandler.GetDatabaseHandler(String.Empty))
				{
					_database.CreateCommand(SQL);
					_database.AddParameter("@QueueID", DbType.Int32, pQueueID, ParameterDirection.Input);
					_database.AddParameter("@FailureReason", DbType.String, pReason, ParameterDirection.Input);
					// False when no row has the given ID.
					blRes = _database.ExecuteNonQuery() > 0;
				}
			}
			catch(Exception)
			{
				throw;
			}

			return blRes;
		}

		/// <summary>
		/// Serialize obect
		/// </summary>
		/// <param name="pValue"></param>
		/// <returns></returns>
		public static string ConvertJsonToString(object pValue)
		{
			// Output has no indentation and leaves null properties out, so they are absent from
			// the stored text rather than written as null.
			JsonSerializerSettings settings = new JsonSerializerSettings
			{
				Formatting = Formatting.None,
				NullValueHandling = NullValueHandling.Ignore,
				MissingMemberHandling = MissingMemberHandling.Ignore
			};

			return JsonConvert.SerializeObject(pValue, settings);
		}

		/// <summary>
		/// Deserialize Json string to Object
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="pValue"></param>
		/// <returns></returns>
		public static T GetObjectFromJson<T>(string pValue)
		{
			// Uses Json.NET's default settings; the JSON literal null yields default(T), which is
			// null for the list types used here.
			return JsonConvert.DeserializeObject<T>(pValue);
		}
	}
}
