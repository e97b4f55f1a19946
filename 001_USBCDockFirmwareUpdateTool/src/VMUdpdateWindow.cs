using System.ComponentModel;

namespace USB_C_Dock_Firmware_Update_tool
{
    /// <summary>
    /// View model of UpdateWindow; the worker thread sets BtnStart_IsEnabled and the Start button
    /// binds it.
    /// </summary>
    public class VMUdpdateWindow : INotifyPropertyChanged
    {
        private bool _btnStart_IsEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool BtnStart_IsEnabled
        {
            get { return _btnStart_IsEnabled; }
            set
            {
                _btnStart_IsEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BtnStart_IsEnabled)));
            }
        }
    }
}
