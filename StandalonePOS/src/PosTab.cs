/*
 * Supplies the POS tab with the reservations, accounts and contacts it may post to, their
 * unprocessed products and room names, and also handles cash payouts. The Reservations queries
 * build SQL text by concatenation and resolve the shared contact and account tables through
 * SdlCache.GetSharedTableName. They read rows through an IDatabase handle from DatabaseHandler and
 * map them into ReserTagInfo, RoomTag or ReservationProductDetails values. Which statuses count as
 * in house depends on SdlCache.ActiveVenue.ActiveOutsInPOS: checked in only, or checked in and
 * checked out. Payouts lists open payout transactions for a date range, saves new ones through
 * SdhTransaction and reverses them by cancelling and logging each. Structs groups the plain data
 * carriers the tab passes around.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using SdlUtils;
using SdlUtils.Config;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SdlUtils.Structs;
using SdlUtils.Enums;
using POSSlipBuilder;
using System.Data.SqlTypes;

namespace StandalonePOS
{
	// Reservation Functions
	public class Reservations
	{
		/// <summary>
		/// Pass-through to SdhPosTab. GetPOSReservationProducts uses the same source to decide
		/// which reservation and account or contact pairs may supply products.
		/// </summary>
		public static List<ReserTagInfo> LoadInHouseReservations()
		{
			return SdhPosTab.LoadInHouseReservations();
		}

		/// <summary>
		/// Builds one ReserTagInfo per postable party of each matching reservation, so one
		/// reservation can yield several entries that share ResID but differ in AccountID or
		/// ContactID, with -1 marking the unused side. pCountProductsString is appended directly
		/// after column 17 of the select list. When it is not empty it must start with a comma and
		/// supply product-count columns at ordinals 18 to 21; each branch notes which one it reads.
		/// A pFilterResID above zero narrows the result to that reservation.
		/// </summary>
		public static List<ReserTagInfo> LoadPOSPostReservations(Int32 pFilterResID, String pCountProductsString)
		{
			List<ReserTagInfo> returnValues = new List<ReserTagInfo>();

			try
			{
				// Select-list ordinals the reader depends on: 0 reservation ID, 1 conference flag,
				// 2 and 3 product name and description, 4 and 5 arrival and departure, 6 the
				// SxReservationContacts contact, 7 Other_AccountID, 8 Agent_AccountID, 9
				// Agent2_AccountID, 10 group name, 11 and 12 contact first and last name, 13 to 15
				// the POS block flags of the accounts in 7, 8 and 9, 16 the contact's block flag,
				// 17 Account_ContactID. Inserting a column shifts every later index.
				String sql = "SELECT SdReservations.ReservationID,SdReservations.IsConference,SdlProducts.Name,SdlProducts.Description,SdReservations.DateArrival,SdReservations.DateDepart,SxReservationContacts.ContactID,SdReservations.Other_AccountID,"
										 + "SdReservations.Agent_AccountID,SdReservations.Agent2_AccountID,SdReservations.GroupName,(SELECT " + SdlCache.GetSharedTableName("SdContacts")
										 + ".Firstname FROM " + SdlCache.GetSharedTableName("SdContacts")  + " WHERE " + SdlCache.GetSharedTableName("SdContacts")
										 + ".ContactID=SxReservationContacts.ContactID),(SELECT " + SdlCache.GetSharedTableName("SdContacts")
										 + ".Lastname FROM " + SdlCache.GetSharedTableName("SdContacts")  + " WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID=SxReservationContacts.ContactID),(SELECT BlockPOS FROM "+ SdlCache.GetSharedTableName("SdAccounts") +" WHERE AccountID = SdReservations.Other_AccountID) AS BlockOtherFromPOS,(SELECT BlockPOS FROM "
										+ SdlCache.GetSharedTableName("SdAccounts") +" WHERE AccountID = SdReservations.Agent_AccountID) AS BlockAgentFromPOS,(SELECT BlockPOS FROM "
										+ SdlCache.GetSharedTableName("SdAccounts") +" WHERE AccountID = SdReservations.Agent2_AccountID) AS BlockAgent2FromPOS,(SELECT BlockFromPOS FROM "+SdlCache.GetSharedTableName("SdContacts") +" WHERE ContactID = SdReservations.ContactID) AS BlockContactFromPOS,SdReservations.Account_ContactID"+pCountProductsString;

				// The inner join yields one row per reservation contact, which is why the loop
				// tracks IDs already seen. Only active, non-tentative, non-POS-blocked
				// reservations that are not conference rooms qualify. Non-conference ones also
				// need the contact row flagged HaveAccount.
				sql += " FROM SdReservations INNER JOIN SxReservationContacts ON SxReservationContacts.ReservationID=SdReservations.ReservationID "
						 + "FULL OUTER JOIN SdlProducts ON SdlProducts.ProductID=SdReservations.ProductID WHERE SdReservations.IsActive="
						 + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +" AND SdReservations.POSBlock="+ DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsTentative=" + DatabaseHandler.SQLBoolean(false) +" AND (SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(true) +" OR (SdReservations.IsConference="+ DatabaseHandler.SQLBoolean(false)+" AND SxReservationContacts.HaveAccount=" + DatabaseHandler.SQLBoolean(true) + "))";

				// When the venue lets checked-out guests use the POS, both CheckedIn and
				// CheckedOut pass; otherwise only CheckedIn does.
				if (SdlCache.ActiveVenue.ActiveOutsInPOS)
					sql += " AND (SdReservations.ReservationStatusID=" + Convert.ToInt32(ResStatus.CheckedIn).ToString() +
									  " OR SdReservations.ReservationStatusID=" + Convert.ToInt32(ResStatus.CheckedOut).ToString() + ")";
				else
					sql += " AND SdReservations.ReservationStatusID=" + Convert.ToInt32(ResStatus.CheckedIn).ToString();

				if (pFilterResID > 0)
					sql += " AND SdReservations.ReservationID=" + pFilterResID.ToString();

				// Numeric product names are left-padded with zeros to 21 characters so they sort
				// by value. For example, 7 becomes twenty zeros then 7 and sorts before 12, which
				// becomes nineteen zeros then 12. Other names are cut to their first 21
				// characters.
				sql += "  ORDER BY Case When IsNumeric(SdlProducts.Name) = 1 then Right(Replicate('0',21) + SdlProducts.Name, 21) When IsNumeric(SdlProducts.Name) = 0 then Left(SdlProducts.Name + Replicate('',21), 21) Else SdlProducts.Name End";
				Int32 resId;
				Boolean isConf;
				String room;
				DateTime arrival, departure;
				ReserTagInfo addInfo = new ReserTagInfo();
				// Holds the reservations whose first row has been handled. Later rows for the same
				// ID take the extra-contact path at the end of the loop.
				List<Int32> addedReservation = new List<Int32>();

				using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
				{
					db.CreateCommand(sql, null);
					using (DbDataReader reader = db.ExecuteReader())
					{
						while (reader.Read())
						{
							addInfo = new ReserTagInfo();

							resId = db.SQLGetId(reader, 0);
							isConf = db.SQLGetBoolean(reader, 1);
							// Room text is product name, hyphen, description; for example, product
							// 101 described as Sea view gives 101 - Sea view. Conference entries
							// show Conference instead.
							room = db.SQLGetString(reader, 2).Trim() + " - " + db.SQLGetString(reader, 3).Trim();
							arrival = db.SQLGetDateTime(reader, 4);
							departure = db.SQLGetDateTime(reader, 5);

							if (!addedReservation.Contains(resId))
							{
								//normal product reservation, add room, other account and agent account
								addedReservation.Add(resId);
								// For conference reservations, parties come from the account
								// columns of the first row plus the separate bill-to table, and
								// every entry shows Room as Conference.
								if (isConf)
								{
									// The account and contact entries for this row are skipped
									// when column 14, the block flag looked up for
									// Agent_AccountID, is set. The bill-to query below still runs.
									if (!db.SQLGetBoolean(reader, 14))
									{
										// Here agent1Id holds column 7 and otherId holds column 8.
										// The first entry below is for column 8 with count column
										// 20, and the second is for column 7 with count column 21.
										Int32 contactId = db.SQLGetId(reader, 6);
										Int32 agent1Id = db.SQLGetId(reader, 7);
										Int32 otherId = db.SQLGetId(reader, 8);

										if (otherId > 0)
										{
											addInfo = new ReserTagInfo();
											addInfo.ResID = resId;
											addInfo.IsConference = isConf;
											addInfo.Room = "Conference";
											addInfo.Arrival = arrival;
											addInfo.Departure = departure;
											addInfo.ContactID = db.SQLGetId(reader, 6);
											addInfo.AccountID = otherId;
											addInfo.Name = SdlAccount.GetName(addInfo.AccountID).Trim();
											if (!String.IsNullOrEmpty(pCountProductsString))
												addInfo.ProductCount = db.SQLGetId(reader, 20);
											returnValues.Add(addInfo);
										}
										if (agent1Id > 0)
										{
											// Skips column 7 when it equals column 8, so one
											// account is not listed twice for the reservation.
											if (agent1Id != otherId)
											{
												addInfo = new ReserTagInfo();
												addInfo.ResID = resId;
												addInfo.IsConference = isConf;
												addInfo.Room = "Conference";
												addInfo.Arrival = arrival;
												addInfo.Departure = departure;
												addInfo.ContactID = db.SQLGetId(reader, 6);
												addInfo.AccountID = agent1Id;
												addInfo.Name = SdlAccount.GetName(addInfo.AccountID).Trim();
												if (!String.IsNullOrEmpty(pCountProductsString))
													addInfo.ProductCount = db.SQLGetId(reader, 21);
												returnValues.Add(addInfo);
											}

											//Agent different from contact - add contact
											if (db.SQLGetId(reader, 17) != db.SQLGetId(reader, 6))
											{
												// Column 17 is the reservation's Account_ContactID.
												// When it differs from this row's contact, the
												// contact gets its own entry with AccountID -1 and
												// count column 18.
												addInfo = new ReserTagInfo();
												addInfo.ResID = resId;
												addInfo.IsConference = isConf;
												addInfo.Room = "Conference";
												addInfo.Arrival = arrival;
												addInfo.Departure = departure;
												addInfo.ContactID = db.SQLGetId(reader, 6);
												addInfo.AccountID = -1;
												addInfo.Name = db.SQLGetString(reader, 11).Trim() + " " + db.SQLGetString(reader, 12).Trim();
												if (!String.IsNullOrEmpty(pCountProductsString))
													addInfo.ProductCount = db.SQLGetId(reader, 18);
												returnValues.Add(addInfo);
											}
										}
										else if (!db.SQLGetBoolean(reader, 16)) //no agent
										{
											// With no column 7 account, the contact is listed
											// directly unless column 16 marks it as blocked from
											// POS.
											addInfo = new ReserTagInfo();
											addInfo.ResID = resId;
											addInfo.IsConference = isConf;
											addInfo.Room = "Conference";
											addInfo.Arrival = arrival;
											addInfo.Departure = departure;
											addInfo.ContactID = db.SQLGetId(reader, 6);
											addInfo.AccountID = -1;
											addInfo.Name = db.SQLGetString(reader, 11).Trim() + " " + db.SQLGetString(reader, 12).Trim();
											if (!String.IsNullOrEmpty(pCountProductsString))
												addInfo.ProductCount = db.SQLGetId(reader, 18);
											returnValues.Add(addInfo);
										}
									}

									//get bill to accounts
									String sqlBillTo = "SELECT S.ContactID,S.AccountID FROM SxReservationBillAccounts S WHERE S.ReservationID=" +
										SBase.Utils.SQLSetIdParm(resId) +
										" AND (S.ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") +" C WHERE C.ContactID=S.ContactID AND BlockFromPOS=" + DatabaseHandler.SQLBoolean(false) +
										") OR S.AccountID IN (SELECT AccountID FROM "+ SdlCache.GetSharedTableName("SdAccounts") +" A WHERE A.AccountID=S.AccountID AND BlockPOS="
										+ DatabaseHandler.SQLBoolean(false) + "))";
									// Bill-to rows pass when either their contact or their account
									// is not POS-blocked. The name comes from the account when
									// AccountID is positive, otherwise from the contact as first
									// name, hyphen, last name, and stays unset if neither
									// resolves. No product count is read for these entries.
									using (IDatabase dbB = DatabaseHandler.GetDatabaseHandler())
									{
										dbB.CreateCommand(sqlBillTo, null);
										using (DbDataReader drB = dbB.ExecuteReader())
										{
											while (drB.Read())
											{
												addInfo = new ReserTagInfo();
												addInfo.ResID = resId;
												addInfo.IsConference = isConf;
												addInfo.Room = "Conference";
												addInfo.Arrival = arrival;
												addInfo.Departure = departure;
												addInfo.ContactID = db.SQLGetId(drB, 0);
												addInfo.AccountID = db.SQLGetId(drB, 1);

												if (addInfo.AccountID > 0)
													addInfo.Name = SdlAccount.GetName(addInfo.AccountID).Trim();
												else if (addInfo.ContactID > 0)
												{
													SdlContact contact = SdlContact.getContact(addInfo.ContactID);
													if (contact != null)
														addInfo.Name = contact.Firstname + " - " + contact.Lastname;
												}

												returnValues.Add(addInfo);
											}
										}
									}
								}
								else
								{
									//get account based reservation
									if (db.SQLGetId(reader, 7) > 0 && !db.SQLGetBoolean(reader, 13))
									{
										// Non-conference reservations list up to three accounts
										// and the contact. Column 7 is added first when it is
										// positive and column 13 does not block it, with count
										// column 20.
										addInfo = new ReserTagInfo();
										addInfo.ResID = resId;
										addInfo.IsConference = isConf;
										addInfo.Room = room;
										addInfo.Arrival = arrival;
										addInfo.Departure = departure;
										addInfo.ContactID = -1;
										addInfo.AccountID = db.SQLGetId(reader, 7);
										addInfo.Name = SdlAccount.GetName(addInfo.AccountID).Trim();
										if (!String.IsNullOrEmpty(pCountProductsString))
											addInfo.ProductCount = db.SQLGetId(reader, 20);
										returnValues.Add(addInfo);
									}

									//add other account
									if (db.SQLGetId(reader, 8) > 0)
									{
										// Column 8 is added only when it differs from column 7 and
										// column 14 is clear, with count column 19.
										if (db.SQLGetId(reader, 7) != db.SQLGetId(reader, 8))
										{
											if (!db.SQLGetBoolean(reader, 14))
											{
												addInfo = new ReserTagInfo();
												addInfo.ResID = resId;
												addInfo.IsConference = isConf;
												addInfo.Room = room;
												addInfo.Arrival = arrival;
												addInfo.Departure = departure;
												addInfo.ContactID = -1;
												addInfo.AccountID = db.SQLGetId(reader, 8);
												addInfo.Name = SdlAccount.GetName(addInfo.AccountID).Trim();
												if (!String.IsNullOrEmpty(pCountProductsString))
													addInfo.ProductCount = db.SQLGetId(reader, 19);
												returnValues.Add(addInfo);
											}
										}
									}

									//add agent account
									if (db.SQLGetId(reader, 9) > 0)
									{
										// Column 9 is added only when it differs from both columns
										// 7 and 8 and column 15 is clear, with count column 21.
										// For example, accounts 40, 40 and 55 produce entries for
										// 40 and 55 only.
										if (db.SQLGetId(reader, 9) != db.SQLGetId(reader, 7))
										{
											if (db.SQLGetId(reader, 9) != db.SQLGetId(reader, 8))
											{
												if (!db.SQLGetBoolean(reader, 15))
												{
													addInfo = new ReserTagInfo();
													addInfo.ResID = resId;
													addInfo.IsConference = isConf;
													addInfo.Room = room;
													addInfo.Arrival = arrival;
													addInfo.Departure = departure;
													addInfo.ContactID = -1;
													addInfo.AccountID = db.SQLGetId(reader, 9);
													addInfo.Name = SdlAccount.GetName(addInfo.AccountID).Trim();
													if (!String.IsNullOrEmpty(pCountProductsString))
														addInfo.ProductCount = db.SQLGetId(reader, 21);
													returnValues.Add(addInfo);
												}
											}
										}
									}

									//Add contact if created and don't have any accounts
									if (!db.SQLGetBoolean(reader, 16))
									{
										// The row's contact is listed whenever column 16 is clear,
										// whatever account entries were added above, so a
										// reservation can carry account entries and a contact
										// entry together.
										addInfo = new ReserTagInfo();
										addInfo.ResID = resId;
										addInfo.IsConference = isConf;
										addInfo.Room = room;
										addInfo.Arrival = arrival;
										addInfo.Departure = departure;
										addInfo.ContactID = db.SQLGetId(reader, 6);
										addInfo.AccountID = -1;
										addInfo.Name = db.SQLGetString(reader, 11).Trim() + " " + db.SQLGetString(reader, 12).Trim();
										if (!String.IsNullOrEmpty(pCountProductsString))
											addInfo.ProductCount = db.SQLGetId(reader, 18);
										returnValues.Add(addInfo);
									}
								}
							}
							else
							{
								//add agent affilated with account
								addInfo = new ReserTagInfo();
								// A repeat row for a reservation already handled comes from
								// another SxReservationContacts row. It becomes a contact-only
								// entry with count column 18, and the account columns are ignored.
								addInfo.ResID = resId;
								addInfo.IsConference = isConf;
								addInfo.Room = room;
								addInfo.Arrival = arrival;
								addInfo.Departure = departure;
								addInfo.ContactID = db.SQLGetId(reader, 6);
								addInfo.AccountID = -1;
								if (!String.IsNullOrEmpty(pCountProductsString))
									addInfo.ProductCount = db.SQLGetId(reader, 18);

								if (isConf)
									addInfo.Room = "Conference";

								addInfo.Name = db.SQLGetString(reader, 11).Trim() + " " + db.SQLGetString(reader, 12).Trim();
								returnValues.Add(addInfo);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure, including a malformed pCountProductsString, surfaces as one
				// exception with the original as its inner exception.
				throw new Exception("Could not find reservations", e);
			}

			return returnValues;
		}

		/// <summary>
		/// True when the reservation has at least one unprocessed, still sellable product that is
		/// not accommodation. The -1 arguments fetch products without narrowing to an account or
		/// contact.
		/// </summary>
		public static bool CheckIfReservationProductsExist(Int32 pResID)
		{
			try
			{
				List<ReservationProductDetails> createProductList = SdhPosTab.GetResUnProcessedProducts(pResID,-1,-1);
				// A product is kept when it belongs to a reservation, is not yet POS printed or
				// blocked, and its cached product is active and not NeverSold. It must also be a
				// small product or one not restricted to smaller units. A null or empty list is
				// kept as is and yields false below.
				createProductList = SdlCache.ListIsNullOrEmpty(createProductList) ?
					createProductList : createProductList.Where(rr => rr.ReservationID > 0 &&
						!rr.IsPOSPrinted &&
						!rr.BlockPOS &&
						SdlCache.Products.Any(product => product.ProductID == rr.ProductID && product.IsActive && !product.NeverSold &&
							(product.IsSmallProduct || (!product.IsSmallProduct &&	!product.OnlySoldSmallerUnits)))
							).ToList();
				return !SdlCache.ListIsNullOrEmpty(createProductList) && createProductList.Any(resProd => SdlCache.IsNonAccommodation(resProd.ProductID));
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// True when any listed reservation is tentative. A null or empty list gives false, and IDs
		/// with no row add nothing.
		/// </summary>
		public static Boolean IsTableReservationsTentative(List<Int32> pResIDs)
		{
			if (pResIDs == null || pResIDs.Count <= 0)
				return false;

			Boolean returnValue = false;
			String sql = "SELECT IsTentative FROM SdReservations WHERE ReservationID IN ( ";
			// Builds the IN list from the integer IDs; for example, 5 and 9 give IN ( 5 , 9 ).
			for (Int32 i = 0; i < pResIDs.Count; i++)
			{
				if (i > 0)
					sql += " , ";
				sql += pResIDs[i].ToString();
			}
			sql += " )";

			using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
			{
				db.CreateCommand(sql, null);
				using (DbDataReader reader = db.ExecuteReader())
				{
					// Every row is read rather than stopping at the first tentative one; the
					// result is the same.
					while (reader.Read())
					{
						if (db.SQLGetBoolean(reader, 0))
							returnValue = true;
					}
				}
			}

			return returnValue;
		}

		//Returns the list of Resrevations Id's with the corresponding Guest Name, Group Name and Room Name of the Reservation 
		public static List<Structs.RoomTag> GetPosTabRoomsList(List<Int32> pResIDs)
		{
			// Uses the same status and block filters as LoadPOSPostReservations, but excludes
			// conference reservations and ignores tentative status. IDs that fail a filter are
			// missing from the result, and rows arrive in database order, not pResIDs order.
			// ContactID, AccountID and UnProcessedProductsDetail keep their defaults.
			List<Structs.RoomTag> roomTagList = new List<Structs.RoomTag>();
			if (pResIDs == null || pResIDs.Count <= 0)
				return roomTagList;

			try
			{
				// The guest name comes from the reservation's own ContactID, with missing parts
				// replaced by empty strings. A reservation without a contact therefore gets a
				// single space, which Trim turns into an empty name.
				String sql = "SELECT SdReservations.ReservationID," +
										"isnull((SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname FROM " +SdlCache.GetSharedTableName("SdContacts") + " WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID=SdReservations.ContactID), '') + ' ' + isnull((SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname FROM " + SdlCache.GetSharedTableName("SdContacts")+" WHERE "+ SdlCache.GetSharedTableName("SdContacts") +".ContactID=SdReservations.ContactID), ''),SdReservations.GroupName,SdlProducts.Name";

				sql += " FROM SdReservations FULL OUTER JOIN SdlProducts ON SdlProducts.ProductID=SdReservations.ProductID WHERE SdReservations.IsActive="
					+ DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.POSBlock=" + DatabaseHandler.SQLBoolean(false) ;

				if (SdlCache.ActiveVenue.ActiveOutsInPOS)
					sql += " AND (SdReservations.ReservationStatusID=" + Convert.ToInt32(ResStatus.CheckedIn).ToString() +
									  " OR SdReservations.ReservationStatusID=" + Convert.ToInt32(ResStatus.CheckedOut).ToString() + ")";
				else
					sql += " AND SdReservations.ReservationStatusID=" + Convert.ToInt32(ResStatus.CheckedIn).ToString();

				sql += " AND SdReservations.ReservationID IN(";
				for (Int32 i = 0; i < pResIDs.Count; i++)
				{
					if (i > 0)
						sql += " , ";
					sql += pResIDs[i].ToString();
				}
				sql += " )";

				using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
				{
					db.CreateCommand(sql, null);
					using (DbDataReader reader = db.ExecuteReader())
					{
						while (reader.Read())
						{
							Structs.RoomTag tempRoomTag = new Structs.RoomTag();

							tempRoomTag.ReservationID = db.SQLGetId(reader, 0);
							tempRoomTag.GuestName = db.SQLGetString(reader, 1).Trim();
							tempRoomTag.GroupName = db.SQLGetString(reader, 2).Trim();
							tempRoomTag.RoomName = db.SQLGetString(reader, 3).Trim();
							roomTagList.Add(tempRoomTag);
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new Exception("Could not find reservations", e);
			}

			return roomTagList;
		}



		/// <summary>
		/// Fetch the Reservation Products associated with a group of Reservations for a POS Screen
		/// </summary>
		/// <param name="pResIDs"></param>
		/// <returns></returns>
		public static List<ReservationProductDetails> GetPOSReservationProducts(List<Int32> pResIDs)
		{
			List<ReservationProductDetails> productDetailList = new List<ReservationProductDetails>();
			// In-house reservations are loaded before the argument check, so this query runs even
			// for empty input.
			List<ReserTagInfo> validPOSPostReservations = SdhPosTab.LoadInHouseReservations();
			if (pResIDs == null || pResIDs.Count <= 0)
				return productDetailList;

			if (validPOSPostReservations == null || validPOSPostReservations.Count <= 0)
				return productDetailList;
			try
			{
				// Output follows pResIDs order. A reservation listed once per account or contact
				// in the in-house list contributes the unprocessed products of each pair. An ID
				// absent from that list contributes nothing, and a repeated ID adds its products
				// again.
				foreach (Int32 resID in pResIDs)
				{
					foreach (ReserTagInfo posReservation in validPOSPostReservations)
					{
						if (resID == posReservation.ResID)
						{
							foreach (ReservationProductDetails productDetail in SdhPosTab.GetResUnProcessedProducts(posReservation.ResID , posReservation.AccountID , posReservation.ContactID))
							{
								productDetailList.Add(productDetail);
							}
						}
					}

				}
			}
			catch (Exception e)
			{
				throw new Exception("Could not find reservations", e);
			}

			return productDetailList;
		}
		/// <summary>
		/// Returns product name, hyphen, description for the reservation's product, with a null
		/// part becoming empty. No matching row, or any error, gives an empty string.
		/// </summary>
		public static String GetRoomName(Int32 pReservationID)
		{
			String result = String.Empty;
			try
			{
				String sql = "SELECT (ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,'')) FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductId = (SELECT R.ProductId FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationId=" + pReservationID.ToString() +")";

				using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
				{
					db.CreateCommand(sql, null);
					using (DbDataReader reader = db.ExecuteReader())
					{
						if (reader.Read())
						{
							result = db.SQLGetString(reader, 0);
						}
					}
				}
			}
			catch (Exception)
			{

			}
			return result;
		}

	} // Reservation Functions

	// ---------------------------------------------------------------
	// Structs
	// ---------------------------------------------------------------
	public class Structs
	{
		public Structs()
		{
		}

		public class PrintDetails
		{
			public int ReservationID;
			public String AccName;
			public String RoomName;
			public PrintDetails()
			{
			}

		}

		public struct NightsBridgePostingsStruct
		{
			public Int32 PosTabID;
			public Int32 ExternalReservationID;
			public String Name;
			public SdlUtils.Structs.POSNightsBridgeInHouseRoom NightsBridgeRes;
		}
		public struct SemperPostingsStruct
		{
			public Int32 PosTabID;
			public Int32 ExternalReservationID;
			public Int32 ExternalResContID;
			public Int32 ExternalResAccID;
			public String Name;
			public Int32 ReservationID;
			public String AccNumber;
			public Dictionary<Int32, Int32> SwappedTransactions;
		}

		public struct ClosedSearchStruct
		{
			public DateTime StartDate;
			public DateTime EndDate;
			public Boolean ByClosed;
		}

		/// <summary>
		/// GetPosTabRoomsList fills only the reservation ID and the three name fields.
		/// </summary>
		public struct RoomTag
		{
			public Int32 ReservationID;
			public Int32 ContactID;
			public Int32 AccountID;
			public String GuestName;
			public String GroupName;
			public String RoomName;
			public List<SdlUtils.Structs.ReservationProductDetails> UnProcessedProductsDetail;
		}
	}



	public class Payouts
	{
		/// <summary>
		/// Lists payout transactions that are not cancelled and not yet taken into an invoice,
		/// cash-up, month end, sales reconciliation, day end or export.
		/// </summary>
		public static List<Payout> GetPayouts(DateTime pStartDate, DateTime pEndDate)
		{
			List<Payout> returnList = new List<Payout>();

			try
			{
				String cmdText = " SELECT TransactionID " +
												",UserID " +
												",(SELECT U.Username FROM SdUsers U WHERE U.UserID=SdTransactions.UserID) " +
												",DateCreated " +
												",Amount " +
												",PayoutReason " +
												",(SELECT TOP 1 Name FROM SdPosTabs WHERE PosTabID=SdTransactions.PosTabID)" +
												" ,(SELECT TOP 1 Closed FROM SdPosTabs WHERE PosTabID=SdTransactions.PosTabID) " +
												" FROM SdTransactions " +
												" WHERE (PaymentTypeID=" + Convert.ToInt32(PaymentTypes.Payout).ToString() + ") " +
												"AND Cancel_TransactionID IS NULL " +
												"AND InvoiceID IS NULL " +
												"AND CashUpNumber IS NULL " +
												"AND MonthEndID IS NULL " +
												"AND SalesReconID IS NULL " +
												"AND InDayEnd IS NULL " +
												"AND Pastel_ExportID IS NULL " +
												"AND (DateCreated >= @StartDate AND DateCreated < @EndDate)";

				using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
				{
					db.CreateCommand(cmdText, null);
					// Times are dropped and the end moves to the following midnight, used
					// exclusively, so the whole end day counts. For example, a start on day 3 at
					// 14:00 and an end on day 5 at 09:00 cover day 3 from midnight up to the
					// midnight that ends day 5.
					db.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
					db.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date.AddDays(1), ParameterDirection.Input);
					db.SetCommandTimeout(0);
					using (DbDataReader reader = db.ExecuteReader())
					{
						while (reader.Read())
						{
							// Columns are read by incrementing index, so the order must match the
							// select list: ID, user, username, created, amount, reason, tab name,
							// tab closed flag.
							int index = 0;
							Payout payout = new Payout();
							payout.TransactionID = db.SQLGetId(reader, index);
							payout.UserID = db.SQLGetId(reader, ++index);
							payout.UserName = db.SQLGetString(reader, ++index);
							payout.DateCreated = db.SQLGetDateTime(reader, ++index);
							payout.Amount = db.SQLGetDecimal(reader, ++index);
							payout.PayoutReason = db.SQLGetString(reader, ++index);
							payout.TableName = db.SQLGetString(reader, ++index);
							payout.Closed = db.SQLGetBoolean(reader, ++index);
							returnList.Add(payout);
						}
					}

				}
			}
			catch (Exception e)
			{
				throw new Exception("Could not load POS payouts", e);
			}

			return returnList;
		}

		//Return the payout reasons
		public static List<SdlPayoutReason> GetPayoutReasons()
		{
			return SdlPayoutReasons.GetPayoutReasons();
		}

		//Save payout, return a transaction id
		public static Int32 SavePayout(CreatePayoutModel pData)
		{
			// Returns -1 when the amount is not positive, the reason is null or empty, or SaveNew
			// reports failure; otherwise it returns the new transaction ID.
			Int32 newTransactionID = -1;

			if (pData.Amount > 0 && !String.IsNullOrEmpty(pData.Reason))
			{
				SdhTransaction newTrans = new SdhTransaction();
				newTrans.Initialise(TransactionTypes.Payout);
				newTrans.PaymentTypeID = Convert.ToInt32(PaymentTypes.Payout);
				// The comment text is the payment type's description from the cache.
				newTrans.Comments = SdlCache.GetPaymentTypeDescription(newTrans.PaymentTypeID);
				newTrans.PayoutReason = pData.Reason.Trim();
				newTrans.POSTerminalID = pData.TerminalNo;
				newTrans.DateEffective = DateTime.Now;
				newTrans.IsPOSPrinted = true;
				newTrans.Amount = Math.Abs(pData.Amount);
				// The tab link is set only for a positive PosTabID; otherwise whatever Initialise
				// left stays.
				if (pData.PosTabID > 0)
					newTrans.PosTabID = pData.PosTabID;

				newTrans.CreditCardReference = String.Empty;
				if (newTrans.SaveNew(-1, -1, -1, newTrans.PaymentTypeID, true, pData.ActiveUserID))
				{
					newTransactionID = newTrans.TransactionID;
				}

			}

			return newTransactionID;
		}


		//Reverse multiple payouts
		public static Boolean ReversePayouts(List<Int32> pTransactionsIDs , Int32 pActiveUserID)
		{
			// Non-positive IDs are skipped. Each payout is loaded, cancelled with a fixed reason
			// under the given user, and logged. A null list or any failure is rethrown as a
			// wrapped exception, so the method only ever returns true.
			Boolean returnValue = false;

			try
			{
				foreach (Int32 tid in pTransactionsIDs)
				{
					if (tid > 0)
					{
						SdlUtils.SdhTransaction transaction = new SdhTransaction();
						transaction.Load(tid);
						transaction.CancelTransaction("User Reversed Payout from POS", pActiveUserID, -1);
						SdlActivityLog.AddActivity("User Reversed Payout Payment in POS", ActivityCategory.Transactions, transaction.TransactionID, pActiveUserID);
					}
				}

				returnValue = true;
			}
			catch (Exception e)
			{
				throw new Exception("Could not reverse POS payouts", e);
			}
			return returnValue;
		}

		/// <summary>
		/// Input to SavePayout. Amount must be above zero and Reason non-empty for anything to be
		/// saved.
		/// </summary>
		public struct CreatePayoutModel
		{
			public Int32 PosTabID;
			public Decimal Amount;
			public String Reason;
			public String TerminalNo;
			public Int32 ActiveUserID;
		}
	}
}
