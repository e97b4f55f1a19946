using NLog;
using NLog.Targets;

namespace USB_C_Dock_Firmware_Update_tool
{
    public partial class NLogHelp
    {
        /// <summary>
        /// The target of that name in NLog's loaded configuration, or null.
        /// </summary>
        public static T GetTarget<T>(string targetName) where T : Target
        {
            return LogManager.Configuration?.FindTargetByName<T>(targetName);
        }
    }
}
