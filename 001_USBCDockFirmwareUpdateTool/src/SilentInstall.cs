/*
 * Runs the configured firmware update packages without any window and returns a numeric result.
 * update_fw_entry deletes the previous log file and loads the tool config when the config file
 * exists in the application base directory. get_fw_info then turns the numbered target sections
 * into listFWInfos, and update_fw runs those packages in order through RunBat, stopping at the
 * first nonzero exit code. Each package's check-target output is copied into the log. The result
 * is 0 on success or when nothing was run, the failing tool's exit code, or -1 for a missing tool
 * or any exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using USB_C_Dock_Firmware_Update_tool;

namespace USB_C_Dock_Firmware_Update_Tool
{
    public class SilentInstall
    {
        /// <summary>
        /// Paths are built by plain string concatenation onto this value, so a package's Path must
        /// end with its own separator before UpdateToolName is appended.
        /// </summary>
        string strBasePath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
        bool TipsResult { get; set; }
        /// <summary>
        /// Filled by get_fw_info and then consumed by update_fw, in that order.
        /// </summary>
        List<FirmwareInfo> listFWInfos { get; set; } = new List<FirmwareInfo>();
        /// <summary>
        /// Set by update_fw_entry before get_fw_info runs, because get_fw_info reads TargetCount
        /// from it.
        /// </summary>
        ToolConfig tc { get; set; }
        NLog.Logger loger { get; set; } = NLog.LogManager.GetCurrentClassLogger();
        public int update_fw_entry()
        {
            int ret_result = 0;
            try
            {
                // Removes the previous run's log file first, so the log holds only this run.
                string file_path = NLogHelp.GetTargetFilename("logfile");
                if (!String.IsNullOrWhiteSpace(file_path) && File.Exists(file_path))
                {
                    File.Delete(file_path);
                }
                loger.Info("Silent install process start.");
                string strPathConfig = strBasePath + Utils.ConfigFileName;
                // When the config file is missing, nothing is run and the method still returns 0.
                if (File.Exists(strPathConfig))
                {
                    tc = Utils.GetToolConfig();
                    bool isSucceed =get_fw_info();
                    // When no valid package is found, the method returns 0 without running
                    // anything.
                    if (isSucceed)
                    {
                        ret_result = this.update_fw();
                    }
                }
                else
                {
                    loger.Error(String.Format("Not found file {0}", strPathConfig));
                }
            }
            catch(Exception ex)
            {
                // Any exception ends the run with -1, including a FormatException from a
                // non-numeric wait time in get_fw_info.
                ret_result = -1;
                loger.Error(String.Format("Exception:{0}", ex.Message));
            }
            loger.Info("Silent install process end.");
            return ret_result;
        }
        private bool get_fw_info()
        {
            loger.Info(String.Format("fw count:{0}.", tc.TargetCount));
            if (tc.TargetCount <= 0)
            {
                loger.Error("Not found any fw,skip to update fw.");
                return false;
            }
            string strPathConfig = strBasePath + Utils.ConfigFileName;
            // Sections are numbered from 1. For example, a TargetCount of 3 reads the section name
            // followed by 1, 2 and 3.
            for (int i = 1; i <= tc.TargetCount; i++)
            {
                string TargetSerial = Utils.DefualtTargetSecton + i;
                FirmwareInfo fwInfo = new FirmwareInfo();
                fwInfo.DisplayName = Utils.ReadString(TargetSerial, Utils.DisplayNameKey, strPathConfig);
                fwInfo.CheckTarget = Utils.ReadString(TargetSerial, Utils.ResultCheckTargetKey, strPathConfig);
                fwInfo.Path = Utils.ReadString(TargetSerial, Utils.TargetPathKey, strPathConfig);
                fwInfo.Version = Utils.ReadString(TargetSerial, Utils.DisplayVersionKey, strPathConfig);
                fwInfo.Parameter = Utils.ReadString(TargetSerial, Utils.TargetParameterKey, strPathConfig);
                fwInfo.TipsBeforeStart = Utils.ReadString(TargetSerial, Utils.TipsBeforeStartKey, strPathConfig);
                string tiemSpanAfterExecution = Utils.ReadString(TargetSerial, Utils.TiemSpanAfterExecutionKey, strPathConfig);
                // An empty value means no wait. A non-numeric value throws, and update_fw_entry
                // turns that into -1.
                fwInfo.TiemSpanAfterExecution = string.IsNullOrEmpty(tiemSpanAfterExecution) ? 0 : Convert.ToInt32(tiemSpanAfterExecution);
                fwInfo.UpdateErrorTips = Utils.ReadString(TargetSerial, Utils.UpdateErrorTipsKey, strPathConfig);
                fwInfo.UpdateOKTips = Utils.ReadString(TargetSerial, Utils.UpdateOKTipsKey, strPathConfig);
                fwInfo.ResultCheckContent = Utils.ReadString(TargetSerial, Utils.ResultCheckContentKey, strPathConfig);
                fwInfo.UpdateToolName = Utils.ReadString(TargetSerial, Utils.UpdateToolNameKey, strPathConfig);
                fwInfo.IsChioce = true;
                fwInfo.UpdateStatus = 0;
                // Sections without a display name are skipped, so the valid count can be lower
                // than TargetCount.
                if (!string.IsNullOrEmpty(fwInfo.DisplayName))
                {
                    this.listFWInfos.Add(fwInfo);
                }
            }
            loger.Info(String.Format("Valid FW count:{0}", this.listFWInfos.Count));
            return this.listFWInfos.Count>0;
        }
        private int update_fw()
        {
            int ret_result = 0;
            int update_sus_count = 0;
            foreach (FirmwareInfo fw in this.listFWInfos)
            {
                // ret_result keeps only the latest exit code, and the loop stops on the first
                // nonzero one.
                ret_result=this.RunBat(fw);
                // CheckTarget is used as written here and is not joined to strBasePath, so a
                // relative value resolves against the process's current directory.
                if (File.Exists(fw.CheckTarget))
                {
                    loger.Info(String.Format("FW {0} execute log:", fw.DisplayName));
                    loger.Info(String.Format("{0}",File.ReadAllText(fw.CheckTarget)));
                    // For a .txt check file, a sibling .log file with the same name is also
                    // logged. For example, result.txt also brings in result.log.
                    if (string.Compare(Path.GetExtension(fw.CheckTarget), ".txt", true) == 0)
                    {
                        string checkTarget = fw.CheckTarget;
                        checkTarget = Path.ChangeExtension(checkTarget, ".log");
                        if (File.Exists(checkTarget))
                        {
                            loger.Info(String.Format("{0}.", File.ReadAllText(checkTarget)));
                        }
                    }
                }
                if (ret_result != 0)
                {
                    loger.Error(String.Format("Failed to update FW {0},return code:{1}", fw.DisplayName, ret_result));
                    // Packages after a failure are never run, so they count as failed in the
                    // summary below.
                    break;
                }
                else
                {
                    update_sus_count++;
                    loger.Info(String.Format("Update fw {0} to {1} succeed.", fw.DisplayName, fw.Version));
                }
            }
            // For example, if the second of three packages fails, this logs succeed 1 and failed
            // 2.
            loger.Info(String.Format("FW update succeed {0},failed {1}.", update_sus_count, listFWInfos.Count- update_sus_count));
            if (ret_result == 0)
            {
                loger.Info("Final result Pass");
            }
            else
            {
                loger.Info("Final result Fail");
            }
            return ret_result;
        }
        /// <summary>
        /// Runs the package's update tool hidden from its own folder and waits for it to exit. It
        /// returns the tool's exit code, or -1 when the tool file is missing.
        /// </summary>
        private int RunBat(FirmwareInfo fw)
        {
            int ret_result = 0;
            if (File.Exists(this.strBasePath + fw.Path + fw.UpdateToolName))
            {
                using (Process process = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.FileName = this.strBasePath + fw.Path + fw.UpdateToolName;
                    process.StartInfo.WorkingDirectory = this.strBasePath + fw.Path;
                    // " /s" is always appended. For example, Parameter "-x" becomes "-x /s", and
                    // an empty Parameter gives " /s".
                    process.StartInfo.Arguments = fw.Parameter + " /s";
                    process.Start();
                    process.WaitForExit();
                    loger.Info(String.Format("FileName:{0}.", process.StartInfo.FileName));
                    loger.Info(String.Format("arguments:{0}.", process.StartInfo.Arguments));
                    loger.Info(String.Format("ExitCode:{0}.", process.ExitCode));
                    int errCode = process.ExitCode;
                    process.Close();
                    if (errCode == 0)
                    {
                        // The configured pause happens only after a zero exit code. For example, a
                        // value of 5 sleeps for 5000 ms.
                        Thread.Sleep(fw.TiemSpanAfterExecution * 1000);
                    }
                    ret_result = errCode;
                }
            }
            else
            {
                // The logged path leaves out the base directory.
                loger.Error(string.Format("Not found file {0}", fw.Path + fw.UpdateToolName));
                return -1;
            }
            return ret_result;
        }
    }
}
