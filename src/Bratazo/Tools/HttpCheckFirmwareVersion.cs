/*
 * Reads the device's firmware version with a single HTTP GET and lets the context's CheckVersion
 * decide whether the sequence may go on. The UTF-8 body goes to VersionFromString. On any
 * exception null is passed instead and CheckVersion is still called, so the outcome does not hinge
 * on the request succeeding. Request, stream and reader are released after the try.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Bratazo.Tools
{
    class HttpCheckFirmwareVersion : SequenceItem
    {
        IHttpCheckFirmwareVersionContext context;
        public HttpCheckFirmwareVersion(IHttpCheckFirmwareVersionContext context)
        {
            action = "check version ...";
            error = "failed to check version";
            this.context = context;
        }
        public override bool Execute()
        {
            bool res = false;
            HttpWebRequest webRequest = null;
            Stream responseStream = null;
            StreamReader srResponseReader = null;

            try
            {
                webRequest = (HttpWebRequest)WebRequest.Create("http://" + context.Address + "/?f=FCC352014100010001&z=88");
                // The 5000 ms timeout bounds how long the worker thread waits for a device that
                // does not answer.
                webRequest.Timeout = 5000;
                webRequest.Method = "GET";
                webRequest.MediaType = "HTTP/1.1";
                webRequest.ContentType = "text/xml";
                webRequest.UserAgent = "e64UpgradeTool";
                responseStream = webRequest.GetResponse().GetResponseStream();
                srResponseReader = new StreamReader(responseStream, Encoding.UTF8);
                string _strResponse = srResponseReader.ReadToEnd();
                context.VersionFromString(_strResponse);
                res = context.CheckVersion();
            }
            catch (System.Exception exc)
            {
                context.VersionFromString(null);
                res = context.CheckVersion();

                context.Log("Check Version failed");
                context.Log(exc.Message);
            }
            // Progress is credited whether or not the query worked.
            time = EstimatedTime();
            
            // Clean up ressources
            if (webRequest != null)
            {
                webRequest.Abort();
            }
            if (responseStream != null)
            {
                responseStream.Close();
            }
            if (srResponseReader != null)
            {
                srResponseReader.Close();
            }
            
            return (res);
        }
    }
}
