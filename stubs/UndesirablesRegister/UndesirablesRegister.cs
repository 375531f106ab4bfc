// Stand-in for the undesirable-guest (bilker) register that venues share (the other end of SdlUtils.SdhBilkers): an HTTP
// listener on loopback at the address it is given (the program's appSetting UndesirablesRegisterAddress).
// POST <address>Upload {Firstname, Lastname, IDNo, PassportNo, Reason, VenueName, …} keeps the guest and answers its ID in
// the register ({"ID": n}); a guest without a surname is refused. GET <address>Search?name=x answers the guests kept whose
// surname, ID or passport number holds x. Run alone: mono UndesirablesRegisterStandIn.exe <address>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UndesirablesRegisterStandIn
{
    public class UndesirablesRegister : IDisposable
    {
        public readonly List<JObject> Guests = new List<JObject>();
        readonly HttpListener mListener = new HttpListener();

        public UndesirablesRegister(string pAddress)
        {
            mListener.Prefixes.Add(pAddress.TrimEnd('/') + "/");
            mListener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        static void Main(string[] args)
        {
            using (new UndesirablesRegister(args[0]))
            {
                Console.WriteLine("Undesirables register stand-in on " + args[0]);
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
                int lStatus = 200;
                string lAnswer;
                lock (Guests)
                {
                    if (lContext.Request.HttpMethod == "GET")
                    {
                        string lName = (lContext.Request.QueryString["name"] ?? "").ToLowerInvariant();
                        lAnswer = new JArray(Guests.Where(G => new[] { "Lastname", "IDNo", "PassportNo" }.Any(F => ((string)G[F] ?? "").ToLowerInvariant().Contains(lName)))).ToString(Formatting.None);
                    }
                    else
                    {
                        JObject lGuest = JObject.Parse(new StreamReader(lContext.Request.InputStream, Encoding.UTF8).ReadToEnd());
                        if (String.IsNullOrEmpty((string)lGuest["Lastname"]))
                        {
                            lStatus = 400;
                            lAnswer = new JObject() { { "Message", "No surname" } }.ToString(Formatting.None);
                        }
                        else
                        {
                            lGuest["ID"] = Guests.Count + 1;
                            Guests.Add(lGuest);
                            lAnswer = new JObject() { { "ID", lGuest["ID"] } }.ToString(Formatting.None);
                        }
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
