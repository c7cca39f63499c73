/*
 * Gathers facts about the host as display strings: process and OS bitness, OS version, connected
 * network adapters and the local time. It also builds random codes from capital letters and
 * digits. Every property is computed afresh on each read. The only shared state is one Random,
 * which is locked while a code is built.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace BravaRa.Util
{
    /// <summary>
    /// 系统信息：运行平台、操作系统、网卡、当前时间
    /// </summary>
    static class OSInfo
    {
        /// <summary>
        /// 随机码字符
        /// </summary>
        private const string RANDOM_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        /// <summary>
        /// 随机数发生器
        /// </summary>
        private static readonly Random random = new Random();
        /// <summary>
        /// 程序运行平台（进程位数）
        /// </summary>
        public static string AppPlatform
        {
            // Bitness of this process, which can be x86 even on a 64-bit OS.
            get { return Environment.Is64BitProcess ? "x64" : "x86"; }
        }
        /// <summary>
        /// 操作系统版本
        /// </summary>
        public static string WindowsVersion
        {
            get { return Environment.OSVersion.VersionString; }
        }
        /// <summary>
        /// 操作系统位数
        /// </summary>
        public static string WindowsPlatform
        {
            get { return Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"; }
        }
        /// <summary>
        /// 已连接的网卡（名称、MAC地址、IP地址）
        /// </summary>
        public static string NetworkAdapters
        {
            get
            {
                var adapters = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => string.Format("{0} [{1}] {2}", n.Name, n.GetPhysicalAddress(),
                        string.Join(" ", n.GetIPProperties().UnicastAddresses.Select(a => a.Address.ToString()))));
                return string.Join("; ", adapters);
            }
        }
        /// <summary>
        /// 当前时间
        /// </summary>
        public static string Time
        {
            // Local time to the second on a 24-hour clock, with no time zone shown.
            get { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); }
        }
        /// <summary>
        /// 生成指定长度的随机码（大写字母和数字）
        /// </summary>
        public static string RandomCode(int length)
        {
            StringBuilder sb = new StringBuilder();
            // Random is not thread-safe, so the lock keeps concurrent callers from drawing from it
            // at the same time; a length of zero or less gives an empty string.
            lock (random)
            {
                for (int i = 0; i < length; i++)
                    sb.Append(RANDOM_CHARS[random.Next(RANDOM_CHARS.Length)]);
            }
            return sb.ToString();
        }
    }
}
