/*
 * Shows the library's serial-port selector with COM1 and 19200 preset. If the dialog closes with
 * OK, it prints the port and speed read back from the form; otherwise it prints a cancellation
 * line. The using block disposes the form on either path.
 */
using System;
using System.Windows.Forms;
using CommUtil.MyControl;

namespace CommUtilExample
{
    /// <summary>
    /// Opens the library's serial-port dialog and prints the port and speed chosen.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            using (FormSerialPortSelector form = new FormSerialPortSelector())
            {
                form.ComPortName = "COM1";
                form.Speed = 19200;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    Console.WriteLine("Port: " + form.ComPortName + ", speed: " + form.Speed);
                }
                else
                {
                    Console.WriteLine("Cancelled");
                }
            }
        }
    }
}
