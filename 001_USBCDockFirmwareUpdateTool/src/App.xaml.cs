using System.IO;
using System.Linq;
using System.Windows;
using USB_C_Dock_Firmware_Update_tool;

namespace USB_C_Dock_Firmware_Update_Tool
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Either "/S" or "/s" selects silent mode: no window, and the exit code is the result.
            if (e.Args.Contains("/S") || e.Args.Contains("/s"))
            {
                NLog.GlobalDiagnosticsContext.Set("Program_Name", Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath));
                Shutdown(new SilentInstall().update_fw_entry());
                return;
            }
            new MainWindow().Show();
        }
    }
}
