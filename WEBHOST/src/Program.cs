/*
 * Starts the self-hosted Web API server that answers under LordaliaServer, after preparing the
 * database. Main picks the host address and, when hosted for a venue, updates the stored DB
 * scripts for the venue ID taken from the address's port. It then runs the meta update and, if an
 * old.host file names a port, rewrites the WCF base address in the config file and opens a WCF
 * service alongside. Next it builds the self-host configuration, opens the server through
 * openServer's retry loop and keeps it open until Enter is pressed. Errors in the WCF step are
 * swallowed; any other error ends Main after being logged.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Web.Http;
using System.Web.Http.SelfHost;
using System.Xml;

namespace WEBHOST
{
    class Program
    {
        static ServiceHost mWCFHost = null;

        /// <summary>
        /// Set true only after the WCF host opened; it stays false when old.host is absent, holds
        /// no usable port, or opening failed.
        /// </summary>
        public static bool WCFHosted;

        static void Main(string[] args)
        {
            try
            {
                string hostAddress = "";
                if (SdlUtils.SdlCache.IsLordaliaDevelopmentPC())
                {
                    hostAddress = "http://localhost:8523";
                }
                else
                {
                    if (args.Length == 0)
                    {
                        // no host address received
                        SBase.Utils.WriteLog("No startup parameters received !", SBase.Utils.LogType.EXCEPTION);
                        return;
                    }
                    hostAddress = args[0];
                }
                if (SBase.Utils.IsHostedByLordalia() == true)
                {
                    // Only a positive venue ID triggers the script update, and its response is not
                    // examined here.
                    int venueId = getVenueID(hostAddress);
                    if (venueId > 0)
                    {
                        DBScripts.UpdateDBScripts(venueId);
                    }
                }

                SdlUtils.SdlDBScripts SdlDBScriptsLoader = new SdlUtils.SdlDBScripts();
                SdlDBScriptsLoader.DoMetaUpdate();


                // Check if WCF should also be hosted
                try
                {
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "old.host"))
                    {
                        int portNo = getNewPort();
                        if (portNo > 0)
                        {
                            XmlDocument mXMLDoc = new XmlDocument();
                            mXMLDoc.XmlResolver = null;
                            mXMLDoc.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

                            XmlNodeList xmlnodes = mXMLDoc.GetElementsByTagName("baseAddresses");

                            if (xmlnodes != null)
                            {
                                if (xmlnodes[0].ChildNodes.Count > 1)
                                {
                                    xmlnodes[0].RemoveChild(xmlnodes[0].ChildNodes[0]);
                                }
                                xmlnodes[0].ChildNodes[0].Attributes.GetNamedItem("baseAddress").Value = "http://localhost:" + portNo.ToString() + "/LordaliaServer";
                            }
                            mXMLDoc.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                            // Saving the file does not reload it; refreshing system.serviceModel
                            // makes the ServiceHost created next read the new base address.
                            System.Configuration.ConfigurationManager.RefreshSection("system.serviceModel");
                            mWCFHost = new ServiceHost((typeof(LordaliaServer.LordaliaServer)));
                            mWCFHost.Open();
                            WCFHosted = true;
                        }
                    }
                }
                catch (Exception)
                {
                    // eat the error
                }


                SdlUtils.SdlCache sdlCache = new SdlUtils.SdlCache();
                var config = new HttpSelfHostConfiguration(hostAddress);
                // With no media types left for XML, content negotiation falls back to the JSON
                // formatter.
                config.Formatters.XmlFormatter.SupportedMediaTypes.Clear();
                // This is int.MaxValue, so this setting puts no practical limit on request size.
                config.MaxReceivedMessageSize = 2147483647;
                // under Mono each waiting receive holds a pool thread: few wait (not 100 per CPU), and the pool keeps that many more
                config.MaxConcurrentRequests = 16;
                System.Threading.ThreadPool.GetMinThreads(out int lWorkers, out int lPorts);
                // Each of the 16 concurrent requests may hold a pool thread while waiting, so the
                // minimum worker count is raised by that many, for example from 4 to 20, letting
                // the pool start them without its usual delay.
                System.Threading.ThreadPool.SetMinThreads(lWorkers + config.MaxConcurrentRequests, lPorts);

                // URLs read LordaliaServer/{controller}/{action}/{id}. The controller defaults to
                // WEB and id may be left out, while action must be given.
                config.Routes.MapHttpRoute("DefaultApiRoute", "LordaliaServer/{controller}/{action}/{id}", new { controller = "WEB", id = RouteParameter.Optional });
                
                // The server stays open until a line is read from the console, and disposing it at
                // the end of the using block stops it.
                using (HttpSelfHostServer server = openServer(config))
                {
                    Console.WriteLine("Web Server running on " + hostAddress + "/LordaliaServer/WEB/");
                    Console.WriteLine("Press Enter to quit.");
                    Console.ReadLine();
                }
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.EXCEPTION);
            }
        }

        
        /// <summary>
        /// Opens the self-host. Under Mono its listener now and then hands back no result for the first accept (the accept
        /// ran to its end on a pool thread before the call returned) and the open faults with a NullReferenceException:
        /// that server is closed and a new one opened.
        /// </summary>
        static HttpSelfHostServer openServer(HttpSelfHostConfiguration pConfig)
        {
            // Tries at most five times. Tries 1 to 4 that fault with an inner
            // NullReferenceException are logged and retried, while a fault on the fifth try or any
            // other error propagates to Main's handler.
            for (int lTry = 1; ; lTry++)
            {
                HttpSelfHostServer lServer = new HttpSelfHostServer(pConfig);
                try
                {
                    lServer.OpenAsync().Wait();
                    return lServer;
                }
                catch (AggregateException ex) when (lTry < 5 && ex.InnerException is NullReferenceException)
                {
                    SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                    // The faulted server is closed before a fresh one is built from the same
                    // configuration.
                    lServer.CloseAsync().Wait();
                }
            }
        }

        static int getVenueID(string pHostAddress)
        {
            try
            {
                pHostAddress = pHostAddress.Replace("http://", "");
                pHostAddress = pHostAddress.Substring(pHostAddress.IndexOf(":") + 1);
                return Convert.ToInt32(pHostAddress);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.EXCEPTION);
                return -1;
            }
        }

        static int getNewPort()
        {
            try
            {
                using (StreamReader reader = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + "old.host"))
                {
                    string txt = reader.ReadLine();
                    // Only the first line counts. An empty or blank line, a missing file or a
                    // non-number all give 0, which keeps the WCF service from being hosted.
                    if ((txt != null) && (txt.Trim() != ""))
                    {
                        return Convert.ToInt32(txt);
                    }
                }
            }
            catch
            {
                // eat the error
            }
            return 0;
        }
    }
}
