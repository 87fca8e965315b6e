/*
 * Main window of the upgrade tool. It lists the upgrade packages the context offers, lets the user
 * pick one and change the device address, then runs a six-step sequence on a worker thread: check,
 * extract, upload, reset, wait and verify. A DispatcherTimer polls the sequence to drive the
 * progress bar and status label. The tick handler also watches the context's checkVersion and
 * verifyVersion flags, asks the user through message boxes and reports each answer with
 * VersionChecked or VersionVerified. The start button stays disabled until the sequence thread
 * ends.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO.Packaging;
using System.IO;
using Bratazo.Tools;

namespace e64UpgradeTool
{
    // Window
    public partial class Window1 : Window
    {
        /// <summary>
        /// This one instance is passed to all six steps, so the address and package path set here
        /// are what the worker thread reads.
        /// </summary>
        private e64Context context;
        private Sequence sequence;
        
        public Window1()
        {
            InitializeComponent();

            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // The TimeSpan(long) constructor counts 100-ns ticks, so 5000 gives an interval of
            // half a millisecond.
            dispatcherTimer.Interval = new TimeSpan(5000);

        }
        
        /// <summary>
        /// Field initializers run before the constructor body, so the timer already exists when the
        /// constructor wires its Tick handler.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer(); 
 
        #region Window Event Handler
        

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "DaliControl e64 Upgrade Tool";
            
            context = new e64Context();
            
            string[] upgrades = context.Upgrades;
            context.manufacturerCheckEnabled = true;
            foreach (string _string in upgrades)
            {                   
                // Only names containing "e64" (case-sensitive) and "ZALLANEX" (any case) are
                // offered.
                if ((_string.Contains("e64")) && (_string.IndexOf("ZALLANEX", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    // Underscores become spaces for display only; button1_Click turns them back to
                    // rebuild the file name.
                    comboBox1.Items.Add(_string.Replace('_', ' '));
                }
            }
            if (comboBox1.Items.Count > 0)
            {
                // With no matching package the box stays empty, and button1_Click returns without
                // starting anything.
                comboBox1.SelectedItem = comboBox1.Items[0];
            }

            textBox1.Text = context.Address;

            // The order matters: extraction fills the upload folder that the upload step reads,
            // the reset follows the upload, and the wait comes before the final version read.
            sequence = new Sequence();
            sequence.Add(new HttpCheckFirmware(context));
            sequence.Add(new ExtractUpgradeFile(context));
            sequence.Add(new UploadFiles(context));
            sequence.Add(new HttpReset(context));
            sequence.Add(new WaitRestart(context));
            sequence.Add(new HttpVerifyFirmwareVersion(context));
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            context.Clear();
        }
        #endregion

        private void textBox1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Window2 dlg = new Window2();
            // The dialog gets the current address both as its value and as its default. Whatever
            // it holds when it closes becomes the new address.
            dlg.deviceAddress = context.address;
            dlg.defaultDeviceAddress = context.address;
            dlg.ShowDialog();
            context.address = dlg.deviceAddress;
            textBox1.Text = context.address;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if(comboBox1.SelectedItem == null)
            {
                return;
            }
            
            // Get Path
            string _name = comboBox1.SelectedItem.ToString().Replace(' ', '_');
            try
            {
                progressBar1.Value = 0;
                label1.Content = "";
                // The item "abc e64 ZALLANEX" with upgradePath C:\pkg gives
                // C:\pkg\abc_e64_ZALLANEX.zip.
                context.upgradeFile = context.upgradePath + "\\" + _name + ".zip";

                // Start launches the steps on a worker thread and returns at once. A sequence that
                // is already running ignores it.
                sequence.Start();

                // Activate the dispatcherTimer.
                dispatcherTimer.Start();

                // The button stays disabled until the tick handler sees the sequence end, which
                // blocks a second run.
                button1.IsEnabled = false;
            }
            catch
            {
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            string _error = null;
            bool res = true;
            
            // The error branch below overrides this value with 0, so a failed run shows an empty
            // bar.
            progressBar1.Value = sequence.GetProgress();
            if (sequence.GetCurrentError(ref _error) == true)
            {
                label1.Content = _error;
                progressBar1.Value = 0;
                res = false;
            }
            else
            {
                label1.Content = sequence.GetCurrentAction();
            }

            // Only a finished sequence enters this block. The version prompts further down run
            // only while the thread is still active.
            if (sequence.IsActive() == false)
            {
                dispatcherTimer.Stop();
                
                BitmapImage image = new BitmapImage();
                if (res == true)
                {
                    // Getting the assembly
                    Assembly executingAssembly = Assembly.GetExecutingAssembly();
                    // loading the image file
                    image.StreamSource = executingAssembly.GetManifestResourceStream(".e64UpgradeTools.Bitmap1.bmp");
                    // A successful run clears the bar and label, while a failed one leaves the
                    // error text on screen.
                    progressBar1.Value = 0;
                    label1.Content = "";
                }
                else
                {
                    image1.UpdateLayout();
                }
                button1.IsEnabled = true;
                return;
            }

            else if (context.checkVersion == true)
            {
                // Taken before any dialog: a dialog's nested loop keeps ticking, and a second
                // tick must not ask again.
                context.checkVersion = false;
                if (context.versionValid == false)
                {
                    MessageBoxResult res_version = MessageBox.Show("Version not available\nUpgrade Anyway?", "Current Firmware Version", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    context.VersionChecked(res_version == MessageBoxResult.Yes);
                    return;
                }

                // Byte 0 must be 0x08, and bytes 1 to 3 form the shown text, so 08 02 05 0D gives
                // "[2] 5.13".
                byte[] version = context.Version;
                
                // 1. check RSI string
                if(version[0] != 0x08)
                {
                    MessageBox.Show("No Dali e64\nUpgrade not applicable", "Current Firmware Version", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    context.VersionChecked(false);
                    return;
                }
                
                // 2. check Manufacturer
                int _index1 = context.UpgradeFile.LastIndexOf('\\');
                // The file name must contain an underscore after the last backslash; otherwise
                // _index2 is -1 and the Substring below throws.
                int _index2 = context.UpgradeFile.IndexOf('_', _index1);
                // The manufacturer is the text between the last backslash and the next
                // underscore: C:\pkg\abc_e64_ZALLANEX.zip gives "abc".
                string _manu = context.UpgradeFile.Substring(_index1 + 1, _index2 - _index1 - 1);
                if(_manu != context.ManufacturerName)
                {
                    MessageBox.Show("Manufacturer does not match firmware\nUpgrade not applicable", "Current Manufacturer", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    context.VersionChecked(false);
                    return;
                }
                
                // 3. check application version
                string strVersion = "[" + version[1].ToString() + "] " + version[2].ToString() + "." + version[3].ToString();
                
                // Upgrade Device?
                if (version[1]==1 || version[1]==2)
                {
                    // The tool's own major version picks the prompt. Above 1, gateways reporting 1
                    // or 2 get the full-install warning, and partial packages are refused.
                    if(Assembly.GetExecutingAssembly().GetName().Version.Major > 1)
                    {
                        if(context.UpgradeFile.Contains("partial"))
                        {
                            MessageBoxResult _res_version = MessageBox.Show("Found Dali Gateway " + strVersion
                               + "\n---------------------\nOnly unconditional Update is allowed.\nPlease, select the other package!\nIf you are not sure, please refer to the application note!\n"
                               , "Current Firmware Version", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                            // An OK/Cancel box never returns No, so this always passes false and
                            // the partial package is not installed.
                            context.VersionChecked(_res_version == MessageBoxResult.No);
                        }
                        else
                        {
                            MessageBoxResult _res_version = MessageBox.Show("Found Dali Gateway " + strVersion 
                                + "\n---------------------\nBy installing this firmware the whole configuration will be deleted and a New Installation is necessary!\nIf you are not sure, please refer to the application note!\n---------------------\nUpgrade Device?"
                                , "Current Firmware Version", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                            context.VersionChecked(_res_version == MessageBoxResult.Yes);
                        }
                    }
                    else
                    {
                        MessageBoxResult _res_version = MessageBox.Show("Found Dali Gateway " + strVersion + "\nUpgrade Device?", "Current Firmware Version", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                        context.VersionChecked(_res_version == MessageBoxResult.Yes);
                    }
                }
                else if (version[1]>=3 && Assembly.GetExecutingAssembly().GetName().Version.Major == 1)
                {
                    // This is reached for a gateway reporting 3 or more while this tool's major
                    // version is 1. A report of 0, or of 3 with a newer tool, gets the plain
                    // upgrade prompt below.
                    MessageBoxResult res_version = MessageBox.Show("Found Dali Gateway " + strVersion + "\nDowngrade Device?", "Current Firmware Version", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    context.VersionChecked(res_version == MessageBoxResult.Yes);
                }
                else
                {
                    MessageBoxResult res_version = MessageBox.Show("Found Dali Gateway " + strVersion + "\nUpgrade Device?", "Current Firmware Version", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    context.VersionChecked(res_version == MessageBoxResult.Yes);
                }

            }
            // The flag is cleared before any dialog, for the same reason as checkVersion above.
            // The version array is read before its validity is tested.
            if (context.verifyVersion)
            {
                context.verifyVersion = false;
                byte[] version = context.Version;
                
                // Both invalid cases fail verification. A full package reports that the device was
                // reset to defaults, while a partial one only asks for a check.
                if (context.versionValid == false)
                {
                    if (context.UpgradeFile.Contains("partial"))
                    {
                        MessageBox.Show("Version not available\nPlease check device", "Verify Firmware Version", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        context.VersionVerified(false);
                        return;
                    }
                    else
                    {
                        MessageBox.Show("Device has been set to default. Please, reprogram with ETS", "Verify Firmware Version", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        context.VersionVerified(false);
                        return;
                    }
                }

                // 1. check RSI string
                if(version[0] != 0x08)
                {
                    MessageBox.Show("No Dali e64\nPlease check device", "Verify Firmware Version", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    context.VersionVerified(false);
                    return;
                }
                
                // 2. Version string
                string strVersion = "[" + version[1].ToString() + "] " + version[2].ToString() + "." + version[3].ToString();
                MessageBoxResult res_verify = MessageBox.Show("Found Dali Gateway " + strVersion, "Verify Firmware Version", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // Verification passes when the user acknowledges the found version with OK.
                context.VersionVerified(res_verify == MessageBoxResult.OK);
            }
        }
    }
}
