using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;

namespace Bratazo.Tools
{
    class UploadFiles : SequenceItem
    {
        IUploadFilesContext context;
        public UploadFiles(IUploadFilesContext context)
        {
            action = "upload files ...";
            error = "failed to upload files";
            this.context = context;
        }
        public override bool Execute()
        {
            bool res = false;
            DirectoryInfo _dir = null;
            FtpWebRequest webRequest = null;
            FtpWebResponse response = null;
            FileStream fileStreamInput = null;
            Stream rstream = null;
            try
            {
                _dir = new DirectoryInfo(context.UploadPath);
                // GetFiles does not descend into subfolders. With three files, the pauses alone
                // add 27 seconds.
                foreach (FileInfo _file in _dir.GetFiles())
                {
                    int bytesRead;
                    byte[] buffer = new byte[1476];

                    webRequest = (FtpWebRequest)WebRequest.Create("ftp://" + context.Address + "/" + _file.Name);
                    webRequest.Method = WebRequestMethods.Ftp.UploadFile;
                    webRequest.UsePassive = true;
                    webRequest.UseBinary = true;
                    webRequest.KeepAlive = false;
                    webRequest.Credentials = new NetworkCredential("ADMIN", context.Password);
                    fileStreamInput = _file.OpenRead();
                    webRequest.ContentLength = fileStreamInput.Length;
                    rstream = webRequest.GetRequestStream();
                    Thread.Sleep(3000);

                    while ((bytesRead = fileStreamInput.Read(buffer, 0, 1476)) > 0)
                    {
                        rstream.Write(buffer, 0, bytesRead);
                    }
                    Thread.Sleep(1000);

                    rstream.Close();
                    fileStreamInput.Close();
                    Thread.Sleep(5000);

                    // GetResponse completes the upload and throws if the server reports an error,
                    // which also skips any remaining files.
                    response = (FtpWebResponse) webRequest.GetResponse(); 
                    FtpStatusCode ftpStatus = response.StatusCode;
                    response.Close();
                    response = null;
                }
                res = true;
            }
            catch (System.Exception exc)
            {
                MessageBox.Show("Please, check connection or ETS Parameter to enable Firmware Upgrade");
                context.Log("UploadFiles failed");
                context.Log(exc.Message);
            }
            
            // Clean up ressources
            if (fileStreamInput != null)
            {
                fileStreamInput.Close();
            }
            if (rstream != null)
            {
                rstream.Close();
            }
             if (_dir != null)
            {
                _dir = null;
            }
            if (webRequest != null)
            {
                webRequest.Abort();
            }
            if (response != null)
            {
                response.Close();
            }

            // Progress is credited after success and failure alike.
            time = EstimatedTime();
            return (res);
        }
    }
}
