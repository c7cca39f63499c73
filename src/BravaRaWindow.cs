/*
 * Builds the main form as one read-only text box that lists the app context and the cloud client's
 * settings, status and bound merchant. The client's lifetime follows the form: it starts once the
 * form is first shown and stops as the form closes. Each status change the client raises causes
 * the text to be redrawn on the form's thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BravaRa.Cloud;
using BravaRa.Printing;

namespace BravaRa
{
    /// <summary>
    /// 主窗口：显示程序上下文与云端客户端的设置、状态、绑定门店
    /// </summary>
    class BravaRaWindow : Form
    {
        /// <summary>
        /// 主窗口正在加载（此时不弹出提示框）
        /// </summary>
        public static bool IsLoading { get; private set; } = true;
        /// <summary>
        /// 状态显示
        /// </summary>
        private TextBox stateText = new TextBox();
        /// <summary>
        /// 云端打印客户端
        /// </summary>
        private CloudClient client;
        /// <summary>
        /// 构造函数：创建打印机与云端客户端，加载后启动，关闭时停止
        /// </summary>
        public BravaRaWindow()
        {
            Text = BravaRaContext.Instance.AppName + " " + BravaRaContext.Instance.AppVersion;
            ClientSize = new Size(640, 720);
            stateText.Multiline = true;
            stateText.ReadOnly = true;
            stateText.ScrollBars = ScrollBars.Vertical;
            stateText.Dock = DockStyle.Fill;
            stateText.TabStop = false;
            Controls.Add(stateText);
            client = new CloudClient(new Printer(new BravaRaSettings(), this));
            // BeginInvoke queues ShowState on the form's thread and returns at once, so the thread
            // raising the event never waits for the redraw.
            client.OnClientStatusChanged += uuid => BeginInvoke(new Action(ShowState));
            Load += (sender, e) => ShowState();
            Shown += (sender, e) =>
            {
                // IsLoading turns false before Start, so anything that checks it already sees the
                // window as loaded by the time the client runs.
                IsLoading = false;
                client.Start();
            };
            FormClosing += (sender, e) => client.Stop();
        }
        /// <summary>
        /// 显示上下文与客户端状态
        /// </summary>
        private void ShowState()
        {
            stateText.Text = string.Join(Environment.NewLine, BravaRaContext.Instance, client.Settings, client.Status, client.Merchant);
        }
    }
}
