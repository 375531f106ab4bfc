/*
 * Connects the point of sale to two outside reservation systems. The socket client opens a new TCP
 * connection for each call, writes one JSON command object as a single UTF-8 line, reads exactly
 * one reply line and parses it; each public method builds its command and reads named properties
 * from the reply. The HTTP client builds each URL from the venue's base address, a path and the
 * escaped property ID, using GET for queries and POST for postings. Both read their endpoints from
 * SdlCache.ActiveVenue on every request, so a changed setting applies to the next call. The
 * availability checks and the HTTP PostTable log or report failures and return false; the other
 * methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// Client of the remote Lordalia PMS's POS socket: one JSON request line, one JSON answer line, at the address and port
    /// that the venue names (SdVenue.POSRemoteResIPAddress, POSRemoteResIPPort).
    /// </summary>
    public partial class PosSocketAPI
    {
        /// <summary>
        /// Milliseconds given to TcpClient for both sending and receiving in send; a remote end
        /// that stays silent longer makes the read throw, which CanBeUsed logs and reports as
        /// false.
        /// </summary>
        const int kTimeout = 5000;

        /// <summary>True where an address is set and the remote PMS answers.</summary>
        public bool CanBeUsed
        {
            get
            {
                // An address and a positive port are both required; without them the property
                // returns false without opening a connection.
                POSRemoteRes lRemote = SdlCache.ActiveVenue.POSRemoteRes;
                if (String.IsNullOrEmpty(lRemote.IPAddressString) || lRemote.IPPort <= 0)
                {
                    return false;
                }
                try
                {
                    // A Ping round trip whose reply must carry a boolean Result; a missing or
                    // non-boolean Result makes the cast throw, which is logged and counts as
                    // unusable, the same as a refused connection.
                    return (bool)send(new JObject() { { "Command", "Ping" } })["Result"];
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(ex, Utils.LogType.E_REMOTESOCKET);
                    return false;
                }
            }
        }

        public List<POSRemoteResInHouseGuests> GetInHouseGuests()
        {
            // A reply without Guests yields a null token, so the call throws instead of returning
            // an empty list; GetAccounts and its Accounts array behave the same way.
            return send(new JObject() { { "Command", "GetInHouseGuests" } })["Guests"].ToObject<List<POSRemoteResInHouseGuests>>();
        }

        public List<POSRemoteResAccount> GetAccounts()
        {
            return send(new JObject() { { "Command", "GetAccounts" } })["Accounts"].ToObject<List<POSRemoteResAccount>>();
        }

        public decimal GetAccountBalance(int pAccountID)
        {
            // The Balance property must be present and numeric, or the decimal cast throws to the
            // caller.
            return (decimal)send(new JObject() { { "Command", "GetAccountBalance" }, { "AccountID", pAccountID } })["Balance"];
        }

        /// <summary>
        /// Posts the tab's open lines to a reservation (with the remote guest contact and account) or to an account number;
        /// pSwappedTransactions maps lines that replace a remote pre-charged product to that product's remote line.
        /// </summary>
        public bool PostTable(SdhPosTab pTab, int pReservationID, string pAccNumber, out string pError, Dictionary<int, int> pSwappedTransactions, int pExternalResContID, int pExternalResAccID)
        {
            pError = "";
            // Only lines without a Cancel_TransactionID are sent, oldest first by DateCreated, so
            // the remote side receives them in the order they were added to the tab.
            List<SdhTransaction> lLines = new SdhTransaction().LoadTransactions(" WHERE PosTabID=" + pTab.PosTabID.ToString() + " AND Cancel_TransactionID IS NULL ORDER BY DateCreated");
            // A null name or account number is sent as an empty string. The swap map becomes a
            // JSON object keyed by the local transaction ID as text, because JSON keys are
            // strings: {7: 12} is sent as {"7": 12}. A null map is sent as an empty object.
            JObject lRequest = new JObject()
            {
                { "Command", "PostTable" }, { "PosTabID", pTab.PosTabID }, { "TableName", pTab.Name ?? "" }, { "ReservationID", pReservationID }, { "AccountNumber", pAccNumber ?? "" },
                { "ContactID", pExternalResContID }, { "AccountID", pExternalResAccID },
                { "Lines", new JArray(lLines.Select(T => new JObject() { { "TransactionID", T.TransactionID }, { "Description", T.Comments }, { "Quantity", (int)T.Quantity }, { "Amount", T.Amount } })) },
                { "Swapped", JObject.FromObject((pSwappedTransactions ?? new Dictionary<int, int>()).ToDictionary(P => P.Key.ToString(), P => P.Value)) }
            };
            JObject lAnswer = send(lRequest);
            // Message is optional and becomes an empty string when absent, but Result must be
            // present or the bool cast throws.
            pError = (string)lAnswer["Message"] ?? "";
            return (bool)lAnswer["Result"];
        }

        /// <summary>Asks the remote PMS to reverse what the tab posted.</summary>
        public bool ReverseBatch(SdhPosTab pTab, out string pMessage)
        {
            JObject lAnswer = send(new JObject() { { "Command", "ReverseBatch" }, { "PosTabID", pTab.PosTabID } });
            pMessage = (string)lAnswer["Message"] ?? "";
            return (bool)lAnswer["Result"];
        }

        /// <summary>
        /// Each call connects afresh, and the using block closes the connection after one reply.
        /// The remote side must therefore answer every command with exactly one newline-terminated
        /// JSON line.
        /// </summary>
        JObject send(JObject pRequest)
        {
            POSRemoteRes lRemote = SdlCache.ActiveVenue.POSRemoteRes;
            using (TcpClient lClient = new TcpClient())
            {
                lClient.SendTimeout = kTimeout;
                lClient.ReceiveTimeout = kTimeout;
                lClient.Connect(lRemote.IPAddressString, lRemote.IPPort);
                NetworkStream lStream = lClient.GetStream();
                // UTF8Encoding(false) writes no byte-order mark, so the JSON is the first thing on
                // the line the remote side reads.
                StreamWriter lWriter = new StreamWriter(lStream, new UTF8Encoding(false));
                lWriter.WriteLine(pRequest.ToString(Formatting.None));
                // The writer buffers, so without Flush the request could stay unsent while
                // ReadLine waits until the receive timeout.
                lWriter.Flush();
                string lLine = new StreamReader(lStream, Encoding.UTF8).ReadLine();
                // A null line means the peer closed the connection before sending anything; this
                // is reported as an IOException rather than as a JSON parse error.
                if (lLine == null)
                {
                    throw new IOException("The remote system closed the connection");
                }
                return JObject.Parse(lLine);
            }
        }
    }

    /// <summary>
    /// Client of the NightsBridge booking system's POS API (JSON over HTTP) at the venue's NightsBridge address
    /// (SdVenue.NightsBridgeAPIUrl), for its property (SdVenue.NightsBridgeBBID).
    /// </summary>
    public partial class NightsBridgePosAPI
    {
        /// <summary>True where the property is set and NightsBridge answers.</summary>
        public bool IsOnline()
        {
            // The property ID and the base URL must both be set; otherwise no request is made.
            if (String.IsNullOrEmpty(SdlCache.ActiveVenue.NightsBridgeBBID) || String.IsNullOrEmpty(SdlCache.ActiveVenue.NightsBridgeAPIUrl))
            {
                return false;
            }
            try
            {
                // The online path must answer with an object holding a boolean Online. Any
                // network, parse or cast failure is logged and counts as offline.
                return (bool)JObject.Parse(request("GET", "online", null))["Online"];
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.RES);
                return false;
            }
        }

        /// <summary>The rooms in house at the property.</summary>
        public List<POSNightsBridgeInHouseRoom> GetInHouseReservations()
        {
            // The inhouse path must return a JSON array; an object or an error page makes
            // JArray.Parse throw to the caller.
            return JArray.Parse(request("GET", "inhouse", null)).ToObject<List<POSNightsBridgeInHouseRoom>>();
        }

        /// <summary>Posts the tab's open lines to a booking; pError gets NightsBridge's refusal.</summary>
        public bool PostTable(int pPosTabID, POSNightsBridgeInHouseRoom pRoom, ref string pError)
        {
            List<SdhTransaction> lLines = new SdhTransaction().LoadTransactions(" WHERE PosTabID=" + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL ORDER BY DateCreated");
            JObject lPosting = new JObject()
            {
                { "BookingID", pRoom.BookingID }, { "PosTabID", pPosTabID },
                { "Lines", new JArray(lLines.Select(T => new JObject() { { "Description", T.Comments }, { "Quantity", (int)T.Quantity }, { "Amount", T.Amount } })) }
            };
            // Unlike the socket client, this method catches failures: the exception message goes
            // into pError and the method returns false.
            try
            {
                JObject lAnswer = JObject.Parse(request("POST", "postings", lPosting.ToString(Formatting.None)));
                pError = (string)lAnswer["Message"] ?? "";
                return (bool)lAnswer["Result"];
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.RES);
                pError = ex.Message;
                return false;
            }
        }

        static string request(string pMethod, string pPath, string pBody)
        {
            // Trailing slashes are trimmed from the base address before joining, so a base with or
            // without a final slash gives the same path. The property ID is escaped because it
            // goes into the query string.
            string lUrl = SdlCache.ActiveVenue.NightsBridgeAPIUrl.TrimEnd('/') + "/" + pPath + "?bbid=" + Uri.EscapeDataString(SdlCache.ActiveVenue.NightsBridgeBBID);
            using (WebClient lClient = new WebClient())
            {
                lClient.Encoding = Encoding.UTF8;
                lClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                // GET downloads the reply; any other method uploads pBody with that method. The
                // JSON content type is set in both cases.
                return pMethod == "GET" ? lClient.DownloadString(lUrl) : lClient.UploadString(lUrl, pMethod, pBody);
            }
        }
    }
}
