using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Firmware package folders for the tests: the built FirmwareUpdateTool with its shipped json
    /// and NLog.config, or shell scripts standing in for an updater.
    /// </summary>
    internal static class Package
    {
        private static readonly string[] UpdaterFiles =
        {
            "FirmwareUpdateTool.exe", "FirmwareUpdateTool.exe.config", "FirmwareUpdateTool.json",
            "NLog.config", "NLog.dll", "Newtonsoft.Json.dll",
        };

        /// <summary>
        /// An empty folder; dir ends with '/', or is a new folder under the temp folder when null.
        /// </summary>
        public static string NewDir(string dir = null)
        {
            dir = dir ?? Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Make(string dir = null)
        {
            dir = NewDir(dir);
            foreach (string file in UpdaterFiles)
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), dir + file);
            }
            return dir;
        }

        public static void WriteTool(string path, string body)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
        }
    }
}
