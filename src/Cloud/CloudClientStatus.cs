/*
 * Tracks connection state, session identity and ping/pong counters. CloudClient updates it on
 * connect, failure, close and ping, and the dispatcher on welcome and pong. A successful connect
 * clears everything first, so counts and times cover only the session since the last connect.
 * RetryTimes counts failed heartbeat checks since then. Times are OSInfo.Time strings, and an
 * empty string means the event has not happened in this session.
 */
using System.Text;
using BravaRa.Util;

namespace BravaRa.Cloud
{
    /// <summary>
    /// SocketClient运行状态类
    /// </summary>
    public class CloudClientStatus
    {
        /// <summary>
        /// 联网连接成功
        /// </summary>
        public bool IsConnected { get; private set; } = false;
        /// <summary>
        /// 最后一次会话编号
        /// </summary>
        public string LastSessionID { get; private set; } = "";
        /// <summary>
        /// 最后一次分配的认证编码
        /// </summary>
        public string LastAuthCode { get; private set; } = "";
        /// <summary>
        /// 最后一次连接服务器时间
        /// </summary>
        public string LastConnectTime { get; private set; } = "";
        /// <summary>
        /// 最后一次断开服务器时间
        /// </summary>
        public string LastDisconnectTime { get; private set; } = "";
        /// <summary>
        /// 最后一次PING时间
        /// </summary>
        public string LastPingTime { get; private set; } = "";
        /// <summary>
        /// 最后一次PONG时间
        /// </summary>
        public string LastPongTime { get; private set; } = "";
        /// <summary>
        /// 最后一次重连时间
        /// </summary>
        public string LastRetryTime { get; private set; } = "";
        /// <summary>
        /// 最后一次会话PING次数
        /// </summary>
        public int LastPings { get; private set; } = 0;
        /// <summary>
        /// 最后一次会话PONG次数
        /// </summary>
        public int LastPongs { get; private set; } = 0;
        /// <summary>
        /// 重连次数
        /// </summary>
        public int RetryTimes { get; private set; } = 0;
        /// <summary>
        /// 构造函数
        /// </summary>
        public CloudClientStatus()
        {
        }
        /// <summary>
        /// 打印调试信息
        /// </summary>
        public override string ToString()
        {
            // Multi-line debug text with a header, listing every field.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Cloud Client Status");
            sb.AppendLine("\tIs Connected: " + this.IsConnected.ToString());
            sb.AppendLine("\tSession ID: " + this.LastSessionID);
            sb.AppendLine("\tAuth Code: " + this.LastAuthCode);
            sb.AppendLine("\tLast Connect Time: " + this.LastConnectTime);
            sb.AppendLine("\tLast Disconnect Time: " + this.LastDisconnectTime);
            sb.AppendLine("\tLast Ping Time: " + this.LastPingTime);
            sb.AppendLine("\tLast Pong Time: " + this.LastPongTime);
            sb.AppendLine("\tLast Retry Time: " + this.LastRetryTime);
            sb.AppendLine("\tPings: " + this.LastPings);
            sb.AppendLine("\tPongs: " + this.LastPongs);
            sb.AppendLine("\tConnection Retry Times: " + this.RetryTimes);
            return sb.ToString();
        }
        /// <summary>
        /// 复位
        /// </summary>
        private void Reset()
        {
            // Called only from OnConnectionSuccess, so a reconnect also forgets the previous
            // session ID and auth code until the next welcome.
            IsConnected = false; 
            LastSessionID = ""; 
            LastAuthCode = ""; 
            LastConnectTime = ""; 
            LastDisconnectTime = ""; 
            LastPingTime = ""; 
            LastPongTime = "";
            LastRetryTime = "";
            LastPings = 0;
            LastPongs = 0;
            RetryTimes = 0;
        }
        /// <summary>
        /// socket连接成功
        /// </summary>
        public void OnConnectionSuccess(string server)
        {
            // Built before Reset because Reset zeroes RetryTimes; after 3 failed heartbeats the
            // log ends with " (Retry 3 Times)".
            var suffix = RetryTimes > 0 ? string.Format(" (Retry {0} Times)", RetryTimes) : "";
            LogHelper.Info(GetType(), string.Format("Socket Connected - {0}{1}", server, suffix)); 
            // The connect time is set after Reset, so a new session starts at zero pings and pongs
            // with only this time filled in.
            Reset();
            IsConnected = true; 
            LastConnectTime = OSInfo.Time;
        }
        /// <summary>
        /// socket连接失败/断开
        /// </summary>
        public void OnConnectionFail()
        {
            // Logs the break only on the first failure after a real connection. The second failure
            // in a row has RetryTimes 1 and is skipped, and failures before any connection have an
            // empty LastConnectTime.
            if (RetryTimes == 0 && LastConnectTime != "")
            {
                LastDisconnectTime = OSInfo.Time;
                var lastsession = string.Format("Last: {0} Pings, {1} Pongs", LastPings, LastPongs);
                LogHelper.Error(GetType(), string.Format("Socket Connection Broken - {0}", lastsession));
            }
            IsConnected = false; 
            // Counts every failed check, so after a break the value grows by one per heartbeat
            // until the next successful connect.
            RetryTimes += 1;
            LastRetryTime = OSInfo.Time;
        }
        /// <summary>
        /// socket连接关闭
        /// </summary>
        public void OnConnectionClosed()
        {
            // A deliberate close leaves RetryTimes and the retry time untouched and logs at info
            // level rather than as a broken connection.
            IsConnected = false; 
            LastDisconnectTime = OSInfo.Time;
            var lastsession = string.Format("Last: {0} Pings, {1} Pongs", LastPings, LastPongs);
            LogHelper.Info(GetType(), string.Format("Socket Disconnected - {0}", lastsession));
        }
        /// <summary>
        /// Ping
        /// </summary>
        public void OnPing()
        {
            // Counts pings whose send was started, not pings the server received.
            LastPingTime = OSInfo.Time;
            LastPings += 1;
        }
        /// <summary>
        /// Pong
        /// </summary>
        public void OnPong()
        {
            // Counts pongs for the current session; comparing LastPongs with LastPings shows how
            // many pings went unanswered.
            LastPongTime = OSInfo.Time;
            LastPongs += 1;
        }
        /// <summary>
        /// 赋值会话信息
        /// </summary>
        public void OnWelcome(string session, string authcode)
        {
            // The auth code is stored as given but masked in the log below.
            LastSessionID = session;
            LastAuthCode = authcode;
            var info = string.Format("\n\tSession ID: {0}\n\tAuth Code: {1}",
                this.LastSessionID, string.IsNullOrEmpty(this.LastAuthCode) ? "" : "******");
            LogHelper.Info(GetType(), string.Format("Client Registed{0}", info));
        }
    }
}
