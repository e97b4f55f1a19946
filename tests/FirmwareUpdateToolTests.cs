/*
 * Tests FirmwareUpdateTool two ways. End to end, they launch the built executable with "/s" in a
 * fresh package folder and read its exit code and the files it leaves. Directly, they call Task's
 * check_version_latest, check_result, call_process and loop_task with shell tools such as cp,
 * touch, true and seq standing in for updaters. Each test makes its own folder through Package, so
 * no files carry over between tests.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using FirmwareUpdateTool;
using Xunit;

namespace Tests
{
    public class FirmwareUpdateToolTests
    {
        private static int Run(string dir)
        {
            // With UseShellExecute off, the executable is started directly, and the package folder
            // is its working directory, where the asserted files are read.
            var start = new ProcessStartInfo(dir + "FirmwareUpdateTool.exe", "/s")
            {
                UseShellExecute = false,
                WorkingDirectory = dir,
            };
            using (Process process = Process.Start(start))
            {
                // ExitCode can only be read after the process exits; there is no timeout, so a
                // tool that hangs also hangs the test.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void UpdatesTheDockThenSkipsOnceLatest()
        {
            string dir = Package.Make();
            Assert.Equal(0, Run(dir));
            Assert.Equal("0", File.ReadAllText(dir + "update.txt"));
            Assert.Equal("1.2.4", File.ReadAllText(dir + "dock.fw").Trim());
            Assert.False(File.Exists(dir + "updated_tips.txt"));

            // A second run on the same folder finds the dock already at 1.2.4, so it still exits 0
            // but now writes updated_tips.txt.
            Assert.Equal(0, Run(dir));
            Assert.Equal("0", File.ReadAllText(dir + "update.txt"));
            Assert.Contains("v1.2.4", File.ReadAllText(dir + "updated_tips.txt"));
        }

        [Fact]
        public void JsonWithoutVerifyGivesOne()
        {
            string dir = Package.Make();
            // The json has only an "update" entry; with no "verify" entry the run must fail with
            // 1, record 1 in update.txt and never write dock.fw.
            File.WriteAllText(dir + "FirmwareUpdateTool.json",
                "{\"update\":{\"tool\":\"dock\",\"parameters\":\"update 1.2.4 {0}\",\"check_file\":\"result.txt\",\"pass_value\":\"PASS\"}}");
            Assert.Equal(1, Run(dir));
            Assert.Equal("1", File.ReadAllText(dir + "update.txt"));
            Assert.False(File.Exists(dir + "dock.fw"));
        }

        /// <summary>
        /// With pass_value 1.2.4, 1.10.0 counts as latest even though it sorts before 1.2.4 as
        /// text, so each dot-separated part is compared as a number; 1.0.9 is older at its second
        /// part, and 1.2, with only two parts, does not count as latest.
        /// </summary>
        [Theory]
        [InlineData("1.0.9", false)]
        [InlineData("1.10.0", true)]
        [InlineData("1.2.4", true)]
        [InlineData("1.2", false)]
        public void CheckVersionLatestComparesPartByPart(string dockVersion, bool latest)
        {
            string dir = Package.NewDir();
            File.WriteAllText(dir + "dock.txt", "Dock FW Ver " + dockVersion + "\n");
            // The verify entry copies dock.txt to version.txt with cp, so check_file ends up
            // holding the version line written above.
            var task = new Task(false)
            {
                updated_tips = dir + "updated_tips.txt",
                update_firms = new Dictionary<string, FirmwareModel>
                {
                    ["verify"] = new FirmwareModel { tool = "cp", parameters = "{0}" + dir + "dock.txt " + dir + "version.txt", check_file = dir + "version.txt", pass_value = "1.2.4" },
                },
            };
            Assert.Equal(latest, task.check_version_latest());
            // updated_tips is written exactly when the dock is found latest.
            Assert.Equal(latest, File.Exists(task.updated_tips));
        }

        [Fact]
        public void CheckResultMatchesAnyLineIgnoringCase()
        {
            string dir = Package.NewDir();
            var firm = new FirmwareModel { check_file = dir + "result.txt", pass_value = "Pass" };
            var task = new Task(true);
            // The result file does not exist yet, so the check fails with 1.
            Assert.Equal(1, task.check_result(firm));
            // The blank line makes the check scan past an empty line; FAIL fails, while PASS
            // matches pass_value Pass regardless of case inside the line "result: PASS".
            File.WriteAllText(firm.check_file, "flashing\n\nresult: FAIL\n");
            Assert.Equal(1, task.check_result(firm));
            File.WriteAllText(firm.check_file, "flashing\n\nresult: PASS\n");
            Assert.Equal(0, task.check_result(firm));
        }

        [Fact]
        public void CallProcessReadsAToolsOutputToItsEnd()
        {
            // Task here is FirmwareUpdateTool.Task, so the framework type is named in full.
            // Running the call on it lets the 10 second Wait fail the test, rather than hang it,
            // if call_process stops reading seq's roughly 1.3 MB of output.
            var call = System.Threading.Tasks.Task.Run(() => new Task(true).call_process("seq", "200000"));
            Assert.True(call.Wait(10000));
            Assert.Equal(0, call.Result);
        }

        [Fact]
        public void LoopTaskRunsNoVerifyAfterAFailedUpdateCheck()
        {
            string dir = Package.NewDir();
            // The update tool, true, exits 0 but never writes result.txt, so its check fails;
            // loop_task must return 1 and skip verify, whose touch would have created the verified
            // file.
            var task = new Task(false)
            {
                update_firms = new Dictionary<string, FirmwareModel>
                {
                    ["update"] = new FirmwareModel { tool = "true", parameters = "{0}", check_file = dir + "result.txt", pass_value = "PASS" },
                    ["verify"] = new FirmwareModel { tool = "touch", parameters = dir + "verified{0}", check_file = dir + "verified", pass_value = "" },
                },
            };
            Assert.Equal(1, task.loop_task());
            Assert.False(File.Exists(dir + "verified"));
        }
    }
}
