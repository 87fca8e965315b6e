/*
 * Backs the upgrade tool with one object, e64Context, which implements every step context so that
 * all steps share one set of settings, paths and parsed device data. Construction extracts the
 * .zip upgrade packages embedded in the assembly into a temp directory and records their file
 * names; Clear, or the finalizer, deletes that directory and the upload directory. Raw version and
 * manufacturer strings from the device are parsed into byte arrays guarded by validity flags.
 * CheckVersion and VerifyVersion block the caller on one AutoResetEvent until another thread
 * answers through VersionChecked or VersionVerified.
 */
using System;
using System.Windows;
using System.Threading;
using System.IO;
using System.Reflection;

using Bratazo.Tools;


namespace e64UpgradeTool
{
    class e64Context: IExtractUpgradeFileContext, IUploadFilesContext, IHttpVerifyFirmwareVersionContext, IHttpCheckFirmwareContext, IHttpResetContext, IWaitRestartContext, IHttpCheckFirmwareVersionContext
    {
        public e64Context()
        {
            // The suffix is appended with no separator, so the path is whatever GetTempPath
            // returns followed by ups; only this directory is created here, not the upload
            // directory.
            upgradePath = Tools.GetTempPath() + "ups";
            uploadPath = Tools.GetTempPath() + "upl";
            DirectoryInfo di = new DirectoryInfo(upgradePath);
            if(!di.Exists)
            {
                di.Create();
            }
            // Extraction must run after the directory exists and before collection, because
            // collection lists the directory's contents to build upgradeFiles.
            UpdateUpgradeFiles();
            CollectUpgradeFiles();
        }

        /// <summary>
        /// Runs Clear when the object is collected, so the temp directories are removed even if
        /// Clear was never called; because Clear nulls the paths, an earlier explicit call makes
        /// this do nothing.
        /// </summary>
        ~e64Context()
        {
            Clear();
        }

        public void Clear()
        {
            if(upgradePath != null)
            {
                DirectoryInfo di = new DirectoryInfo(upgradePath);
                if (di.Exists)
                {
                    // Deletes recursively, including any extracted packages; setting the path to
                    // null afterwards keeps a second Clear from touching the disk.
                    di.Delete(true);
                }
                upgradePath = null;
            }
            if(uploadPath != null)
            {
                DirectoryInfo di = new DirectoryInfo(uploadPath);
                if (di.Exists)
                {
                    di.Delete(true);
                }
                uploadPath = null;
            }
        }

        public void Log(string logMessage)
        {
            Console.WriteLine(logMessage);
        }

        /// <summary>
        /// Display names of the packages: each file name loses its last extension, e.g. fw.zip
        /// gives fw. Every entry ends in .zip, so a dot is always found.
        /// </summary>
        public string[] Upgrades
        {
            get {
                string[] upgrades = new string[upgradeFiles.Length];
                for(int i = 0; i < upgradeFiles.Length; i++)
                {
                    int pos = upgradeFiles[i].LastIndexOf('.');
                    upgrades[i] = upgradeFiles[i].Substring(0, pos);
                }
                return upgrades;
            }
        }

        public string UpgradeFile
        {
            get {
                return upgradeFile;
            }
        }

        public string UpgradePath
        {
            get {
                return upgradePath;
            }
        }

        public string UploadPath
        {
            get {
                return uploadPath;
            }
        }

        public string Address
        {
            get {
                return address;
            }
        }

        public string Password
        {
            get {
                return password;
            }
        }

        public bool VersionCheckEnabled
        {
            get {
                return versionCheckEnabled;
            }
        }

