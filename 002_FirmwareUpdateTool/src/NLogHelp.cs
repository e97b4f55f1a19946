/*
 * Renders the file name of a named NLog file target as a plain string, or gives null.
 */
using NLog;
using NLog.Layouts;
using NLog.Targets;

namespace FirmwareUpdateTool
{
    public partial class NLogHelp
    {
        private const string DefaultTargetName = "allTarget";

        public static string GetTargetFilename(string targetName)
        {
            FileTarget fileTarget = GetTarget<FileTarget>(targetName);
            if (fileTarget == null)
            {
                // Null when the lookup finds no file target.
                return null;
            }
            SimpleLayout layout = fileTarget.FileName as SimpleLayout;
            if (layout == null)
            {
                return null;
            }
            // Renders with an empty log event and removes every slash: a layout of logs/run.log
            // yields logsrun.log.
            return layout.Render(new LogEventInfo()).Replace("/", "");
        }

        public static string GetTargetFilename()
        {
            return GetTargetFilename(DefaultTargetName);
        }
    }
}
