/*
 * Reads settings from Config.ini in the application's base directory through the Win32
 * private-profile functions. GetToolConfig collects the Config section values, and LoadResource
 * uses its AppResourcePath to replace the application's first merged resource dictionary.
 * ReadSections and ReadString are the low-level readers. ShowErrorMsg shows a modal error window
 * on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace USB_C_Dock_Firmware_Update_tool
{
    public static class Utils
    {
        #region Static member variable


        public const string ConfigSection = "Config";
        public const string DefualtTargetSecton = "target";
        public const string TargetCountKey = "TargetCount";
        public const string TipsAfterAllUpdatedKey = "TipsAfterAllUpdated";
        public const string AppResourcePathKey = "AppResourcePath";
        public const string ConfigFileName = "Config.ini";
        public const string DisplayNameKey = "DisplayName";
        public const string DisplayVersionKey = "DisplayVersion";
        public const string TargetPathKey = "TargetPath";
        public const string UpdateToolNameKey = "UpdateToolName";
        public const string TargetParameterKey = "TargetParameter";
        public const string TipsBeforeStartKey = "TipsBeforeStart";
        public const string TiemSpanAfterExecutionKey = "TiemSpanAfterExecution";
        public const string ResultCheckTargetKey = "ResultCheckTarget";
        public const string ResultCheckContentKey = "ResultCheckContent";
        public const string UpdateErrorTipsKey = "UpdateErrorTips";
        public const string UpdateOKTipsKey = "UpdateOKTips";
        /// <summary>
        /// Composite format string whose {0} receives the name or path of the missing file.
        /// </summary>
        public const string strNoFindFileErrorMsg = "not found:{0}";

        #endregion



        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileInt")]
        private static extern int GetPrivateProfileInt(
                string lpAppName,// point to section name
                string lpKeyName,// point to key name
                int nDefault,// if that key is not found, return the default
                                // value
                string lpFileName); // point to initialization file name

        /// <summary>
        /// Unicode declaration, so the StringBuilder buffer is filled with UTF-16 text.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern long GetPrivateProfileString(string section, string key, string def,
                                         StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// ANSI declaration that fills a raw byte buffer; ReadSections uses it to receive the
        /// null-separated list of section names.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern uint GetPrivateProfileStringA(
                        string section,
                        string key,
                        string def,
                        Byte[] retVal,
                        int size,
                        string filePath);
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        private static extern int WritePrivateProfileString(
              string lpAppName,// point to section name
              string lpKeyName,// point to key name
              string lpString,// string to add
              string lpFileName); // point to initialization file name

        public static ToolConfig GetToolConfig()
        {
            ToolConfig result = new ToolConfig();

            // The path is built by plain concatenation with the base directory.
            string cfgFilename = AppDomain.CurrentDomain.BaseDirectory + ConfigFileName;
            string strTargetCount = ReadString(ConfigSection, TargetCountKey, cfgFilename);
            // A missing or empty key gives 0; a non-numeric value makes Convert.ToInt32 throw
            // FormatException.
            result.TargetCount = String.IsNullOrEmpty(strTargetCount) ? 0 : Convert.ToInt32(strTargetCount);
            result.AppResourcePath = ReadString(ConfigSection, AppResourcePathKey, cfgFilename);
            result.TipsAfterAllUpdated = ReadString(ConfigSection, TipsAfterAllUpdatedKey, cfgFilename);

            return result;
        }

        public static List<string> ReadSections(string iniFilename)
        {
            List<string> Sectionlist = new List<string>();
            // Passing null for section and key makes the API write every section name into this 64
            // KiB buffer, each name ending in a zero byte.
            Byte[] buf = new Byte[65536];
            uint len = GetPrivateProfileStringA(null, null, null, buf, buf.Length, iniFilename);
            int j = 0;
            // Splits the buffer at each zero byte up to the returned length; for bytes "A\0BC\0"
            // with len 5, i=1 adds "A" and sets j=2, and i=4 adds "BC".
            for (int i = 0; i < len; i++)
                if (buf[i] == 0)
                {
                    Sectionlist.Add(Encoding.Default.GetString(buf, j, i - j));
                    j = i + 1;
                }
            return Sectionlist;
        }
        public static string ReadString(string section, string KeyName, string fileName)
        {
            StringBuilder temp = new StringBuilder(2048);
            // The empty default makes a missing key return "", and values longer than 2047
            // characters are cut off.
            GetPrivateProfileString(section, KeyName, "", temp, 2048, fileName);
            return temp.ToString();
        }

        public static bool IsExistFile(string path, string fileName)
        {
            // Path and name are joined without a separator, so path must already end with one.
            return File.Exists(path + fileName);
        }

        public static void LoadResource()
        {
            var resourcePath = Utils.GetToolConfig().AppResourcePath;
            // Without an AppResourcePath value the current resources stay unchanged.
            if (!String.IsNullOrEmpty(resourcePath))
            {
                var fileUri = AppDomain.CurrentDomain.BaseDirectory + resourcePath;

                if (File.Exists(fileUri))
                {
                    ResourceDictionary resource = new ResourceDictionary();
                    resource.Source = new Uri(fileUri, UriKind.Absolute);
                    // Replaces index 0 rather than adding, so the application's resources must
                    // already hold at least one merged dictionary; otherwise the indexer throws.
                    Application.Current.Resources.MergedDictionaries[0] = resource;
                }
            }
        }

        public static void ShowErrorMsg(string msg)
        {
            // Dispatcher.Invoke runs the dialog on the UI thread and blocks the caller until it is
            // closed, so background threads can report errors this way.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var window = new ErrorMsgWindow
                {
                    txt_msg = { Text = msg }
                };
                window.ShowDialog();
            }));
        }

    }
}
