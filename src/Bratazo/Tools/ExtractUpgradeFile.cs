/*
 * Unpacks the selected upgrade package into the upload folder as one step of the upgrade sequence.
 * The folder is created if it is missing, or emptied of its top-level files if it exists, so only
 * this package's contents are left for the later upload step to send. Each package part is copied
 * in 4096-byte chunks to a file named after its part URI. Any exception is logged and the step
 * reports failure.
 */
using System;
using System.IO;
using System.IO.Packaging;

namespace Bratazo.Tools
{
    class ExtractUpgradeFile : SequenceItem
    {
        IExtractUpgradeFileContext context;
        public ExtractUpgradeFile(IExtractUpgradeFileContext context)
        {
            action = "extract upgrade file";
            error = "failed to extract upgrade file";
            this.context = context;
        }
        public override bool Execute()
        {
            bool res = false;
            try
            {
                DirectoryInfo _dir;
                _dir = new DirectoryInfo(context.UploadPath);
                // Only files directly in the folder are deleted; subdirectories and their contents
                // stay in place.
                if (_dir.Exists == false)
                {
                    _dir.Create();
                }
                else
                {
                    foreach (FileInfo file in _dir.GetFiles())
                    {
                        file.Delete();
                    }
                }

                using (Package _pack = Package.Open(context.UpgradeFile, FileMode.Open))
                {
                    foreach (PackagePart part in _pack.GetParts())
                    {
                        int bytesRead;
                        byte[] buffer = new byte[4096];
                        // A part URI starts with a slash, which Substring(1) drops, so part
                        // /fw.bin becomes UploadPath\fw.bin.
                        using (FileStream fileStreamOut = File.Open(
                            context.UploadPath + "\\" + part.Uri.OriginalString.Substring(1), FileMode.Create))
                        using (Stream from = part.GetStream())
                        {
                            while ((bytesRead = from.Read(buffer, 0, 4096)) > 0)
                            {
                                fileStreamOut.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }

                res = true;
                // This is set only on success, so a failed extraction adds nothing to the sequence
                // progress.
                time = EstimatedTime();
            }
            catch (System.Exception exc)
            {
                context.Log("ExtractUpgradeFile failed");
                context.Log(exc.Message);
            }
            return(res);
        }

    }
}
