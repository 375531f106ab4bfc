// Stand-in for the remote Lordalia PMS that a POS posts tabs to over its POS socket (the other end of SdlUtils.PosSocketAPI):
// a TCP listener on loopback that answers one JSON line per connection from the guests and accounts it holds, and keeps
// the postings it receives (a reversed batch is kept, marked reversed).
// Run alone: mono PosSocketStandIn.exe <port> [file.json], the file holding what it has in house and its accounts:
// {"Guests": [{"ReservationID", "ContactID", "AccountID", "RoomName", "GuestName"}], "Accounts": [{"AccountNumber", "AccountName", "OpeningBalance"}]}
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PosSocketStandIn
{
    public class RemotePms : IDisposable
    {
        public class Guest
        {
            public int ReservationID;
            public int ContactID;
            public int AccountID;
            public string RoomName;
            public string GuestName;
        }

        public class Account
        {
            public string AccountNumber;
            public string AccountName;
            public decimal OpeningBalance;
        }

        public readonly List<Guest> Guests = new List<Guest>();
        public readonly List<Account> Accounts = new List<Account>();
        public readonly List<JObject> Postings = new List<JObject>();
        readonly TcpListener mListener;
        readonly Thread mThread;

        public int Port { get { return ((IPEndPoint)mListener.LocalEndpoint).Port; } }

        public RemotePms(int pPort = 0)
        {
            mListener = new TcpListener(IPAddress.Loopback, pPort);
            mListener.Start();
            mThread = new Thread(serve) { IsBackground = true };
            mThread.Start();
        }

        static void Main(string[] args)
        {
            using (RemotePms lPms = new RemotePms(Int32.Parse(args[0])))
            {
                if (args.Length > 1)
                {
                    JsonConvert.PopulateObject(File.ReadAllText(args[1]), lPms);
                }
                Console.WriteLine("Remote PMS stand-in on 127.0.0.1:" + lPms.Port + ": " + lPms.Guests.Count + " guests in house, " + lPms.Accounts.Count + " accounts");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void serve()
        {
            while (true)
            {
                TcpClient lClient;
                try
                {
                    lClient = mListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                using (lClient)
                {
                    NetworkStream lStream = lClient.GetStream();
                    string lLine = new StreamReader(lStream, Encoding.UTF8).ReadLine();
                    JObject lAnswer;
                    lock (Postings)
                    {
                        lAnswer = answer(JObject.Parse(lLine));
                    }
                    byte[] lBytes = Encoding.UTF8.GetBytes(lAnswer.ToString(Formatting.None) + "\n");
                    lStream.Write(lBytes, 0, lBytes.Length);
                }
            }
        }

        JObject answer(JObject pRequest)
        {
            switch ((string)pRequest["Command"])
            {
                case "Ping":
                    return new JObject() { { "Result", true } };
                case "GetInHouseGuests":
                    return new JObject() { { "Result", true }, { "Guests", JArray.FromObject(Guests) } };
                case "GetAccounts":
                    return new JObject() { { "Result", true }, { "Accounts", new JArray(Accounts.Select(A => new JObject() { { "AccountNumber", A.AccountNumber }, { "AccountName", A.AccountName } })) } };
                case "GetAccountBalance":
                    string lNumber = ((int)pRequest["AccountID"]).ToString();
                    Account lAccount = Accounts.FirstOrDefault(A => A.AccountNumber == lNumber);
                    decimal lBalance = lAccount == null ? 0 : lAccount.OpeningBalance + postingsTotal(P => (string)P["AccountNumber"] == lNumber);
                    return new JObject() { { "Result", lAccount != null }, { "Balance", lBalance } };
                case "PostTable":
                    int lResID = (int)pRequest["ReservationID"];
                    string lAccNumber = (string)pRequest["AccountNumber"];
                    if ((lResID > 0 && !Guests.Any(G => G.ReservationID == lResID)) || (lResID <= 0 && !Accounts.Any(A => A.AccountNumber == lAccNumber)))
                    {
                        return new JObject() { { "Result", false }, { "Message", "No such reservation or account on the remote system" } };
                    }
                    pRequest["BatchID"] = Postings.Count + 1;
                    pRequest["Reversed"] = false;
                    Postings.Add(pRequest);
                    return new JObject() { { "Result", true }, { "Message", "" }, { "BatchID", Postings.Count } };
                case "ReverseBatch":
                    List<JObject> lBatch = Postings.Where(P => (int)P["PosTabID"] == (int)pRequest["PosTabID"] && !(bool)P["Reversed"]).ToList();
                    lBatch.ForEach(P => P["Reversed"] = true);
                    return new JObject() { { "Result", lBatch.Count > 0 }, { "Message", lBatch.Count > 0 ? "" : "Nothing posted from this table" } };
            }
            return new JObject() { { "Result", false }, { "Message", "Unknown command" } };
        }

        decimal postingsTotal(Func<JObject, bool> pWhich)
        {
            return Postings.Where(P => !(bool)P["Reversed"] && pWhich(P)).SelectMany(P => P["Lines"]).Sum(L => (decimal)L["Amount"]);
        }

        public void Dispose()
        {
            mListener.Stop();
        }
    }
}
