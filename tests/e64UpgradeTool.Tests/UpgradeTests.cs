using System;
using System.IO;
using System.Threading;
using Bratazo.Tools;
using e64UpgradeTool;
using Xunit;

namespace e64UpgradeTool.Tests
{
    /// <summary>
    /// One class, so the tests run one at a time: every context shares TEMP\ups and TEMP\upl.
    /// The run tests need the device stand-in (stubs/e64device.py) on 127.0.0.1.
    /// </summary>
    public class UpgradeTests
    {
        private static e64Context NewContext(string package)
        {
            e64Context context = new e64Context();
            context.address = "127.0.0.1";
            context.manufacturerCheckEnabled = true;
            // Joins upgradePath, a backslash, the package name and ".zip". For
            // "Zallanex_e64_firmware" this gives upgradePath\Zallanex_e64_firmware.zip.
            context.upgradeFile = context.upgradePath + "\\" + package + ".zip";
            return context;
        }

        /// <summary>
        /// Answers the check and verify requests as Window1's timer does until the run ends, and
        /// returns the Version and ManufacturerName seen at the check.
        /// </summary>
        private static Tuple<byte[], string> Run(e64Context context, Sequence sequence, bool answer)
        {
            // Stays null if no step ever raises checkVersion, so callers that read seen.Item1
            // would then throw.
            Tuple<byte[], string> seen = null;
            sequence.Start();
            // Loops until the sequence stops being active, checking every 10 ms. A step that waits
            // on a flag this loop does not answer keeps the test here.
            while (sequence.IsActive())
            {
                if (context.checkVersion)
                {
                    // Taken before VersionChecked, so the tuple holds what the check step read.
                    seen = Tuple.Create(context.Version, context.ManufacturerName);
                    context.VersionChecked(answer);
                }
                else if (context.verifyVersion)
                {
                    // Verification passes exactly when a version was parsed; a null Version counts
                    // as a failed verify.
                    context.VersionVerified(context.Version != null);
                }
                Thread.Sleep(10);
            }
            return seen;
        }

        [Fact]
        public void PackagesAreUnpackedAndCleared()
        {
            e64Context context = new e64Context();
            string upgradePath = context.UpgradePath;
            // Names are listed without the .zip extension, and constructing the context is enough
            // for them to appear.
            Assert.Contains("Zallanex_e64_firmware", context.Upgrades);
            Assert.Contains("Zallanex_e64_firmware_partial", context.Upgrades);
            Assert.True(File.Exists(upgradePath + "\\Zallanex_e64_firmware_partial.zip"));

            // The upload folder exists before Clear; afterwards the package folder is gone and
            // both path properties read null.
            Directory.CreateDirectory(context.UploadPath);
            context.Clear();
            Assert.False(Directory.Exists(upgradePath));
            Assert.Null(context.UpgradePath);
            Assert.Null(context.UploadPath);
        }

        [Fact]
        public void ParsingRules()
        {
            e64Context context = new e64Context();
            context.Clear();

            // A trailing newline is accepted. A six-digit reply still gives four bytes with 0x08
            // first. Seven digits or a non-hex character give null, and null input clears a
            // version parsed earlier.
            context.VersionFromString("08030102\n");
            Assert.Equal(new byte[] { 0x08, 0x03, 0x01, 0x02 }, context.Version);
            context.VersionFromString("040506");
            Assert.Equal(new byte[] { 0x08, 0x04, 0x05, 0x06 }, context.Version);
            context.VersionFromString("0803010\n");
            Assert.Null(context.Version);
            context.VersionFromString("080301G2");
            Assert.Null(context.Version);
            context.VersionFromString("08030102");
            context.VersionFromString(null);
            Assert.Null(context.Version);

            // Code 0064 maps to Zallanex, another four-digit code gives "Unknown", and five digits
            // give null rather than "Unknown".
            context.ManufacturerFromString("0064\n");
            Assert.Equal("Zallanex", context.ManufacturerName);
            context.ManufacturerFromString("1234");
            Assert.Equal("Unknown", context.ManufacturerName);
            context.ManufacturerFromString("00064");
            Assert.Null(context.ManufacturerName);
        }

        [Fact]
        public void UpgradeRunsAgainstTheDevice()
        {
            e64Context context = NewContext("Zallanex_e64_firmware");
            // Sets the context's waitTime to 100 for the restart wait step in this run.
            context.waitTime = 100;
            Sequence sequence = new Sequence();
            sequence.Add(new HttpCheckFirmware(context));
            sequence.Add(new ExtractUpgradeFile(context));
            sequence.Add(new HttpReset(context));
            sequence.Add(new WaitRestart(context));
            sequence.Add(new HttpVerifyFirmwareVersion(context));

            Tuple<byte[], string> seen = Run(context, sequence, true);
            string error = null;
            Assert.Equal(new byte[] { 0x08, 0x03, 0x01, 0x00 }, seen.Item1);
            Assert.Equal("Zallanex", seen.Item2);
            Assert.False(sequence.GetCurrentError(ref error), error);
            // Progress reads 100.0 once all five steps have finished without error.
            Assert.Equal(100.0, sequence.GetProgress());
            Assert.True(File.Exists(context.UploadPath + "\\e64.bin"));

            // Refused at the check: the run stops before anything is unpacked.
            Directory.Delete(context.UploadPath, true);
            // The same sequence is started again and the check is refused. The deleted upload
            // folder staying absent shows that the extract step never ran.
            Run(context, sequence, false);
            Assert.True(sequence.GetCurrentError(ref error));
            Assert.Equal("failed to check version/manufacturer", error);
            Assert.False(Directory.Exists(context.UploadPath));
            context.Clear();
        }

        [Fact]
        public void ErrorPaths()
        {
            // Nothing listens on port 1: the check is still asked, with no version.
            e64Context context = NewContext("Zallanex_e64_firmware_partial");
            context.address = "127.0.0.1:1";
            Sequence sequence = new Sequence();
            sequence.Add(new HttpCheckFirmware(context));
            Tuple<byte[], string> seen = Run(context, sequence, true);
            // The check still raises checkVersion when the connection fails, so seen is set but
            // its version is null.
            Assert.NotNull(seen);
            Assert.Null(seen.Item1);

            // A stale upload is removed by the extract.
            Directory.CreateDirectory(context.UploadPath);
            File.WriteAllText(context.UploadPath + "\\stale.bin", "old");
            // The step is executed directly, without a sequence.
            Assert.True(new ExtractUpgradeFile(context).Execute());
            Assert.False(File.Exists(context.UploadPath + "\\stale.bin"));
            Assert.True(File.Exists(context.UploadPath + "\\e64.bin"));

            // A file that is no package (empty: Mono reads other text as an empty package) fails
            // the step.
            File.WriteAllBytes(context.upgradeFile, new byte[0]);
            // The empty package lies inside the package folder, so the Clear that follows removes
            // it with the rest.
            Assert.False(new ExtractUpgradeFile(context).Execute());
            context.Clear();
        }

        [Fact]
        public void VersionOnlyCheckReadsTheDevice()
        {
            e64Context context = NewContext("Zallanex_e64_firmware");
            Sequence sequence = new Sequence();
            // The version-only step alone reads the same version as the full check.
            sequence.Add(new HttpCheckFirmwareVersion(context));
            Tuple<byte[], string> seen = Run(context, sequence, true);
            string error = null;
            Assert.Equal(new byte[] { 0x08, 0x03, 0x01, 0x00 }, seen.Item1);
            Assert.False(sequence.GetCurrentError(ref error), error);
            context.Clear();
        }
    }
}
