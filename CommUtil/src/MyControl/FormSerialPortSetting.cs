/*
 * Loads the saved port number and line speed from UtilSettings into two drop-down lists and writes
 * the user's choice back when OK is clicked. Each list is headed by a localized auto-detect entry.
 * A stored port of 0 maps to that entry on load, and choosing it stores 0 again. Exit closes the
 * dialog through its Cancel result and leaves the settings untouched.
 */
using CommUtil.I18nControl;
using CommUtil.Properties;
using System;
using System.Data;

using System.Text;
using System.Windows.Forms;

namespace CommUtil.MyControl
{
    public partial class FormSerialPortSetting : MyBaseForm
    {
        public FormSerialPortSetting()
        {
            InitializeComponent();
        }

        private void FormConnectSetting_Load(object sender, EventArgs e)
        {
            int idx = 0;

            //get ports list
            cmbPort.Items.Clear();
            // Index 0 is always the auto-detect entry; both Load and the OK handler rely on that
            // position.
            cmbPort.Items.Add(I18nForm.gI18nUtil.GetString("AUTO_DETECT"));
            var list = CommSerialWorker.GetAllSerialPort();
            if (list != null)
            {
                foreach (var port in list)
                {
                    cmbPort.Items.Add(port);
                }
            }

            //设置当前端口
            if (UtilSettings.Default.Port == 0)
            {
                cmbPort.SelectedIndex = 0;
            }
            else
            {
                // A stored number maps to a name such as "COM3"; a port that is no longer listed
                // falls back to auto-detect.
                string curPort = "COM" + UtilSettings.Default.Port.ToString();
                idx = cmbPort.Items.IndexOf(curPort);
                if (idx >= 0)
                {
                    cmbPort.SelectedIndex = idx;
                }
                else
                {
                    cmbPort.SelectedIndex = 0;
                }
            }

            //获取speed
            cmbSpeed.Items.Clear();
            // The list was cleared first so the rates preset in the designer are not repeated and
            // auto-detect lands at index 0.
            cmbSpeed.Items.Add(I18nForm.gI18nUtil.GetString("AUTO_DETECT"));
            cmbSpeed.Items.Add("19200");
            cmbSpeed.Items.Add("115200");
            cmbSpeed.Items.Add("125000");

            //设置speed
            string curSpeed = UtilSettings.Default.Speed.ToString();
            // Any stored speed other than the three listed rates, for example 0, selects the
            // auto-detect entry.
            idx = cmbSpeed.Items.IndexOf(curSpeed);
            if (idx >= 0)
            {
                cmbSpeed.SelectedIndex = idx;
            }
            else
            {
                cmbSpeed.SelectedIndex = 0;
            }
        }

        private void mBtnOK_Click(object sender, EventArgs e)
        {
            int speed = StringUtil.ParseInt32(cmbSpeed.SelectedItem.ToString(), 0);

            if (cmbPort.SelectedIndex == 0)
            {
                UtilSettings.Default.Port = 0;
            }
            else
            {
                // Drops the first three characters, so "COM12" yields 12; this expects every
                // listed name to begin with a three-letter prefix.
                UtilSettings.Default.Port = StringUtil.ParseInt32(cmbPort.SelectedItem.ToString().Substring(3), 0);
            }

            UtilSettings.Default.Speed = speed;
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
