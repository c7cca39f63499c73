/*
 * Reads and writes string values under HKEY_CURRENT_USER, and shows an information box owned by
 * the first open form, queued on that form's thread.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BravaRa.Util
{
    /// <summary>
    /// 系统外壳：注册表读写（HKEY_CURRENT_USER）、提示信息
    /// </summary>
    static class OSShell
    {
        /// <summary>
        /// 读取注册表值，不存在时返回空字符串
        /// </summary>
        public static string RegistryGet(string key, string item)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(key))
            {
                // A missing key and a missing value both read as "", so callers cannot tell absent
                // from empty; a value of another kind comes back through ToString.
                object value = rk == null ? null : rk.GetValue(item);
                return value == null ? "" : value.ToString();
            }
        }
        /// <summary>
        /// 写入注册表值
        /// </summary>
        public static void RegistrySet(string key, string item, string value)
        {
            // CreateSubKey opens the key, or creates it along with any missing parents, so the
            // write works on first use.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
            {
                rk.SetValue(item, value);
            }
        }
        /// <summary>
        /// 在主窗口线程上显示提示信息，调用方（网络线程）不等待用户关闭提示框
        /// </summary>
        public static void ShowInfo(string content)
        {
            // With no open form the message is dropped without notice.
            if (Application.OpenForms.Count == 0) return;
            Form owner = Application.OpenForms[0];
            owner.BeginInvoke(new Action(() =>
                MessageBox.Show(owner, content, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information)));
        }
    }
}
