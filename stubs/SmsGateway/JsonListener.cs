// The HTTP listener on loopback that the stand-ins of the SMS gateway and of the undesirable-guest register share: it answers
// each request with the JSON text (and status) that the stand-in makes of it, one request at a time.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public abstract class JsonListener : IDisposable
    {
        readonly HttpListener mListener = new HttpListener();
        readonly object mLock = new object();

        protected JsonListener(string pAddress)
        {
            mListener.Prefixes.Add(pAddress.TrimEnd('/') + "/");
            mListener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        /// <summary>The answer to a GET (pBody null) or to a POST of a JSON object; pStatus is 200 unless set.</summary>
        protected abstract JToken answer(HttpListenerRequest pRequest, JObject pBody, ref int pStatus);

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
                byte[] lBytes;
                lock (mLock)
                {
                    JObject lBody = lContext.Request.HttpMethod == "GET" ? null : JObject.Parse(new StreamReader(lContext.Request.InputStream, Encoding.UTF8).ReadToEnd());
                    lBytes = Encoding.UTF8.GetBytes(answer(lContext.Request, lBody, ref lStatus).ToString(Newtonsoft.Json.Formatting.None));
                }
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
