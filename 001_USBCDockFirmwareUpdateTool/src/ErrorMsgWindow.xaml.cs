using System.Windows;

namespace USB_C_Dock_Firmware_Update_tool
{
    /// <summary>
    /// Modal message dialog; OK closes it with DialogResult true.
    /// </summary>
    public partial class ErrorMsgWindow : Window
    {
        public ErrorMsgWindow()
        {
            InitializeComponent();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
