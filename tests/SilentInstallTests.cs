/*
 * Drives SilentInstall.update_fw_entry directly. Each test writes a Config.ini with numbered
 * [targetN] sections into the base directory, places shell-script or built updaters in folders
 * beside it, then checks the returned code and the files left behind. All tests rewrite the same
 * Config.ini, so they rely on xUnit not running the tests of one class in parallel.
 */
using System;
using System.IO;
using USB_C_Dock_Firmware_Update_Tool;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SilentInstall reads Config.ini at BaseDirectory + "Config.ini" and runs each package at
    /// BaseDirectory + TargetPath, so the tests put both where it looks.
    /// </summary>
    public class SilentInstallTests
    {
        private static readonly string BasePath = AppDomain.CurrentDomain.BaseDirectory;

        private static string Target(int n, string path, string tool)
        {
            // Target(2, "silent-next/", "update.sh") gives a [target2] section with
            // DisplayName=Package 2, TargetPath=silent-next/ and UpdateToolName=update.sh.
            return string.Format("[target{0}]\nDisplayName=Package {0}\nTargetPath={1}\nUpdateToolName={2}\n", n, path, tool);
        }

        private static void WriteConfig(int count, string targets)
        {
            File.WriteAllText(BasePath + "Config.ini", string.Format("[Config]\nTargetCount={0}\n", count) + targets);
        }

        [Fact]
        public void ShippedConfigUpdatesTheDock()
        {
            File.Copy(Path.Combine(BasePath, "Config.ini"), BasePath + "Config.ini", true);
            // The built updater goes into a FirmwareUpdateTool folder, which the shipped
            // Config.ini is expected to name as a target.
            string dir = Package.Make(BasePath + "FirmwareUpdateTool/");
            Assert.Equal(0, new SilentInstall().update_fw_entry());
            Assert.Equal("0", File.ReadAllText(dir + "update.txt"));
            Assert.Equal("1.2.4", File.ReadAllText(dir + "dock.fw").Trim());
        }

        [Fact]
        public void FailingUpdaterStopsTheRunWithItsCode()
        {
            string failing = Package.NewDir(BasePath + "silent-failing/");
            Package.WriteTool(failing + "update.sh", "exit 3");
            string next = Package.NewDir(BasePath + "silent-next/");
            Package.WriteTool(next + "update.sh", "touch ran");
            WriteConfig(2, Target(1, "silent-failing/", "update.sh") + Target(2, "silent-next/", "update.sh"));
            // The first package's exit code of 3 becomes the run's result, and the second package
            // never runs.
            Assert.Equal(3, new SilentInstall().update_fw_entry());
            Assert.False(File.Exists(next + "ran"));
        }

        [Fact]
        public void MissingUpdaterGivesMinusOne()
        {
            Package.NewDir(BasePath + "silent-empty/");
            WriteConfig(1, Target(1, "silent-empty/", "update.sh"));
            // The package folder is empty, so the named updater is missing and the run returns -1.
            Assert.Equal(-1, new SilentInstall().update_fw_entry());
        }

        [Fact]
        public void NoConfigRunsNothing()
        {
            // With no Config.ini there are no targets, and the run succeeds with 0.
            File.Delete(BasePath + "Config.ini");
            Assert.Equal(0, new SilentInstall().update_fw_entry());
        }
    }
}
