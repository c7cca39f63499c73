/*
 * Windows utility actions: printer setup dialogs through rundll32, opening URLs, an update check,
 * pruning old files, sending mail with an attachment, zipping, registering the executable to start
 * with Windows, and opening an inbound TCP firewall port. Most actions catch every exception and
 * hand an action label, a details string and the outcome to ProcessResult. ProcessResult logs it
 * and, unless the main window is still loading, shows a message box. PrintUIEntry, RunDll32 and
 * OpenUrl instead only log failures through LogHelper, without a dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net;
using Microsoft.Win32;
using System.Diagnostics;
using System.Net.Mail;
using Ionic.Zip;
using System.Net.Mime;
using System.Net.Sockets;

namespace BravaRa
{
    class OSHelper
    {
        public static void PrintUIEntry(String printer, String action)
        {
            try
            {
                // The printer is addressed by a UNC name on this machine; printer P1 on host PC
                // becomes \\PC\P1, quoted after /n for printui.
                String localhostname = Dns.GetHostName();
                String server = "\\\\" + localhostname + "\\" + printer;
                String command = "printui.dll,PrintUIEntry " + action + " /n \"" + server + "\"";
                Process.Start("rundll32.exe", command);
            }
            catch (Exception e)
            {
                LogHelper.Error(typeof(OSHelper), e);
            }
        }

        public static void RunDll32(String command)
        {
            try
            {
                Process.Start("rundll32.exe", command);
            }
            catch (Exception e)
            {
                LogHelper.Error(typeof(OSHelper), e);
            }
        }

        /// <summary>
        /// 调用IE浏览器
        /// </summary>
        /// <param name="url"></param>
        public static void OpenUrl(String url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                LogHelper.Error(typeof(OSHelper), e);
            }
        }

        public static void CheckNewVersion()
        {
            String url = "http://updates.example/version?" + Application.ProductVersion.Replace(".", "");
            String action = "检查版本更新";
            String info = "Url: " + url;
            try
            {
                String message = "";
                String updateUrl = "";
                if (updateUrl.Trim() != "")
                {
                    DialogResult result = MessageBox.Show(String.Format("检查到版本更新包：\n{0}\n\n是否现在就下载？", updateUrl), "版本更新", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        OpenUrl(updateUrl);
                    }
                    message = "检查到版本更新包：\n" + updateUrl;
                }
                else
                {
                    message = "没有更新的版本";
                }
                // Success here only means nothing threw; the message text tells which branch ran.
                ProcessResult(action, info, true, message);
            }
            catch (Exception e)
            {
                ProcessResult(action, info, false, e.ToString());
            }
        }

        public static void ClearLegacyFiles(String path, int days)
        {
            String action = "清理文件";
            String info = "Path: " + path + "\nDays: " + days;
            try
            {
                int count = 0;
                String filenames = "";
                if (Directory.Exists(path))
                {
                    DirectoryInfo d = new DirectoryInfo(path);
                    // GetFiles lists only the top level, so files inside subfolders are never
                    // checked.
                    FileInfo[] fs = d.GetFiles();//取出所有文件；
                    foreach (FileInfo fi in fs)
                    {
                        TimeSpan span = DateTime.Now.Subtract(fi.LastWriteTime);
                        // Age is measured from the last write time, and only files strictly older
                        // than days are removed: with days = 7, a file written 7.5 days ago is
                        // deleted while one written 6 days ago stays.
                        if (span.TotalDays > days)
                        {
                            ++count;
                            filenames += fi.Name + "\n";
                            fi.Delete();
                        }
                    }
                    // When the folder does not exist nothing is deleted, the count is left out of
                    // info, and the outcome is still reported as success.
                    info += "\nDeleted Files: " + count;
                }
                ProcessResult(action, info, true, filenames);
            }
            catch (Exception e)
            {
                // Files deleted before an exception stay deleted, and the failure report does not
                // list them.
                ProcessResult(action, info, false, e.ToString());
            }
        }

        public static void SendMail(String from, String to, String subject, String body, String filename)
        {
            String action = "发送邮件";
            String info = "From: " + from + "\nTo: " + to + "\nSubject: " + subject + "\nAttachment: " + filename;
            try
            {
                using (MailMessage msg = new MailMessage())
                {
                    msg.Subject = subject;
                    // MailAddress throws on a malformed address, which lands in the failure report
                    // before any connection is attempted.
                    msg.To.Add(new MailAddress(to));
                    msg.From = new MailAddress(from);
                    msg.Body = body;
                    // A missing attachment path is skipped and the mail is sent without it.
                    if (File.Exists(filename))
                    {
                        msg.Attachments.Add(new Attachment(filename));
                    }
                    using (SmtpClient client = new SmtpClient("smtp.163.com", 25))
                    {
                        client.EnableSsl = true;
                        client.DeliveryMethod = SmtpDeliveryMethod.Network;
                        client.UseDefaultCredentials = true;
                        client.Credentials = new NetworkCredential("YOUR_SMTP_ACCOUNT", "YOUR_SMTP_PASSWORD");
                        client.Send(msg);
                    }
                }
                ProcessResult(action, info, true, "");
            }
            catch (Exception e)
            {
                ProcessResult(action, info, false, e.ToString());
            }
        }

        public static void Zip(String source, String target)
        {
            String action = "压缩文件";
            String info = "Source: " + source + "\nTarget: " + target;
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    // Removing the old archive first means Save writes a fresh file instead of
                    // depending on what is already at target.
                    if (File.Exists(target))
                    {
                        File.Delete(target);
                    }
                    if (Directory.Exists(source))
                    {
                        zip.AddDirectory(source);
                    }
                    else if (File.Exists(source))
                    {
                        zip.AddFile(source);
                    }
                    // If source is neither a directory nor a file, nothing is added and an empty
                    // archive is still saved.
                    zip.Save(target);
                }
                ProcessResult(action, info, true, "");
            }
            catch (Exception e)
            {
                ProcessResult(action, info, false, e.ToString());
            }
        }

        public static void AutoRun()
        {
            String KeyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
            String KeyName = "bravara";
            String KeyValue = "\"" + Application.ExecutablePath + "\"";
            String action = "开机自动运行设置";
            String info = "Key: " + KeyName + "\nName: " + KeyPath + "\nValue: " + KeyValue;
            try
            {
                // Writing under LocalMachine needs administrator rights; without them, or when
                // OpenSubKey returns null for a missing key, the exception goes to the failure
                // report.
                RegistryKey rk = Registry.LocalMachine;
                using (RegistryKey run = rk.OpenSubKey(KeyPath, true))
                {
                    // The quoted executable path keeps a path with spaces read as one program;
                    // repeated calls overwrite the same value name.
                    run.SetValue(KeyName, KeyValue);
                }
                ProcessResult(action, info, true, "");
            }
            catch (Exception e)
            {
                ProcessResult(action, info, false, e.ToString());
            }
        }

        public static void OpenFirewallPort(int port, String name)
        {
            String action = "打开防火墙端口";
            // Double quotes, percent signs and line breaks are stripped before the name is
            // embedded in a quoted netsh argument run by cmd; a null name becomes empty.
            String safeName = (name ?? "").Replace("\"", "").Replace("%", "").Replace("\r", "").Replace("\n", "");
            String command1 = "netsh advfirewall firewall delete rule name=\"" + safeName + "\" dir=in";
            String command2 = "netsh advfirewall firewall add rule name=\"" + safeName + "\" dir=in action=allow protocol=TCP localport=" + port;
            // Deleting any inbound rule with this name first keeps repeated calls from piling up
            // duplicate rules; the trailing exit ends cmd so the reads below can complete.
            String command = command1 + " & " + command2 + " & exit";
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                // The line goes to cmd's standard input, and because the parts are joined with a
                // single &, each runs whether or not the previous one succeeded.
                p.StandardInput.WriteLine(command);
                p.StandardInput.AutoFlush = true;
                // Output is drained before WaitForExit so the child cannot stall on a full pipe;
                // the text is discarded, and only an exception from starting or talking to cmd
                // reaches the failure branch.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
                // The full command line serves as the details that are logged and shown.
                ProcessResult(action, command, true, "");
            }
            catch (Exception e)
            {
                ProcessResult(action, command, false, e.ToString());
            }
        }

        /// <summary>
        /// Logs success at debug and failure at error level, with line breaks replaced by spaces so
        /// each entry stays on one log line; the dialog is skipped while BravaRaWindow.IsLoading is
        /// true, and success is returned unchanged.
        /// </summary>
        private static bool ProcessResult(String action, String info, bool success, String detail)
        {
            if (success)
            {
                LogHelper.Debug(typeof(OSHelper), String.Format("{0}成功 ({1})", action, info.Replace("\n", " ")));
                if (!BravaRaWindow.IsLoading)
                {
                    MessageBox.Show(String.Format("{0}成功\n\n{1}\n\n{2}", action, info, detail), action);
                }
            }
            else
            {
                LogHelper.Error(typeof(OSHelper), String.Format("{0}失败 ({1})\n{2}", action, info.Replace("\n", " "), detail));
                if (!BravaRaWindow.IsLoading)
                {
                    MessageBox.Show(String.Format("{0}失败\n\n{1}\n\n{2}", action, info, detail), action, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            return success;
        }
    }
}
