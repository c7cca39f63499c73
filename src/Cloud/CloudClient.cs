/*
 * Keeps a TCP connection to the cloud print server and feeds what it receives to the dispatcher.
 * Start connects synchronously, waiting at most TimeoutSeconds. Once connected, the client sends
 * an online message and then keeps one receive pending at a time, passing each UTF-8 decoded chunk
 * to the dispatcher. A timer then runs every HeartbeatSeconds: it sends a ping while the
 * connection check passes, and otherwise closes the socket and reconnects. Merchant, Status and
 * Settings are created here and handed to the dispatcher, so handlers for incoming messages update
 * the same objects this class exposes.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BravaRa.Printing;
using BravaRa.Util;

namespace BravaRa.Cloud
{
    /// <summary>
    /// 云端打印客户端
    /// </summary>
    class CloudClient
    {
        /// <summary>
        /// 绑定数据
        /// </summary>
        public CloudClientMerchant Merchant { get; } = new CloudClientMerchant();
        /// <summary>
        /// 状态数据
        /// </summary>
        public CloudClientStatus Status { get; } = new CloudClientStatus();
        /// <summary>
        /// 设置数据
        /// </summary>
        public CloudClientSettings Settings { get; } = new CloudClientSettings();
        /// <summary>
        /// 云端消息分发器
        /// </summary>
        private CloudClientDispatcher dispatcher = null;
        /// <summary>
        /// 正在关闭
        /// </summary>
        private bool isClosing = false;
        /// <summary>
        /// Socket套接字
        /// </summary>
        private Socket socket = null;
        /// <summary>
        /// 心跳定时器
        /// </summary>
        private System.Threading.Timer timer = null;
        /// <summary>
        /// 网络缓冲区
        /// </summary>
        private byte[] buffer = new byte[8192];
        /// <summary>
        /// 连接超时
        /// </summary>
        private ManualResetEvent TimeoutObject = new ManualResetEvent(false);
        /// <summary>
        /// 状态变更通知
        /// </summary>
        /// <param name="uuid"></param>
        public delegate void ClientStatusChanged(string uuid);
        /// <summary>
        /// Raised from timer and socket callback threads, not from the thread that called Start;
        /// handlers receive Settings.ClientUUID.
        /// </summary>
        public event ClientStatusChanged OnClientStatusChanged;
        /// <summary>
        /// 构造函数
        /// </summary>
        public CloudClient(Printer printer)
        {
            //注入dispatcher时传入打印机实例
            dispatcher = new CloudClientDispatcher(this.Merchant, this.Status, this.Settings, printer);
        }
        /// <summary>
        /// 启动
        /// </summary>
        public void Start()
        {
            // Connect blocks until the connect callback signals or the timeout passes, so the
            // timer is created only after the first attempt ends.
            Connect();
            // Due time and period are both HeartbeatSeconds in milliseconds; with the default 30
            // that is 30000, so the first check comes 30 s after Start.
            timer = new System.Threading.Timer(HeartBeat, null, (Settings.HeartbeatSeconds * 1000), (Settings.HeartbeatSeconds * 1000));
        }
        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            try
            {
                // Set before anything else so IsSocketConnected reports false from here on, which
                // also stops OnMessageReceived from posting another receive.
                isClosing = true;
                if (timer != null) { timer.Dispose(); }
                if (socket != null)
                {
                    // A socket that is not connected is left as is and no close status or event is
                    // produced.
                    if (socket.Connected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                        socket.Close();
                        Status.OnConnectionClosed();
                        RaiseClientStatusChangedEvent();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex);
            }
        }
        /// <summary>
        /// 连接云端
        /// </summary>
        private void Connect()
        {
            try
            {
                // Cleared for each attempt so WaitOne waits for this attempt's callback rather
                // than a signal left by an earlier one.
                TimeoutObject.Reset();
                // A fresh socket replaces the field on every attempt; HeartBeat closes the
                // previous one before calling here.
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (socket != null)
                {
                    socket.BeginConnect(this.Settings.ServerIP, this.Settings.ServerPort, new AsyncCallback(OnSocketConnected), socket);
                }
                // Waits up to TimeoutSeconds * 1000 ms (5000 with the default). A signal means the
                // callback ran, but it does not mean the connection succeeded, so the state is
                // checked again.
                if (TimeoutObject.WaitOne(Settings.TimeoutSeconds * 1000, false))
                {
                    if (!IsSocketConnected())
                    {
                        socket.Close();
                        LogHelper.Error(GetType(), "Socket Connection Fail");
                    }
                }
                else
                {
                    socket.Close();
                    LogHelper.Error(GetType(), "Socket Connection Timeout");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex);
            }
        }
        /// <summary>
        /// 云端已连接/发送上线消息
        /// </summary>
        private void OnSocketConnected(IAsyncResult ar)
        {
            try
            {
                // EndConnect is reached only when the socket already reports connected; otherwise
                // the callback just releases the wait below.
                if (socket.Connected)
                {
                    socket.EndConnect(ar);
                    Status.OnConnectionSuccess(socket.RemoteEndPoint.ToString());
                    RaiseClientStatusChangedEvent();
                    // Receiving is not started here but only after this send completes, so nothing
                    // is read before the online message has gone out.
                    SendMessage(dispatcher.GetMessageOnline(), OnOnlineMessageSent);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex);
            }
            finally
            {
                // Signals in every outcome, so Connect stops waiting as soon as the attempt ends
                // instead of running to the timeout.
                TimeoutObject.Set();
            }
        }
        /// <summary>
        /// 上线消息已发送/开始监听云端下发消息
        /// </summary>
        private void OnOnlineMessageSent(IAsyncResult ar)
        {
            try
            {
                socket.EndSend(ar);
                // Starts the receive loop on the shared buffer; each completion posts the next
                // receive, so at most one is pending.
                socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(OnMessageReceived), socket);
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex);
            }
        }
        /// <summary>
        /// IsConnected维护
        /// </summary>
        private bool IsSocketConnected()
        {
            try
            {
                if (isClosing) return false;
                if (socket == null) return false;
                if (!socket.Connected) return false;
                // Waits 1000 microseconds for readability, which is true both when data is waiting
                // and when the peer has closed.
                bool part1 = socket.Poll(1000, SelectMode.SelectRead);
                bool part2 = (socket.Available == 0);
                // Readable with nothing available means the peer closed. For example, readable
                // with Available 0 gives false, readable with 12 bytes gives true, and not
                // readable gives true.
                return !(part1 && part2);
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex);
                return false;
            }
        }
        /// <summary>
        /// 发送PING并检查连接
        /// </summary>
        private void HeartBeat(Object state)
        {
            try
            {
                LogHelper.Debug(GetType(), "Heartbeat");
                if (IsSocketConnected())
                {
                    // The ping is sent without a completion callback; Status.OnPing counts it as
                    // soon as the send is started.
                    SendMessage(dispatcher.GetMessagePing(), null);
                    Status.OnPing();
                }
                else
                {
                    // Counts a failed check and reports it before reconnecting, so listeners see
                    // the disconnected state first.
                    Status.OnConnectionFail();
                    RaiseClientStatusChangedEvent();
                    if (socket != null) { socket.Close(); }
                    // Reconnects on the timer thread, blocking this tick for up to TimeoutSeconds.
                    Connect();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex);
            }
        }
        /// <summary>
        /// 通用消息发送函数
        /// </summary>
        private void SendMessage(string message, AsyncCallback callback)
        {
            try
            {
                var data = Encoding.UTF8.GetBytes(message);
                // The bytes are sent as they are, with no length prefix or delimiter added;
                // logging happens once the send has started, not when it has finished.
                socket.BeginSend(data, 0, data.Length, SocketFlags.None, callback, null);
                LogHelper.Debug(GetType(), message);
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex);
            }
        }
        /// <summary>
        /// 收到云端下发消息
        /// </summary>
        private void OnMessageReceived(IAsyncResult ar)
        {
            try
            {
                if (IsSocketConnected())
                {
                    // A length of 0 means the peer closed; no new receive is posted, and the next
                    // heartbeat detects the dead connection.
                    int len = socket.EndReceive(ar);
                    if (len > 0)
                    {
                        // Each completed receive, up to 8192 bytes, is decoded and handed to the
                        // dispatcher as one message.
                        var message = Encoding.UTF8.GetString(buffer, 0, len);
                        try
                        {
                            dispatcher.Process(message);
                        }
                        catch (Exception ex)
                        {
                            //消息无法处理时记录错误，继续接收下一条消息
                            LogHelper.Error(GetType(), ex);
                        }
                        // Raised after every received chunk, whether or not the message changed
                        // any state.
                        RaiseClientStatusChangedEvent();
                        LogHelper.Debug(GetType(), message);
                        // Posted only after processing, so the next chunk cannot overwrite the
                        // buffer while it is being decoded.
                        socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(OnMessageReceived), socket);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(GetType(), ex);
            }
        }
        /// <summary>
        /// 状态变更通知
        /// </summary>
        private void RaiseClientStatusChangedEvent()
        {
            // The event is raised only when at least one handler is subscribed.
            if (OnClientStatusChanged != null)
            {
                OnClientStatusChanged(this.Settings.ClientUUID);
            }
        }
    }
}
