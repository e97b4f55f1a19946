/*
 * Entry point that prepares logging, hides the console window, runs one firmware update task and
 * reports its code. The program name is stored in NLog's global context before the log file name
 * is rendered, and the previous log file is removed. The task is built silent when /S or /s is
 * passed. Whether the task returns or throws, the code is written to update.txt and returned as
 * the exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NLog;

namespace FirmwareUpdateTool
{
    internal class Program
    {
        /// <summary>
        /// Show-window commands for ShowWindowAsync; only SW_HIDE is used below.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_MIN = 2;
        private const int SW_MAXIMIZE = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_SHOW = 5;
        private const int SW_MINIMIZE = 6;
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "IsZoomed")]
        private static extern bool IsZoomed(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpszClass, string lpszWindow);

        private static int Main(string[] args)
        {
            int result = 0;
            try
            {
                string programName = Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);
                // Set before the log file name is rendered, so a file name layout using this value
                // resolves.
                GlobalDiagnosticsContext.Set("Program_Name", programName);
                string logFile = NLogHelp.GetTargetFilename("logfile");
                // Deleting the old log file means each run starts with a fresh log.
                if (!string.IsNullOrWhiteSpace(logFile) && File.Exists(logFile))
                {
                    File.Delete(logFile);
                }
                IntPtr handle = FindWindow(null, Process.GetCurrentProcess().MainWindowTitle);
                // The window is found by its own title and hidden only when it is not minimized.
                if (handle != IntPtr.Zero && !IsIconic(handle))
                {
                    ShowWindowAsync(handle, SW_HIDE);
                }
                LogManager.GetCurrentClassLogger().Info(string.Format("Console title:{0}", Process.GetCurrentProcess().MainWindowTitle));
                Task task = new Task(args.Contains("/S") || args.Contains("/s"));
                result = task.task_entry(args);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(string.Format("Exception:{0}.", e.Message));
                // Any exception from setup or the task becomes exit code -1, separate from the
                // task's 0 and 1.
                result = -1;
            }
            // Runs after success and after a caught exception alike, so update.txt holds the same
            // code Main returns.
            Task.write_result(result);
            LogManager.GetCurrentClassLogger().Info("Program End.");
            return result;
        }
    }
}
