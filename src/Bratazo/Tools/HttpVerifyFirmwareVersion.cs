/*
 * Reads the firmware version from the device after the restart and lets the context's
 * VerifyVersion judge it. Up to three GET attempts are made back to back. Only an exception causes
 * a retry, so a reply that VerifyVersion rejects still ends the loop. If no attempt completes,
 * null is passed as the version and VerifyVersion still produces the result.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Bratazo.Tools
{
    class HttpVerifyFirmwareVersion : SequenceItem
    {
        IHttpVerifyFirmwareVersionContext context;
        public HttpVerifyFirmwareVersion(IHttpVerifyFirmwareVersionContext context)
        {
            action = "verify version ...";
            error = "failed to verify version";
            this.context = context;
        }
        public override bool Execute()
        {
            HttpWebRequest webRequest = null;
            Stream responseStream = null;
            StreamReader srResponseReader = null;
            bool res = false;
            bool com = false;

            // try repeatedly until we get a valid string
            for (int count = 0; count < 3; count++)
            {
                // read firmware version
                try
                {
                    webRequest = (HttpWebRequest)WebRequest.Create("http://" + context.Address + "/?f=FCC352014100010001&z=88");
                    webRequest.Timeout = 5000;
                    webRequest.Method = "GET";
                    webRequest.MediaType = "HTTP/1.1";
                    webRequest.ContentType = "text/xml";
                    webRequest.UserAgent = "e64UpgradeTool";
                    responseStream = webRequest.GetResponse().GetResponseStream();
                    srResponseReader = new StreamReader(responseStream, Encoding.UTF8);
                    string _strResponse = srResponseReader.ReadToEnd();
                    srResponseReader.Close();
                    context.VersionFromString(_strResponse);
                    res = context.VerifyVersion();
                    // This is set only after the whole exchange and the verification call have
                    // finished, so a throw anywhere above leaves it false and leads to another
                    // attempt.
                    com = true;
                }
                catch (System.Exception)
                {
                    // Success, unless reject but we cannot decide that
                }
                
                // Clean up ressources
                if (webRequest != null)
                {
                    webRequest.Abort();
                    // Nulling each object keeps the next attempt's cleanup from aborting or
                    // closing a request that has already finished.
                    webRequest = null;
                }
                if (responseStream != null)
                {
                    responseStream.Close();
                    responseStream = null;
                }
                if (srResponseReader != null)
                {
                    srResponseReader.Close();
                    srResponseReader = null;
                }
                if (com == true)
                {
                    break;
                }
            }
            // This is reached only when all three attempts threw. VerifyVersion then decides
            // without any device reply.
            if (com == false)
            {
                context.VersionFromString(null);
                res = context.VerifyVersion();
            }
            // Progress is credited after success and failure alike.
            time = EstimatedTime();
            return (res);
        }
    }
}
