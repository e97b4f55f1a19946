/*
 * Finds a named NLog file target and renders its file name into a path string. Without an argument
 * it uses the target named by DefaultTargetName.
 */
using NLog;
using NLog.Targets;
using System;

namespace USB_C_Dock_Firmware_Update_tool
{
    public partial class NLogHelp
    {
        private const string DefaultTargetName = "allTarget";

        public static string GetTargetFilename(string targetName)
        {
            FileTarget fileTarget = GetTarget<FileTarget>(targetName);
            // Returns null when no file target with that name is found, or when its file name is
            // not a simple layout.
            if (fileTarget == null)
                return null;
            if (!(fileTarget.FileName is NLog.Layouts.SimpleLayout layout))
                return null;
            // The layout is rendered against a blank log event, and every "/" is then removed from
            // the result.
            return layout.Render(new LogEventInfo()).Replace("/","");
        }

        public static string GetTargetFilename()
        {
            return GetTargetFilename(DefaultTargetName);
        }
    }
}
