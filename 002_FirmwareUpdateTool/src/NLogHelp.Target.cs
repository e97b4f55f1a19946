using NLog;
using NLog.Targets;

namespace FirmwareUpdateTool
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
