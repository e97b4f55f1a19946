/*
 * Holds tool-wide settings; TargetCount sets how many numbered firmware sections are read.
 */
namespace USB_C_Dock_Firmware_Update_tool
{
    public class ToolConfig
    {
        public int TargetCount
        {
            get;set;
        }

        public string TipsAfterAllUpdated
        {
            get;set;
        }

        public string AppResourcePath { get; set; }
    }
}
