/*
 * Tests the serial worker against a port name that does not exist. It also tests the two port
 * dialogs by showing them, setting combo boxes found by control name and clicking OK. The dialogs
 * read and write UtilSettings.Default, which holds the last port, the port number and the speed.
 */
using System.Windows.Forms;
using CommUtil;
using CommUtil.MyControl;
using CommUtil.Properties;
using Xunit;

namespace ArduinoVP.Tests.CommUtilTests
{
    // C1 and C2: the serial worker and the two serial-port dialogs
    public class SerialTests
    {
        [Fact]
        public void WorkerOnMissingPortStaysIdleAndRemembersThePort()
        {
            CommSerialWorker worker = new CommSerialWorker("/dev/ttyNoSuchPort", 19200, false);
            worker.DTREnable = true;

            // Start on a missing port does not throw, and sending afterwards leaves no response
            // data; the name is still saved as LastComPort.
            worker.Start();
            worker.SendSerialData(new byte[] { 0xF0, 0x01 });

            Assert.Equal("/dev/ttyNoSuchPort", UtilSettings.Default.LastComPort);
            Assert.False(worker.HasResponseData());
            Assert.Null(worker.GetResponseData());
            worker.Stop();
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches child controls too; it throws if no control has the name.
            return (T)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void SelectorReturnsChosenPortAndSpeed()
        {
            using (FormSerialPortSelector form = new FormSerialPortSelector())
            {
                // A port name not in the list comes back as NONE after OK, while the speed follows
                // the combo box.
                form.ComPortName = "COM_NOT_LISTED";
                form.Speed = 19200;
                form.Show();
                ComboBox speed = Find<ComboBox>(form, "cmbSpeed");
                Assert.Equal("19200", speed.SelectedItem);
                // The label and title texts asserted here are the English ones.
                Assert.Equal("Serial port", Find<Label>(form, "i18nLabel1").Text);
                Assert.Equal("Connection settings", form.Text);

                speed.SelectedItem = "115200";
                Find<Button>(form, "mBtnOK").PerformClick();

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal("NONE", form.ComPortName);
                Assert.Equal(115200, form.Speed);
            }
        }

        [Fact]
        public void SettingStoresAutoDetectPortAndSpeed()
        {
            // A stored port of 7 is shown as Auto detect, which OK then saves as port 0.
            UtilSettings.Default.Port = 7;
            UtilSettings.Default.Speed = 19200;
            using (FormSerialPortSetting form = new FormSerialPortSetting())
            {
                form.Show();
                ComboBox port = Find<ComboBox>(form, "cmbPort");
                ComboBox speed = Find<ComboBox>(form, "cmbSpeed");
                Assert.Equal("Auto detect", port.SelectedItem);
                Assert.Equal("19200", speed.SelectedItem);

                speed.SelectedItem = "125000";
                Find<Button>(form, "mBtnOK").PerformClick();

                Assert.Equal(0, UtilSettings.Default.Port);
                Assert.Equal(125000, UtilSettings.Default.Speed);
            }
        }
    }
}
