using System.ComponentModel;

namespace USB_C_Dock_Firmware_Update_tool
{
    /// <summary>
    /// One [targetN] package from Config.ini. UpdateStatus: 0 waiting, 1 running, 2 passed, 3
    /// failed, 4 ran with no result check.
    /// </summary>
    public class FirmwareInfo : INotifyPropertyChanged
    {
        private bool _isChioce;

        public event PropertyChangedEventHandler PropertyChanged;

        public string DisplayName { get; set; }

        public string Version { get; set; }

        public string Path { get; set; }

        public string UpdateToolName { get; set; }

        public string Parameter { get; set; }

        public string CheckTarget { get; set; }

        public string ResultCheckContent { get; set; }

        public string TipsBeforeStart { get; set; }

        public string UpdateErrorTips { get; set; }

        public string UpdateOKTips { get; set; }

        public int TiemSpanAfterExecution { get; set; }

        public int UpdateStatus { get; set; }

        /// <summary>
        /// Ticked in the list; notifies so that the "All" box updates the bound check boxes.
        /// </summary>
        public bool IsChioce
        {
            get { return _isChioce; }
            set
            {
                _isChioce = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChioce)));
            }
        }
    }
}
