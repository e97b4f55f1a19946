/*
 * Runs a firmware update in two configured steps, update and verify, each an external tool whose
 * result is judged from a file it leaves behind. load must succeed first, since
 * check_version_latest and loop_task index update_firms by those two keys. task_entry first runs
 * the verify tool to read the installed version and stops with 0 if it is not older than the
 * configured one. Otherwise loop_task runs the update tool, checks its file, waits, then runs and
 * checks verify. Codes are 0 for success or already current and 1 for a failed load or check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using NLog;

namespace FirmwareUpdateTool
{
    public class Task
    {
        /// <summary>
        /// Relative path, so it lands in the working directory; it holds a note only when the
        /// version check decides to skip.
        /// </summary>
        public string updated_tips { get; set; } = "updated_tips.txt";

        /// <summary>
        /// Substituted for {0} in every tool's parameters: 2 in silent mode, empty otherwise.
        /// </summary>
        public string update_method { get; set; } = "";

        /// <summary>
        /// Set from the verify tool's version file by check_version_latest.
        /// </summary>
        public string dock_version { get; set; } = "";

        public Logger _log { get; set; } = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Config keyed by step name; load accepts it only with both update and verify entries.
        /// </summary>
        public Dictionary<string, FirmwareModel> update_firms { get; set; }

        public Task(bool silent)
        {
            update_method = silent ? "2" : "";
        }

        /// <summary>
        /// Codes: 1 when the configuration cannot be loaded, 0 when the version is already current,
        /// otherwise loop_task's code.
        /// </summary>
        public int task_entry(string[] args)
        {
            if (!load())
            {
                return 1;
            }
            if (check_version_latest())
            {
                return 0;
            }
            return loop_task();
        }

        public static void write_result(int result)
        {
            // Relative path: update.txt is written to the current working directory and replaced
            // each run.
            File.WriteAllText("update.txt", result.ToString());
        }

        public bool load()
        {
            bool loaded = false;
            // The configuration sits beside the executable with a .json extension, e.g. tool.exe
            // reads tool.json.
            string configFile = Path.ChangeExtension(System.Windows.Forms.Application.ExecutablePath, ".json");
            _log.Info(string.Format("Load configure file {0} start.", configFile));
            if (File.Exists(configFile))
            {
                update_firms = SmartConfigure.deserializ<Dictionary<string, FirmwareModel>>(configFile);
                _log.Info(string.Format("Reading configure:{0}.", JsonConvert.SerializeObject(update_firms)));
                // A null result or a missing update or verify entry counts as a format error.
                if (update_firms != null && update_firms.ContainsKey("update") && update_firms.ContainsKey("verify"))
                {
                    loaded = true;
                }
                else
                {
                    _log.Error("Configure file format error!");
                }
            }
            else
            {
                _log.Error(string.Format("Not found file {0}.", configFile));
            }
            _log.Info("Load configure file end.");
            return loaded;
        }

        public int loop_task()
        {
            int result = 0;
            _log.Info("Call update firmware task.");
            // The update tool's exit code is ignored; success is judged only from its check file,
            // which is deleted first so a file left from an earlier run is not read as this one's.
            if (File.Exists(update_firms["update"].check_file))
            {
                File.Delete(update_firms["update"].check_file);
            }
            call_process(update_firms["update"].tool, string.Format(update_firms["update"].parameters, update_method));
            result = check_result(update_firms["update"]);
            _log.Info("update firmware task end.");
            if (result == 0)
            {
                // Waits time_span_seconds after the update, e.g. 30 gives 30000 ms, before
                // verifying.
                Thread.Sleep(update_firms["update"].time_span_seconds * 1000);
                _log.Info("Call verify firmware task.");
                call_process(update_firms["verify"].tool, string.Format(update_firms["verify"].parameters, update_method));
                // After the verify tool exits, a second wait of the verify step's seconds passes
                // before its file is checked.
                Thread.Sleep(update_firms["verify"].time_span_seconds * 1000);
                result = check_result(update_firms["verify"]);
                _log.Info("verify firmware task end.");
            }
            return result;
        }

        public int call_process(string tool, string parameters)
        {
            // Starts the tool without a shell or window, waits for it to exit and returns its exit
            // code, which the callers here do not use.
            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.Arguments = parameters;
            // Standard output is redirected and read to its end before waiting, so a tool that
            // writes a lot does not block before exiting.
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = tool;
            process.Start();
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            _log.Info(string.Format("FileName:{0}.", process.StartInfo.FileName));
            _log.Info(string.Format("arguments:{0}.", process.StartInfo.Arguments));
            _log.Info(string.Format("ExitCode:{0}.", process.ExitCode));
            int exitCode = process.ExitCode;
            process.Close();
            return exitCode;
        }

        public bool check_version_latest()
        {
            bool latest = false;
            _log.Info("Check version latest.");
            // A version file left from an earlier run is deleted, so only this call's output is read.
            if (File.Exists(update_firms["verify"].check_file))
            {
                File.Delete(update_firms["verify"].check_file);
            }
            call_process(update_firms["verify"].tool, string.Format(update_firms["verify"].parameters, update_method));
            // Without a version file the step is treated as not current, so the update runs.
            if (!File.Exists(update_firms["verify"].check_file))
            {
                _log.Error(string.Format("Not found dock version file {0}.", update_firms["verify"].check_file));
                return false;
            }
            _log.Info("Check latest version start.");
            // Removed before each check so a note from an earlier run does not suggest a skip.
            if (File.Exists(updated_tips))
            {
                File.Delete(updated_tips);
            }
            using (StreamReader reader = new StreamReader(update_firms["verify"].check_file))
            {
                string line = "";
                while ((line = reader.ReadLine()) != null)
                {
                    // The first line containing VER in any case supplies the version: Dock Ver
                    // 1.2.3 gives 1.2.3.
                    int index = line.ToUpper().IndexOf("VER");
                    if (index >= 0)
                    {
                        dock_version = line.Substring(index + 3).Trim();
                        break;
                    }
                }
            }
            _log.Info(string.Format("Current version:{0}.", dock_version));
            _log.Info(string.Format("File version:{0}", update_firms["verify"].pass_value));
            string[] currentParts = dock_version.Split(new char[] { '.' });
            string[] passParts = update_firms["verify"].pass_value.Split(new char[] { '.' });
            // Versions with different part counts are never called current, e.g. 1.2 against
            // 1.2.0.
            if (passParts.Length == currentParts.Length)
            {
                // Walks parts left to right; equal parts keep latest true and the first differing
                // part decides by number. Pass 1.2.3 against 1.3.0 is current (2 < 3), against
                // 1.1.9 it is not; identical versions are current.
                for (int i = 0; i < passParts.Length; i++)
                {
                    if (passParts[i] == currentParts[i])
                    {
                        latest = true;
                    }
                    else
                    {
                        // Non-numeric parts make Convert.ToInt32 throw, which ends in Main's catch
                        // as -1.
                        latest = Convert.ToInt32(passParts[i]) < Convert.ToInt32(currentParts[i]);
                        break;
                    }
                }
            }
            if (latest)
            {
                File.WriteAllText(updated_tips, string.Format("It's the latest version v{0},Skip", dock_version));
            }
            _log.Info("{0}.", latest ? "Current version is latest" : "Current version is not latest");
            _log.Info("Check version latest end.");
            return latest;
        }

        public int check_result(FirmwareModel firm)
        {
            // A missing check file fails the step with 1.
            if (!File.Exists(firm.check_file))
            {
                _log.Error(string.Format("Not found check file {0}.", firm.check_file));
                return 1;
            }
            int result = 1;
            using (StreamReader reader = new StreamReader(firm.check_file))
            {
                string line = "";
                // Any non-blank line containing pass_value, ignoring case, passes with 0; lines
                // after the first match are not read.
                while ((line = reader.ReadLine()) != null)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        _log.Info(string.Format("Check file content:{0}.", line));
                        if (line.ToUpper().IndexOf(firm.pass_value.ToUpper()) >= 0)
                        {
                            result = 0;
                            break;
                        }
                    }
                }
            }
            if (result == 0)
            {
                _log.Info("Check result OK.");
            }
            else
            {
                _log.Info("Check result NG.");
            }
            return result;
        }
    }
}
