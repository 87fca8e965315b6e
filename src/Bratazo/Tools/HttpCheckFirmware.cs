/*
 * Reads the device's version and, if enabled, its manufacturer over HTTP, then lets the context's
 * CheckVersion decide the result. Each enabled query is a GET on the device address with a
 * 5-second timeout, and the UTF-8 body goes to VersionFromString or ManufacturerFromString. If
 * anything in the try throws, null is passed as the version and CheckVersion still decides, so an
 * unreachable device does not by itself fail the step. Requests and streams still open are
 * released after the try.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Bratazo.Tools
{
    class HttpCheckFirmware : SequenceItem
    {
        IHttpCheckFirmwareContext context;
        public HttpCheckFirmware(IHttpCheckFirmwareContext context)
        {
            action = "check version ...";
            error = "failed to check version/manufacturer";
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
                if (context.VersionCheckEnabled == true)
                {
                    webRequest = (HttpWebRequest)WebRequest.Create("http://" + context.Address + "/?f=FCC352014100010001&z=88");
                    webRequest.Timeout = 5000;
                    webRequest.Method = "GET";
                    webRequest.MediaType = "HTTP/1.1";
                    webRequest.ContentType = "text/xml";
                    webRequest.UserAgent = "UpgradeTool";
                    responseStream = webRequest.GetResponse().GetResponseStream();
                    srResponseReader = new StreamReader(responseStream, Encoding.UTF8);
                    string _strResponse = srResponseReader.ReadToEnd();
                    context.VersionFromString(_strResponse);
                    // The request and stream are released and nulled here, so the cleanup below
                    // skips them and the manufacturer query creates its own.
                    webRequest.Abort();
                    responseStream.Close();
                    webRequest = null;
                    responseStream = null;
                }

                // This query runs whether or not the version query ran. With both flags off, no
                // request is sent and CheckVersion decides alone.
                if(context.ManufacturerCheckEnabled == true)
                {
                    webRequest = (HttpWebRequest)WebRequest.Create("http://" + context.Address + "/?f=FCC352010C00010001&z=88");
                    webRequest.Timeout = 5000;
                    webRequest.Method = "GET";
                    webRequest.MediaType = "HTTP/1.1";
                    webRequest.ContentType = "text/xml";
                    webRequest.UserAgent = "UpgradeTool";
                    responseStream = webRequest.GetResponse().GetResponseStream();
                    srResponseReader = new StreamReader(responseStream, Encoding.UTF8);
                    string _strResponse = srResponseReader.ReadToEnd();
                    context.ManufacturerFromString(_strResponse);
                    webRequest.Abort();
                    responseStream.Close();
                    webRequest = null;
                    responseStream = null;
                }

                res = context.CheckVersion();
            }
            catch (System.Exception exc)
            {
                // Null is passed as the version so CheckVersion is still asked, now without a
                // device reply.
                context.VersionFromString(null);
                res = context.CheckVersion();

                context.Log("Check Version failed");
                context.Log(exc.Message);
            }
            // This is set after success and failure alike, so the step counts as finished for
            // progress either way.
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
