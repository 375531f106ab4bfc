// Stand-in for the undesirable-guest (bilker) register that venues share (the other end of SdlUtils.SdhBilkers): an HTTP
// listener on loopback at the address it is given (the program's appSetting UndesirablesRegisterAddress).
// POST <address>Upload {Firstname, Lastname, IDNo, PassportNo, Reason, VenueName, …} keeps the guest and answers its ID in
// the register ({"ID": n}; the entries it answers carry it as RegisterID); a guest without a surname is refused.
// GET <address>Search?name=x answers the guests kept whose surname, ID or passport number holds x;
// GET <address>Search?contactID=c&venueID=v those that venue v reported as its contact c.
// Run alone: mono UndesirablesRegisterStandIn.exe <address>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using StandIns;

namespace UndesirablesRegisterStandIn
{
    public class UndesirablesRegister : JsonListener
    {
        public readonly List<JObject> Guests = new List<JObject>();

        public UndesirablesRegister(string pAddress) : base(pAddress)
        {
        }

        static void Main(string[] args)
        {
            using (new UndesirablesRegister(args[0]))
            {
                Console.WriteLine("Undesirables register stand-in on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        protected override JToken answer(HttpListenerRequest pRequest, JObject pGuest, ref int pStatus)
        {
            if (pGuest == null && pRequest.QueryString["contactID"] != null)
            {
                return new JArray(Guests.Where(G => Convert.ToString(G["ContactID"]) == pRequest.QueryString["contactID"] && Convert.ToString(G["VenueID"]) == pRequest.QueryString["venueID"]));
            }
            if (pGuest == null)
            {
                string lName = (pRequest.QueryString["name"] ?? "").ToLowerInvariant();
                return new JArray(Guests.Where(G => new[] { "Lastname", "IDNo", "PassportNo" }.Any(F => ((string)G[F] ?? "").ToLowerInvariant().Contains(lName))));
            }
            if (String.IsNullOrEmpty((string)pGuest["Lastname"]))
            {
                pStatus = 400;
                return new JObject() { { "Message", "No surname" } };
            }
            pGuest["ID"] = Guests.Count + 1;
            pGuest["RegisterID"] = Guests.Count + 1;
            Guests.Add(pGuest);
            return new JObject() { { "ID", pGuest["ID"] } };
        }
    }
}
