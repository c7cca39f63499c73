/*
 * Gathers application and machine details once into a single lazily created instance, and holds
 * fixed web, mail and registry settings alongside them. Creating the instance runs the gathering
 * step, so the first read of Instance is when the environment is queried. With opt-in
 * serialization, only the properties marked [JsonProperty] appear in JSON output. ToString turns
 * the gathered values into a tab-indented multi-line report.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Windows.Forms;
using BravaRa.Util;

namespace BravaRa
{
    /// <summary>
    /// 上下文，程序全局变量存储
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BravaRaContext
    {
        /// <summary>
        /// As a const with no [JsonProperty], this value is never part of the serialized context.
        /// </summary>
        public const string BRAVARA_CONTEXT_URL = "http://web.printapp.example/print/context";

        /// <summary>
        /// APP相关信息
        /// </summary>
        [JsonProperty]
        public string AppName { get; set; } = "";

        /// <summary>
        /// Every gathered property starts as an empty string, so anything not set because gathering
        /// failed shows as "" rather than null in JSON and in ToString.
        /// </summary>
        [JsonProperty]
        public string AppVersion { get; set; } = "";

        [JsonProperty]
        public string AppPath { get; set; } = "";

        [JsonProperty]
        public string AppExePath { get; set; } = "";

        [JsonProperty]
        public string AppLogPath { get; set; } = "";

        [JsonProperty]
        public string AppPdfPath { get; set; } = "";

        [JsonProperty]
        public string AppTempPath { get; set; } = "";

        [JsonProperty]
        public string AppPlatform { get; set; } = "";

        /// <summary>
        /// PC相关信息
        /// </summary>
        [JsonProperty]
        public string ComputerName { get; set; } = "";

        [JsonProperty]
        public string WindowsVersion { get; set; } = "";

        [JsonProperty]
        public string WindowsPlatform { get; set; } = "";

        [JsonProperty]
        public string NetworkAdapters { get; set; } = "";

        /// <summary>
        /// APP常用资料
        /// </summary>        
        public string UrlAppWebsite { get; } = "http://www.printapp.example";

        /// <summary>
        /// These get-only properties have no [JsonProperty], so opt-in serialization leaves them
        /// out, and they cannot be reassigned after construction.
        /// </summary>
        public string UrlAppManual { get; } = "http://blog.printapp.example";

        public string UrlAppVersion { get; } = "http://web.printapp.example/print/version";

        public string UrlAppDownload { get; } = "http://static.printapp.example/download/printclient.exe";

        public string UrlAppEmail { get; } = "printclient@mail.example";

        public string UrlAppEmailFrom { get; } = "printclient@mail.example";

        public string SMTPServer { get; } = "smtp.163.com";

        public int SMTPPort { get; } = 25;

        public string SMTPUser { get; } = "printclient@mail.example";

        public string SMTPPassword { get; } = "YOUR_SMTP_PASSWORD";

        /// <summary>
        /// This is the standard Windows Run key path, whose values start programs at logon; the
        /// hive is not chosen here.
        /// </summary>
        public string RegistryKey { get; } = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        public string RegistryName { get; } = "bravara";

        public string AppSlogan { get; } = "店铺助手App 简单好用 服装鞋帽开店必备 400-000-0000";

        public int WindowsVersionMin { get; } = 6;

        ///
        /// 基础方法
        ///--------------
        ///
        private static BravaRaContext context = null;

        /// <summary>
        /// The first access builds the instance and runs environment gathering; later accesses
        /// return that same object.
        /// </summary>
        public static BravaRaContext Instance
        {
            get
            {
                if (context == null)
                    context = new BravaRaContext();
                return context;
            }
        }

        /// <summary>
        /// Being private, the constructor leaves Instance as the only way to obtain a context.
        /// </summary>
        private BravaRaContext()
        {
            GetEnvironmentInfo();
        }

        /// <summary>
        /// 获取底层环境信息
        /// </summary>
        private void GetEnvironmentInfo()
        {
            // One exception ends every assignment after it: if OSInfo.WindowsVersion throws,
            // WindowsPlatform and NetworkAdapters keep their empty defaults.
            try
            {
                AppName = Application.ProductName;
                AppVersion = Application.ProductVersion;
                AppPath = Application.StartupPath;
                AppExePath = Application.ExecutablePath;
                // The paths are only built by string concatenation, not created on disk; a startup
                // path of C:\App gives C:\App\log, C:\App\pdf and C:\App\temp.
                AppLogPath = AppPath + "\\log";
                AppPdfPath = AppPath + "\\pdf";
                AppTempPath = AppPath + "\\temp";
                AppPlatform = OSInfo.AppPlatform;

                ComputerName = Environment.MachineName;
                WindowsVersion = OSInfo.WindowsVersion;
                WindowsPlatform = OSInfo.WindowsPlatform;
                NetworkAdapters = OSInfo.NetworkAdapters;
            }
            catch (Exception ex)
            {
                // The failure is logged under this class's type and not rethrown, so construction
                // still completes.
                LogHelper.Error(GetType(), ex);
            }
        }

        /// <summary>
        /// 上下文字符串格式
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The report starts with a header line, then one line per gathered property, each
            // beginning with a tab.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Application Context");
            sb.AppendLine("\tName: " + AppName + "");
            sb.AppendLine("\tVersion: " + AppVersion + "");
            sb.AppendLine("\tPath: " + AppPath + "");
            sb.AppendLine("\tExe Path: " + AppExePath + "");
            sb.AppendLine("\tLog Path: " + AppLogPath + "");
            sb.AppendLine("\tPdf Path: " + AppPdfPath + "");
            sb.AppendLine("\tTemp Path: " + AppTempPath + "");
            sb.AppendLine("\tApp Platform: " + AppPlatform + "");
            sb.AppendLine("\tComputer Name: " + ComputerName + "");
            sb.AppendLine("\tWindows Version: " + WindowsVersion + "");
            sb.AppendLine("\tWindows Platform: " + WindowsPlatform + "");
            sb.AppendLine("\tNetwork Adapters: " + NetworkAdapters + "");
            return sb.ToString();
        }
    }
}