        /// <summary>
        /// Parses the device's hex version string into the four version bytes and sets
        /// versionValid; null, wrongly sized or non-hex input leaves versionValid false, so Version
        /// returns null.
        /// </summary>
        public void VersionFromString(string versionString)
        {
            if (versionString == null)
            {
                versionValid = false;
                return;
            }

            string versionSubString;

            int pos;
            // Drops the last newline and everything after it; a string whose only newline is at
            // position 0 is kept whole, and a trailing carriage return before the newline would
            // remain and change the length, making the string invalid.
            pos = versionString.LastIndexOf('\n');
            if(pos > 0)
            {
                versionString = versionString.Substring(0, pos);
            }


            try
            {
                // Eight hex digits map pairwise to bytes, e.g. 01020304 gives {0x01, 0x02, 0x03,
                // 0x04}.
                if (versionString.Length == 8)  // in format "vvrrssMM" (version, revision, subversion, manufacturer)    
                {
                    versionSubString = versionString.Substring(0, 2);
                    version[0] = Byte.Parse(versionSubString, System.Globalization.NumberStyles.AllowHexSpecifier);
                    versionSubString = versionString.Substring(2, 2);
                    version[1] = Byte.Parse(versionSubString, System.Globalization.NumberStyles.AllowHexSpecifier);
                    versionSubString = versionString.Substring(4, 2);
                    version[2] = Byte.Parse(versionSubString, System.Globalization.NumberStyles.AllowHexSpecifier);
                    versionSubString = versionString.Substring(6, 2);
                    version[3] = Byte.Parse(versionSubString, System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                else if (versionString.Length == 6) // in old format "rrssMM" (revision, subversion, manufacturer), version assumed to be 8
                {
                    // Six digits shift into bytes 1 to 3 with byte 0 fixed, e.g. 020304 gives
                    // {0x08, 0x02, 0x03, 0x04}.
                    version[0] = 0x08;
                    versionSubString = versionString.Substring(0, 2);
                    version[1] = Byte.Parse(versionSubString, System.Globalization.NumberStyles.AllowHexSpecifier);
                    versionSubString = versionString.Substring(2, 2);
                    version[2] = Byte.Parse(versionSubString, System.Globalization.NumberStyles.AllowHexSpecifier);
                    versionSubString = versionString.Substring(4, 2);
                    version[3] = Byte.Parse(versionSubString, System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                else
                {
                    versionValid = false;
                    return;
                }
            }
            catch
            {
                // Byte.Parse throws on non-hex digits; bytes parsed before the failure stay
                // written into the array, but the cleared flag hides them.
                versionValid = false;
                return;
            }

            versionValid = true;

        }

        /// <summary>
        /// Returns the field's array itself, so a later VersionFromString call changes bytes a
        /// caller already holds.
        /// </summary>
        public byte[] Version
        {
            get {
                if (!versionValid)
                {
                    return null;
                }
                return version;
            }
        }

        public bool ManufacturerCheckEnabled
        {
            get {
                return manufacturerCheckEnabled;
            }
        }

        /// <summary>
        /// Uses the same trimming and hex parsing as VersionFromString but accepts only four
        /// digits, e.g. 01AB gives {0x01, 0xAB}; anything else clears manufacturerValid, so
        /// Manufacturer returns null.
        /// </summary>
        public void ManufacturerFromString(string manufacturerString)
        {
            if (manufacturerString == null)
            {
                manufacturerValid = false;
                return;
            }

            string manufacturerSubString;

            int pos;
            pos = manufacturerString.LastIndexOf('\n');
            if (pos > 0)
            {
                manufacturerString = manufacturerString.Substring(0, pos);
            }


            try
            {
                if (manufacturerString.Length == 4) // in format "MMMM" (manufacturer)   
                {
                    manufacturerSubString = manufacturerString.Substring(0, 2);
                    manufacturer[0] = Byte.Parse(manufacturerSubString, System.Globalization.NumberStyles.AllowHexSpecifier);
                    manufacturerSubString = manufacturerString.Substring(2, 2);
                    manufacturer[1] = Byte.Parse(manufacturerSubString, System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                else
                {
                    manufacturerValid = false;
                    return;
                }
            }
            catch
            {
                manufacturerValid = false;
                return;
            }

            manufacturerValid = true;

        }

        public byte[] Manufacturer
        {
            get {
                if (!manufacturerValid)
                {
                    return null;
                }
                return manufacturer;
            }
        }

        /// <summary>
        /// Matches the two parsed bytes against a fixed table of manufacturer ids; returns null
        /// when nothing valid has been parsed and Unknown for an id not in the table.
        /// </summary>
        public string ManufacturerName
        {
            get {
                if (!manufacturerValid)
                {
                    return null;
                }
                else if(manufacturer[0] == 0x00 && manufacturer[1] == 0x64)
                {
                    return "Zallanex";
                }
                else if (manufacturer[0] == 0x00 && manufacturer[1] == 0xEF)
                {
                    return "BRATAZO";
                }
                else if (manufacturer[0] == 0x00 && manufacturer[1] == 0x0C)
                {
                    return "Merten";
                }
                else if (manufacturer[0] == 0x00 && manufacturer[1] == 0x83)
                {
                    return "MDT";
                }
                else if (manufacturer[0] == 0x00 && manufacturer[1] == 0xC8)
                {
                    return "BEG";
                }
                else if (manufacturer[0] == 0x00 && manufacturer[1] == 0x19)
                {
                    return "Gewiss";
                }
                else if (manufacturer[0] == 0x01 && manufacturer[1] == 0x62)
                {
                    return "Meanwell";
                }
                else if (manufacturer[0] == 0x00 && manufacturer[1] == 0xE8)
                {
                    return "ThebenHTS";
                }
                else if (manufacturer[0] == 0x00 && manufacturer[1] == 0x48)
                {
                    return "Theben";
                }
                else if (manufacturer[0] == 0x00 && manufacturer[1] == 0x80)
                {
                    return "ESYLUX";
                }
                else if (manufacturer[0] == 0x00 && manufacturer[1] == 0xce)
                {
                    return "GARO";
                }
                else if (manufacturer[0] == 0x00 && manufacturer[1] == 0x8e)
                {
                    return "STEINEL";
                }
                else
                {
                    return "Unknown";
                }
            }
        }

        public int WaitTime
        {
            get {
                return waitTime;
            }
        }

        
        /// <summary>
        /// Copies each embedded resource whose name ends in .zip into the upgrade directory in
        /// 4096-byte chunks.
        /// </summary>
        private void UpdateUpgradeFiles()
        {
            Assembly assembly;
            string[] resources;
            int bytesRead;
            byte[] buffer = new byte[4096];

            assembly = Assembly.GetExecutingAssembly();
            resources = assembly.GetManifestResourceNames();

            for (int i = 0; i < resources.Length; i++)
            {
                if (resources[i].EndsWith(".zip"))
                {
                    // this is an upgrade file, put it to upgrade path

                    try
                    {

                        Stream inFile = assembly.GetManifestResourceStream(resources[i]);

                        int pos = resources[i].LastIndexOf('.');
                        // The second search starts just before the .zip dot, so the file name
                        // keeps the last two name segments, e.g. a.b.fw.zip gives fw.zip; with
                        // only one dot it returns -1 and the whole name is used.
                        pos = resources[i].LastIndexOf('.', pos - 1);

                        // FileMode.CreateNew throws if the file already exists; the catch below
                        // swallows that, so an existing file is kept and that resource is skipped,
                        // as with any other failure.
                        using (inFile)
                        using (var outFile = System.IO.File.Open(upgradePath + "\\" + resources[i].Substring(pos+1), System.IO.FileMode.CreateNew))
                        {
                            // Read returns 0 only at the end of the stream; only bytesRead bytes
                            // of the buffer are written, since the last read may be short.
                            while ((bytesRead = inFile.Read(buffer, 0, 4096)) > 0)
                            {
                                outFile.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                    catch
                    {
                    }

                }

            }
        }

        /// <summary>
        /// Builds upgradeFiles from every .zip file in the directory, including any already there
        /// before extraction: a first pass counts matches so the array has exactly that size, and a
        /// second pass fills it in listing order.
        /// </summary>
        private void CollectUpgradeFiles()
        {
            int numOfUpgrades = 0;
            DirectoryInfo di = new DirectoryInfo(upgradePath);
            FileInfo[] files = di.GetFiles();
            foreach (FileInfo fi in files)
            {
                if (fi.Name.EndsWith(".zip"))
                {
                    numOfUpgrades++;
                }
            }

            upgradeFiles = new string[numOfUpgrades];
            int num = 0;
            foreach (FileInfo fi in files)
            {
                if (fi.Name.EndsWith(".zip"))
                {
                    upgradeFiles[num++] = fi.Name;
                }
            }
        }

        /// <summary>
        /// Sets checkVersion to mark a pending request for another thread, then blocks with no
        /// timeout until VersionChecked signals the event.
        /// </summary>
        public bool CheckVersion()
        {
            checkVersion = true;
            ev.WaitOne();
            return checkVersionOk;
        }

        public void VersionChecked(bool ok)
        {
            // The result is stored before Set so the released waiter reads it; AutoResetEvent lets
            // one waiter through and resets, and if no one is waiting the signal stays until the
            // next WaitOne.
            checkVersionOk = ok;
            checkVersion = false;
            ev.Set();
        }

        /// <summary>
        /// Same handshake as CheckVersion, answered by VersionVerified through the same event.
        /// </summary>
        public bool VerifyVersion()
        {
            verifyVersion = true;
            ev.WaitOne();
            return verifyVersionOk;
        }

        public void VersionVerified(bool ok)
        {
            verifyVersionOk = ok;
            verifyVersion = false;
            ev.Set();
        }

        /// <summary>
        /// File names, not full paths, of the packages found in the upgrade directory; set by
        /// CollectUpgradeFiles.
        /// </summary>
        public string[] upgradeFiles;
        public string upgradeFile;
        public string upgradePath;
        public string uploadPath;
        public string address = "192.168.10.134";
        public string password = "<device-password>";
        public bool versionCheckEnabled = true;
        public bool versionValid;
        public bool manufacturerCheckEnabled;
        public bool manufacturerValid;
        /// <summary>
        /// Filled in place by VersionFromString and returned as is by Version; its bytes mean
        /// nothing while versionValid is false.
        /// </summary>
        public byte[] version = new byte[4];
        public byte[] manufacturer = new byte[2];
        AutoResetEvent ev = new AutoResetEvent(false);
        /// <summary>
        /// True while a CheckVersion call waits for an answer; cleared by VersionChecked.
        /// </summary>
        public bool checkVersion;
        public bool checkVersionOk;
        public bool verifyVersion;
        public bool verifyVersionOk;
        public int waitTime = 8000;
    }
}
