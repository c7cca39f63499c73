/*
 * Entry point: sets up log4net from the application's config file, then runs the main window on a
 * single-threaded apartment until it closes.
 */
using System;
using System.Windows.Forms;
using log4net.Config;

namespace BravaRa
{
    static class Program
    {
        /// <summary>
        /// 程序入口：配置日志（App.config），打开主窗口
        /// </summary>
        [STAThread]
        static void Main()
        {
            XmlConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new BravaRaWindow());
        }
    }
}
