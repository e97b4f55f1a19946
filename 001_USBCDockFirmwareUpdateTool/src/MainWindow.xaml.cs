/*
 * Start window of the tool: on construction it applies the resource dictionary named in the
 * configuration, and its Next button opens UpdateWindow and closes this window. A static helper
 * appends text to a log file.
 */
using NLog;
using System.IO;
using System.Text;
using System.Windows;

namespace USB_C_Dock_Firmware_Update_tool
{
    public enum ErrorMsg
    {
        OK,
        NoFile
    }
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private string _currentLan = string.Empty;
        public MainWindow()
        {
            InitializeComponent();
            Utils.LoadResource();
        }

     
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            var updWindow = new UpdateWindow();
            updWindow.Show();
            Close();
        }
     
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public static void LogWrite(string logname, string strs)
        {
            // FileMode.Append creates the file if it is missing and writes at its end, so repeated
            // calls add to one log.
            FileStream fs = new FileStream(logname, FileMode.Append, FileAccess.Write);
            // Encoding.Default makes the written bytes depend on the runtime's default encoding,
            // not a fixed one.
            byte[] data = Encoding.Default.GetBytes(strs);
            fs.Write(data, 0, data.Length);
            fs.Flush();
            fs.Close();
        }

    }

}
