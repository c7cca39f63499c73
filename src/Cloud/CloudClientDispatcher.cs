/*
 * Turns JSON messages from the cloud, shaped as a type string plus a data object, into actions:
 * updating the shared Merchant and Status, starting print jobs, or showing notifications. It also
 * builds the outgoing online and ping JSON. Process lets parse and field errors propagate to its
 * caller. A type that matches no case is ignored, and this includes the outgoing online and ping
 * types. A print message downloads HTML over http or https on a background thread and passes it to
 * the Printer given to the constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using BravaRa.Printing;
using BravaRa.Util;

namespace BravaRa.Cloud
{
    /// <summary>
    /// 格式化&解析WebSocket消息
    /// </summary>
    class CloudClientDispatcher
    {
        /// <summary>
        /// 打印机状态上线
        /// </summary>
        public const string CLOUD_MESSAGE_ONLINE = "online";
        /// <summary>
        /// 打印机状态欢迎
        /// </summary>
        public const string CLOUD_MESSAGE_WELCOME = "welcome";
        /// <summary>
        /// 打印机状态拒绝
        /// </summary>
        public const string CLOUD_MESSAGE_REJECT = "reject";
        /// <summary>
        /// 打印机状态PING
        /// </summary>
        public const string CLOUD_MESSAGE_PING = "ping";
        /// <summary>
        /// 打印机状态PONG
        /// </summary>
        public const string CLOUD_MESSAGE_PONG = "pong";
        /// <summary>
        /// 绑定门店
        /// </summary>
        public const string CLOUD_MESSAGE_BIND = "bind";
        /// <summary>
        /// 解绑门店
        /// </summary>
        public const string CLOUD_MESSAGE_UNBIND = "unbind";
        /// <summary>
        /// 云打印
        /// </summary>
        public const string CLOUD_MESSAGE_PRINT = "print";
        /// <summary>
        /// 云通知
        /// </summary>
        public const string CLOUD_MESSAGE_NOTIFY = "notify";
        /// <summary>
        /// 门店对象
        /// </summary>
        private CloudClientMerchant Merchant = null;
        /// <summary>
        /// 状态对象
        /// </summary>
        private CloudClientStatus Status = null;
        /// <summary>
        /// 设置对象
        /// </summary>
        private CloudClientSettings Settings = null;
        /// <summary>
        /// 打印机
        /// </summary>
        private Printer printer = null;
        /// <summary>
        /// 构造函数
        /// </summary>
        public CloudClientDispatcher(CloudClientMerchant merchant, CloudClientStatus status, CloudClientSettings settings, Printer printer)
        {
            // Keeps references rather than copies, so changes made here are visible through the
            // owning client's properties.
            Merchant = merchant;
            Status = status;
            Settings = settings;
            this.printer = printer;
        }
        /// <summary>
        /// 处理收到的消息 
        /// </summary>
        public void Process(string message)
        {
            // If type is absent its ToString throws. If data is absent or not an object, data is
            // null, so handlers that read fields throw, while the reject, pong and unbind handlers
            // do not read it.
            JObject root = JObject.Parse(message);
            string type = root["type"].ToString();
            JObject data = root["data"] as JObject;
            // Unknown types fall through without an error or a log entry.
            switch (type)
            {
                case CLOUD_MESSAGE_WELCOME: OnMessageWelcome(data); break;
                case CLOUD_MESSAGE_REJECT: OnMessageReject(data); break;
                case CLOUD_MESSAGE_PONG: OnMessagePong(data); break;
                case CLOUD_MESSAGE_PRINT: OnMessagePrint(data); break;
                case CLOUD_MESSAGE_BIND: OnMessageBind(data); break;
                case CLOUD_MESSAGE_UNBIND: OnMessageUnBind(data); break;
                case CLOUD_MESSAGE_NOTIFY: OnMessageNotify(data); break;
            }
        }
        /// <summary>
        /// 处理欢迎消息
        /// </summary>
        private void OnMessageWelcome(JObject data)
        {
            // The session is recorded before the merchant fields are parsed. A bad merchant_id
            // such as "12a" throws FormatException after Status.OnWelcome has already run.
            string session = data["client_id"].ToString();
            string auth = data["client_auth"].ToString();
            Status.OnWelcome(session, auth);
            string mcode = data["merchant_code"].ToString();
            int mid = int.Parse(data["merchant_id"].ToString());
            string mname = data["merchant_name"].ToString();
            int sid = int.Parse(data["store_id"].ToString());
            string sname = data["store_name"].ToString();
            // OnBind also stamps the bind time and persists the binding to application settings.
            Merchant.OnBind(mcode, mid, mname, sid, sname);
        }
        /// <summary>
        /// 处理拒绝消息
        /// </summary>
        private void OnMessageReject(JObject data)
        {
            // A reject is only logged; the connection stays open and no state changes.
            LogHelper.Info(GetType(), string.Format("Message Received - Reject - {0}", data));
        }
        /// <summary>
        /// 处理PONG消息
        /// </summary>
        private void OnMessagePong(JObject data)
        {
            Status.OnPong();
        }
        /// <summary>
        /// 处理云打印消息
        /// </summary>
        private void OnMessagePrint(JObject data)
        {
            //得到打印参数（每条消息各自一份，下一条打印消息不会改写）
            string name = data["name"].ToString();
            string url = data["content"].ToString();
            // Copies must fit a short (-32768 to 32767), so "40000" throws OverflowException and
            // no job starts.
            short copies = short.Parse(data["copies"].ToString());
            // A JSON true renders as "True", which bool.Parse accepts because it ignores case.
            bool landscape = bool.Parse(data["landscape"].ToString());
            string log = string.Format("\n\tName: {0}\n\tUrl: {1}\n\tCopies: {2}\n\tLandscape: {3}",
                name, url, copies, landscape);
            LogHelper.Info(GetType(), string.Format("Message Received - Print - {0}", log));
            //开启线程进行打印工作，参数随线程传入
            Thread thread = new Thread(() => DownloadAndPrint(url, copies, landscape));
            // As a background thread, the job does not keep the process alive at exit, and the
            // download does not block the receive loop.
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// 处理绑定消息
        /// </summary>
        private void OnMessageBind(JObject data)
        {
            //取值赋值，执行结果写进状态缓存
            string mcode = data["merchant_code"].ToString();
            // Reads the same fields as the welcome message; a non-numeric ID throws before
            // anything is stored.
            int mid = int.Parse(data["merchant_id"].ToString());
            string mname = data["merchant_name"].ToString();
            int sid = int.Parse(data["store_id"].ToString());
            string sname = data["store_name"].ToString();
            Merchant.OnBind(mcode, mid, mname, sid, sname);
            LogHelper.Info(GetType(), string.Format("Message Received - Bind - {0}", Merchant.ToString()));
        }
        /// <summary>
        /// 处理解绑定消息
        /// </summary>
        private void OnMessageUnBind(JObject data)
        {
            //执行结果写进状态缓存
            Merchant.OnUnbind();
            // Logs the values after clearing, so the entry shows the empty, unbound binding.
            LogHelper.Info(GetType(), string.Format("Message Received - Unbind - {0}", Merchant.ToString()));
        }
        /// <summary>
        /// 处理云端通知消息
        /// </summary>
        private void OnMessageNotify(JObject data)
        {
            //取值赋值
            string content = data["content"].ToString();
            //通知处理
            OSShell.ShowInfo(content);
            LogHelper.Info(GetType(), string.Format("Message Received - Notify - {0}", content));
        }
        /// <summary>
        /// 生成打印机上线消息JSON
        /// </summary>
        public string GetMessageOnline()
        {
            JObject root = new JObject();
            root["type"] = CLOUD_MESSAGE_ONLINE;
            root["client_uuid"] = Settings.ClientUUID;
            // The shared context instance and Merchant are serialized and parsed back so they are
            // embedded as nested JSON objects rather than as strings.
            root["client_info"] = JObject.Parse(JsonConvert.SerializeObject(BravaRaContext.Instance));
            root["merchant_info"] = JObject.Parse(JsonConvert.SerializeObject(Merchant));
            // JObject.ToString produces indented JSON; the ping message is just an object with
            // type "ping".
            return root.ToString();
        }
        /// <summary>
        /// 生成PING消息JSON
        /// </summary>
        public string GetMessagePing()
        {
            JObject root = new JObject();
            root["type"] = CLOUD_MESSAGE_PING;
            return root.ToString();
        }
        /// <summary>
        /// 下载并打印
        /// </summary>
        private void DownloadAndPrint(string url, short copies, bool landscape)
        {
            try
            {
                //处理请求下载打印任务数据（仅支持http/https地址）
                Uri uri;
                // Only absolute http or https addresses are fetched; an ftp address or a relative
                // path such as "/a.html" is logged and dropped.
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    LogHelper.Error(GetType(), string.Format("Unsupported Print Url - {0}", url));
                    return;
                }
                HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
                request.Method = "GET";
                // HttpWebRequest throws WebException for error status codes, which the catch below
                // logs.
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                using (Stream stream = response.GetResponseStream())
                {
                    // The body is always decoded as UTF-8, whatever charset the response declares,
                    // and is read fully before printing.
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                    string html = sr.ReadToEnd();
                    //调用打印方法
                    printer.PrintHtml(html, copies, landscape);
                }
            }
            catch (Exception ex)
            {
                // A failed download or print is only logged; nothing is reported back to the
                // server.
                LogHelper.Error(GetType(), ex);
                return;
            }
        }
    }
}
