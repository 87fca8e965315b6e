/*
 * Dialog for editing the device address: the caller sets deviceAddress and defaultDeviceAddress
 * before showing it and reads deviceAddress after it closes.
 */
using System.Windows;

namespace e64UpgradeTool
{
    /// <summary>
    /// Interaction logic for Window2.xaml
    /// </summary>
    public partial class Window2 : Window
    {
        public Window2()
        {
            InitializeComponent();
        }

        public string deviceAddress;
        public string defaultDeviceAddress;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textBox1.Text = deviceAddress;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            deviceAddress = textBox1.Text;
            Close();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            // Writes the default at once, so it stays in deviceAddress even if the dialog is then
            // closed with button2.
            deviceAddress = defaultDeviceAddress;
            textBox1.Text = deviceAddress;
        }
    }
}
