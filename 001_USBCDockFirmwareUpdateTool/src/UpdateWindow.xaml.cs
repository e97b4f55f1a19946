/*
 * WPF window that lists the configured firmware packages and runs the selected ones on a
 * background thread. Window_Loaded reads the config and binds listFWInfos to the list box. The
 * Start button launches UpdateDrive, which handles each chosen package in turn: it shows the
 * package's pre-start tips, runs its tool through RunBat, verifies the result file with
 * CheckUpdate, records success text through GetFWUpdatedTips and copies the tool's output into the
 * log. IsUpdate is shared between the UI thread and the worker, and clearing it, on Close or on a
 * failure, stops the loop before the next package. All messages go through ShowMsg, which blocks
 * the worker until the user dismisses each dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

using USB_C_Dock_Firmware_Update_Tool;



namespace USB_C_Dock_Firmware_Update_tool
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : Window
    {
        /// <summary>
        /// Set in InitUpadeWindow; every package, tips and check path is concatenated onto it.
        /// </summary>
        private string strBasePath;
        private List<FirmwareInfo> listFWInfos;
        private Thread thrUpdate;
        /// <summary>
        /// Shared stop flag. The worker sets it, and Close or a failed package clears it so the
        /// loop ends before the next package.
        /// </summary>
        private bool IsUpdate;
        private VMUdpdateWindow _vMUdpdateWindow;
        private bool TipsResult;
        private ToolConfig tc;
        /// <summary>
        /// A relative folder, so it resolves against the process's current directory, not
        /// strBasePath.
        /// </summary>
        public string update_tips_directory { get; set; } = ".\\Language";
        public string update_ok_tips { get; set; } = "update_ok_tips.txt";
        /// <summary>
        /// This is the only file name that InitMessage leaves without a folder prefix;
        /// GetFWUpdatedTips joins it to each package's own folder.
        /// </summary>
        public string fw_updated_tips { get; set; } = "updated_tips.txt";
        public string update_note_tail { get; set; } = "Note_tail.txt";
        public string update_note_header { get; set; } = "Note_header.txt";
        public NLog.Logger loger { get; set; } = NLog.LogManager.GetCurrentClassLogger();
        public string loger_file_path = "";
        /// <summary>
        /// InitMessage runs here, before Window_Loaded, so the tips paths are already prefixed when
        /// an update starts.
        /// </summary>
        public UpdateWindow()
        {
           
            InitializeComponent();
            
            
            InitMessage();
        }

        /// <summary>
        /// 消息初始化
        /// </summary>
        public void InitMessage()
        {
            try
            {
                string program_name = System.IO.Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);
                // Set before the log file name is rendered, so a file-name layout that reads this
                // value picks it up.
                NLog.GlobalDiagnosticsContext.Set("Program_Name", program_name);
                loger_file_path = NLogHelp.GetTargetFilename("logfile");
                // If no path was found, File.Exists returns false for null or empty, and nothing
                // is deleted.
                if (File.Exists(loger_file_path))
                {
                    File.Delete(loger_file_path);
                }
                if (!Directory.Exists(update_tips_directory))
                {
                    loger.Info(String.Format("Create update tips directory:{0}", update_tips_directory));
                    Directory.CreateDirectory(update_tips_directory);
                }

                update_ok_tips = update_tips_directory + "\\" + update_ok_tips;
                update_note_tail = update_tips_directory + "\\" + update_note_tail;
                update_note_header = update_tips_directory + "\\" + update_note_header;
                // GetFWUpdatedTips only appends to this file, so it is cleared here so that the
                // list starts empty.
                if (File.Exists(update_ok_tips))
                {
                    loger.Info(String.Format("Delete update ok tips file {0}.", update_ok_tips));
                    File.Delete(update_ok_tips);
                }
                
            }
            catch(Exception ex)
            {
                // Errors are only logged, and the window still opens.
                loger.Error(String.Format("Exception:{0}.",ex.Message));
            }
        }
        /// <summary>
        /// 固件升级窗口初始化
        /// </summary>
        private void InitUpadeWindow()
        {
            // Must be set before GetConfigInfo, because the config path is built from it.
            this.strBasePath = AppDomain.CurrentDomain.BaseDirectory;
            this.GetConfigInfo();
            this.IsUpdate = false;
            this._vMUdpdateWindow = new VMUdpdateWindow();
            base.DataContext = this._vMUdpdateWindow;
            this._vMUdpdateWindow.BtnStart_IsEnabled = true;
            // Cleared first so that the list box drops its old source before taking the newly
            // built list. If the config file was missing, listFWInfos is still null here.
            this.listbox_drive.ItemsSource = null;
            this.listbox_drive.ItemsSource = this.listFWInfos;
        }
        /// <summary>
        /// 获取固件升级配置信息
        /// </summary>
        private void GetFWInfo()
        {
            // Always replaced with a new list. When TargetCount is zero or less, it stays empty
            // and the select-all box is left unchanged.
            this.listFWInfos = new List<FirmwareInfo>();
            if (this.tc.TargetCount > 0)
            {
                // Every entry starts selected (IsChioce is true), so the select-all box starts
                // checked to match.
                this.cb_allCheck.IsChecked = true;
                string strPathConfig = this.strBasePath + Utils.ConfigFileName;
                for (int i = 1; i <= this.tc.TargetCount; i++)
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
                    // An empty value means no wait. A non-numeric value throws, and nothing in
                    // this method catches it.
                    fwInfo.TiemSpanAfterExecution = string.IsNullOrEmpty(tiemSpanAfterExecution) ? 0 : Convert.ToInt32(tiemSpanAfterExecution);
                    fwInfo.UpdateErrorTips = Utils.ReadString(TargetSerial, Utils.UpdateErrorTipsKey, strPathConfig);
                    fwInfo.UpdateOKTips = Utils.ReadString(TargetSerial, Utils.UpdateOKTipsKey, strPathConfig);
                    fwInfo.ResultCheckContent = Utils.ReadString(TargetSerial, Utils.ResultCheckContentKey, strPathConfig);
                    fwInfo.UpdateToolName = Utils.ReadString(TargetSerial, Utils.UpdateToolNameKey, strPathConfig);
                    fwInfo.IsChioce = true;
                    fwInfo.UpdateStatus = 0;
                    if (!string.IsNullOrEmpty(fwInfo.DisplayName))
                    {
                        this.listFWInfos.Add(fwInfo);
                    }
                }
            }
        }
        /// <summary>
        /// 获取固件整体升级配置信息
        /// </summary>
        private void GetConfigInfo()
        {
            string strPathConfig = this.strBasePath + Utils.ConfigFileName;
            if (File.Exists(strPathConfig))
            {
                this.tc =Utils.GetToolConfig();
                this.GetFWInfo();
                // Returns here so that the window is closed only when the config file is missing.
                return;
            }
            ShowMsg(string.Format(Utils.strNoFindFileErrorMsg, strPathConfig));
            base.Close();
        }
        /// <summary>
        /// 关闭按钮
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            if (this.thrUpdate != null && this.thrUpdate.IsAlive)
            {
                // Clearing the flag does not stop a tool that is already running. The worker only
                // sees the change before its next package.
                this.IsUpdate = false;
            }
            base.Close();
        }
        /// <summary>
        /// 启动按钮
        /// </summary>
        private void btn_start_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until UpdateDrive re-enables it at its end.
            this._vMUdpdateWindow.BtnStart_IsEnabled = false;
            this.thrUpdate = new Thread(new ThreadStart(UpdateDrive));
            this.thrUpdate.SetApartmentState(ApartmentState.STA);
            this.thrUpdate.Start();

        }
        ///<summary>
        ///固件升级线程跑法
        ///</summary>
        private void UpdateDrive()
        {
            // Null when the config file was missing at load.
            if (this.listFWInfos == null)
            {
                return;
            }
            this.IsUpdate = true;
            // passed holds only the outcome of the last package that ran, so the final result is
            // Pass only when the last package run succeeded and Close did not stop the run. It
            // stays false when nothing is selected.
            bool passed = false;
            // Clears the log file so that it describes this run only.
            if (File.Exists(loger_file_path))
            {
                File.Delete(loger_file_path);
            }
                foreach (FirmwareInfo fw in this.listFWInfos)
            {
                if (!this.IsUpdate)
                {
                    passed = false;
                    break;
                }
                // Status values set below: 1 means running, 2 means verified by its check file, 3
                // means failed, and 4 means the tool succeeded with no check file. Entries at 2
                // are skipped, so running again retries only failed, unchecked or new ones.
                if (fw.IsChioce&& fw.UpdateStatus != 1 && fw.UpdateStatus != 2)
                {
                    // Blocks until the dialog is dismissed, because ShowMsg is synchronous.
                    this.ShowTips(fw.TipsBeforeStart);
                    fw.UpdateStatus = 1;
                    if (this.RunBat(fw))
                    {
                        if (!string.IsNullOrEmpty(fw.CheckTarget))
                        {
                            // Unlike RunBat's tool path, the check file path does not include
                            // fw.Path.
                            if (this.CheckUpdate(this.strBasePath + fw.CheckTarget, fw.ResultCheckContent))
                            {
                                fw.UpdateStatus = 2;
                                passed = true;
                                this.GetFWUpdatedTips(fw);
                            }
                            else
                            {
                                fw.UpdateStatus = 3;
                                passed = false;
                                // Ends the run so that no later package starts after a failed
                                // check.
                                this.IsUpdate = false;
                            }
                        }
                        else
                        {
                            // Success here rests on the exit code alone, and no success line is
                            // added to the tips file.
                            fw.UpdateStatus = 4;
                            passed = true;
                        }
                    }
                    else
                    {
                        fw.UpdateStatus = 3;
                        passed = false;
                        this.IsUpdate = false;
                    }
                    // Runs for every attempted package, whatever the outcome, so failed runs are
                    // logged too.
                    BackupFWUpdateLogs(fw);
                    if (!passed)
                    {
                        this.ShowTips(fw.UpdateErrorTips);
                    }
                }
            }
            // passed also stays false when every chosen entry is already at status 2, which gives
            // Fail with nothing run.
            if (passed)
            {
                string message=  GetFWUpdatedOKTips();
                if (String.IsNullOrWhiteSpace(message))
                {
                    // Used when the header, success list and tail files are all missing or blank.
                    message = "All firmware update OK.";
                }

                loger.Info("FW update succeed");
                loger.Info("Final result Pass");
                this.ShowMsg(message);
                // Close must run on the UI thread, so it is dispatched from the worker.
                base.Dispatcher.Invoke(delegate
                {
                    base.Close();   
                });
            }
            else
            {
                loger.Info("Final result Fail");
            }
            // Runs on the worker thread and re-enables Start for a retry after a failure.
            this._vMUdpdateWindow.BtnStart_IsEnabled = true;
        }
        /// <summary>
        /// 运行过程中的提示信息
        /// </summary>
        public void ShowTips(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                string fullPath = this.strBasePath + path;
                if (File.Exists(fullPath))
                {
                    string content = File.ReadAllText(fullPath);
                    if (!string.IsNullOrEmpty(content))
                    {
                        this.ShowMsg(content);
                    }
                }
            }
        }
        /// <summary>
        /// Appends one success line to the collected tips file. It uses the package's own
        /// updated_tips.txt when that file exists, or else "Name:Version". For example, "Hub" at
        /// "1.2" gives "   --Hub:1.2" plus a newline.
        /// </summary>
        public void GetFWUpdatedTips(FirmwareInfo fw)
        {
            string update_ok_tips_tmp = strBasePath + fw.Path + fw_updated_tips;
            if (File.Exists(update_ok_tips_tmp))
            {
                string update_done_tips = File.ReadAllText(update_ok_tips_tmp);
                loger.Info(String.Format("{0}", update_done_tips));
                File.AppendAllText(this.update_ok_tips, String.Format("   --{0}\n", update_done_tips));
            }
            else
            {
                loger.Info(String.Format("Update fw {0} to {1} succeed.", fw.DisplayName, fw.Version));
                File.AppendAllText(this.update_ok_tips, String.Format("   --{0}:{1}\n", fw.DisplayName, fw.Version));
            }
        }

        /// <summary>
        /// Always logs a header line. The check file's text and any sibling .log for a .txt check
        /// file are logged only if those files exist.
        /// </summary>
        public void BackupFWUpdateLogs(FirmwareInfo fw)
        {
                loger.Info(String.Format("FW {0} execute log:",fw.DisplayName));
                if (File.Exists(this.strBasePath + fw.CheckTarget))
                {
                    loger.Info(String.Format("{0}",File.ReadAllText(this.strBasePath + fw.CheckTarget)));
                if (string.Compare(System.IO.Path.GetExtension(fw.CheckTarget), ".txt", true) == 0)
                {
                    string checkTarget = this.strBasePath + fw.CheckTarget;
                    checkTarget = System.IO.Path.ChangeExtension(checkTarget, ".log");
                    if (File.Exists(checkTarget))
                    {
                        loger.Info(String.Format("{0}.",File.ReadAllText(checkTarget)));
                    }
                }
            }
        }

        /// <summary>
        /// Joins the header, the collected success lines and the tail, each followed by a newline.
        /// Missing files are skipped, and if all are missing the result is empty.
        /// </summary>
        private string GetFWUpdatedOKTips()
        {
            string ret = "";
            if (File.Exists(update_note_header))
            {
                ret+=File.ReadAllText(update_note_header)+"\n";
            }
            if (File.Exists(update_ok_tips))
            {
                ret += File.ReadAllText(update_ok_tips)+"\n";
            }
            if (File.Exists(this.update_note_tail))
            {
                ret += File.ReadAllText(update_note_tail)+"\n";
            }
            return ret;
        }

        ///<summary>
        ///运行固件升级批处理
        ///</summary>
        private bool RunBat(FirmwareInfo fw)
        {
            bool result;
            if (File.Exists(this.strBasePath + fw.Path + fw.UpdateToolName))
            {
                using (Process process = new Process())
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.FileName = this.strBasePath + fw.Path + fw.UpdateToolName;
                    process.StartInfo.WorkingDirectory = this.strBasePath + fw.Path;
                    // Format fills a {0} placeholder with an empty string. For example, "-f {0}"
                    // becomes "-f ". Unlike the silent path, no " /s" is added.
                    process.StartInfo.Arguments = string.Format(fw.Parameter, "");
                    process.Start();
                    process.WaitForExit();
                    loger.Info(String.Format("FileName:{0}.", process.StartInfo.FileName));
                    loger.Info(String.Format("arguments:{0}.", process.StartInfo.Arguments));
                    loger.Info(String.Format("ExitCode:{0}.", process.ExitCode));
                    result = process.ExitCode == 0;
                    process.Close();
                    if (result)
                    {
                        // Waits the configured number of seconds only after success. For example,
                        // 5 gives 5000 ms.
                        Thread.Sleep(fw.TiemSpanAfterExecution * 1000);
                    }
                }
            }
            else
            {
                this.ShowMsg(string.Format(Utils.strNoFindFileErrorMsg, fw.Path+ fw.UpdateToolName));
                return false;
            }
            return result;
        }

        ///<summary>
        ///固件升级成功检测条件1：
        ///配置文件中指定的文件中的指定内容
        ///</summary>
        ///<param name="file">固件升级成功检测条件1：
        ///配置文件中指定的文件</param>
        ///<param name="checkSign">固件升级成功检测条件1：
        ///文件中指定的内容</param>
        private bool CheckUpdate(string file, string checkSign)
        {
            if (File.Exists(file))
            {
                string text = File.ReadAllText(file);
                if (string.Compare(text.Trim(), checkSign, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitUpadeWindow();
        }
        private bool CkeckUpdateFW(string checkName)
        {
            // Gives true when at least one running process has that name. GetProcessesByName
            // expects the name without its extension.
            return !string.IsNullOrEmpty(checkName) && Process.GetProcessesByName(checkName).Length != 0;
        }


        /// <summary>
        /// 显示提示信息
        /// </summary>
        public void ShowMsg(string msg)
        {
            App.Current.Dispatcher.Invoke(delegate
             {
                 ErrorMsgWindow errorMsgWindow = new ErrorMsgWindow();
                 errorMsgWindow.txt_msg.Text = msg;
                 errorMsgWindow.ShowDialog();
                 this.TipsResult = errorMsgWindow.DialogResult.Value;
             });

        }

        /// <summary>
        /// Copies the box's state to every package, so unchecking it deselects all of them for the
        /// next run.
        /// </summary>
        private void cb_allCheck_Click(object sender, RoutedEventArgs e)
        {
            if (this.listFWInfos != null)
            {
                foreach (FirmwareInfo fw in this.listFWInfos)
                {
                    fw.IsChioce = this.cb_allCheck.IsChecked.Value;
                }
            }
        }
    }
}
