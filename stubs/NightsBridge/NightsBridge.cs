// Stand-in for the NightsBridge booking system's POS API (the other end of SdlUtils.NightsBridgePosAPI): an HTTP listener on
// loopback for one property (its BBID) that answers the rooms in house it holds and keeps the postings it receives.
// Run alone: mono NightsBridgeStandIn.exe <port> <BBID> [file.json] (its URL: http://127.0.0.1:<port>/), the file holding
// the property's rooms in house: {"Rooms": [{"BookingID", "RoomName", "GuestName"}]}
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

namespace NightsBridgeStandIn
{
    public class NightsBridge : IDisposable
    {
        public class Room
        {
            public int BookingID;
            public string RoomName;
            public string GuestName;
        }

        public readonly string BBID;
        public readonly List<Room> Rooms = new List<Room>();
        public readonly List<JObject> Postings = new List<JObject>();
        public readonly string Url;
        readonly HttpListener mListener = new HttpListener();

        public NightsBridge(string pBBID, int pPort = 0)
        {
            BBID = pBBID;
            TcpListener lFree = new TcpListener(IPAddress.Loopback, pPort);
            lFree.Start();
            int lPort = ((IPEndPoint)lFree.LocalEndpoint).Port;
            lFree.Stop();
            Url = "http://127.0.0.1:" + lPort + "/";
            mListener.Prefixes.Add(Url);
            mListener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        static void Main(string[] args)
        {
            using (NightsBridge lNightsBridge = new NightsBridge(args[1], Int32.Parse(args[0])))
            {
                if (args.Length > 2)
                {
                    JsonConvert.PopulateObject(File.ReadAllText(args[2]), lNightsBridge);
                }
                Console.WriteLine("NightsBridge stand-in for " + lNightsBridge.BBID + " on " + lNightsBridge.Url + ": " + lNightsBridge.Rooms.Count + " rooms in house");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext lContext;
                try
                {
                    lContext = mListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string lAnswer;
                int lStatus = 200;
                lock (Postings)
                {
                    if (lContext.Request.QueryString["bbid"] != BBID)
                    {
                        lStatus = 403;
                        lAnswer = new JObject() { { "Message", "Unknown property" } }.ToString(Formatting.None);
                    }
                    else if (lContext.Request.Url.AbsolutePath.EndsWith("/online"))
                    {
                        lAnswer = new JObject() { { "Online", true } }.ToString(Formatting.None);
                    }
                    else if (lContext.Request.Url.AbsolutePath.EndsWith("/inhouse"))
                    {
                        lAnswer = JArray.FromObject(Rooms).ToString(Formatting.None);
                    }
                    else
                    {
                        JObject lPosting = JObject.Parse(new StreamReader(lContext.Request.InputStream, Encoding.UTF8).ReadToEnd());
                        bool lKnown = Rooms.Any(R => R.BookingID == (int)lPosting["BookingID"]);
                        if (lKnown)
                        {
                            Postings.Add(lPosting);
                        }
                        lAnswer = new JObject() { { "Result", lKnown }, { "Message", lKnown ? "" : "Booking is not in house" } }.ToString(Formatting.None);
                    }
                }
                byte[] lBytes = Encoding.UTF8.GetBytes(lAnswer);
                lContext.Response.StatusCode = lStatus;
                lContext.Response.ContentType = "application/json";
                lContext.Response.OutputStream.Write(lBytes, 0, lBytes.Length);
                lContext.Response.Close();
            }
        }

        public void Dispose()
        {
            mListener.Stop();
        }
    }
}
