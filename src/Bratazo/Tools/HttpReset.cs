/*
 * Sends a single HTTP GET that commands the device to reset. The step reports success whether or
 * not a reply arrives, because res starts true and is never set false.
 */
using System;
using System.IO;
using System.Net;

namespace Bratazo.Tools
{
    class HttpReset : SequenceItem
    {
        IHttpResetContext context;
        public HttpReset(IHttpResetContext context)
        {
            action = "reset device ...";
            error = "failed to reset device";
            this.context = context;
        }
        public override bool Execute()
        {
            HttpWebRequest webRequest = null;
            Stream responseStream = null;
            bool res = true;

            // Send Reset Command only
            int rando = (new Random()).Next(1000000000, 2000000000);
            try
            {
                webRequest = (HttpWebRequest)WebRequest.Create("http://" + context.Address + "/?f=F6C35101DA000100011A0000&z=" + rando.ToString());
                webRequest.Timeout = 5000;
                webRequest.Method = "GET";
                webRequest.MediaType = "HTTP/1.1";
                webRequest.ContentType = "text/xml";
                webRequest.UserAgent = "e64UpgradeTool";
                // Only the response stream is fetched. Its content is never read, and the stream
                // is closed below.
                responseStream = webRequest.GetResponse().GetResponseStream();
                res = true;
            }
            catch (System.Exception)
            {
                // Success, unless reject but we cannot decide that
            }

            // Clean up ressources
            if (webRequest != null)
            {
                webRequest.Abort();
            }
            if (responseStream != null)
            {
                responseStream.Close();
            }
            // Progress is credited after success and failure alike.
            time = EstimatedTime();
            return (res);
        }
    }
}
