/*
 * Loads the server address, port and client UUID from the registry through OSShell, writing
 * defaults back when a value is empty or unusable, and creates a UUID on first run. Values are
 * read only once, in the constructor; CloudClient reads ServerIP and ServerPort on every connect.
 * HeartbeatSeconds and TimeoutSeconds stay at their initial 30 and 5, since nothing shown assigns
 * them.
 */
using System;
using System.Text;
using BravaRa.Util;

namespace BravaRa.Cloud
{
    /// <summary>
    /// Socket/UUID配置类
    /// </summary>
    class CloudClientSettings
    {
        /// <summary>
        /// 注册表路径
        /// </summary>
        private const string REGISTRY_KEY = @"SOFTWARE\solrebex";
        /// <summary>
        /// 服务器IP地址注册表
        /// </summary>
        private const string REGISTRY_ITEM_SERVER_IP = "CloudServerIP";
        /// <summary>
        /// 服务器IP端口注册表
        /// </summary>
        private const string REGISTRY_ITEM_SERVER_PORT = "CloudServerPort";
        /// <summary>
        /// 客户端UUID注册表
        /// </summary>
        private const string REGISTRY_ITEM_CLIENT_UUID = "CloudClientUUID";
        /// <summary>
        /// 客户端UUID创建时间注册表
        /// </summary>
        private const string REGISTRY_ITEM_CLIENT_CREATETIME = "CloudClientUUIDCreateTime";
        /// <summary>
        /// 默认的服务器IP
        /// </summary>
        private const string DEFAULT_SERVER_IP = "203.0.113.10";
        /// <summary>
        /// 默认的服务器端口
        /// </summary>
        private const int DEFAULT_SERVER_PORT = 7200;
        /// <summary>
        /// 客户端UUID
        /// </summary>
        public string ClientUUID { get; private set; } = "";
        /// <summary>
        /// 客户端UUID创建时间
        /// </summary>
        public string ClientUUIDCreateTime { get; private set; } = "";
        /// <summary>
        /// 服务器IP地址
        /// </summary>
        public string ServerIP { get; private set; } = DEFAULT_SERVER_IP;
        /// <summary>
        /// 服务器IP端口
        /// </summary>
        public int ServerPort { get; private set; } = DEFAULT_SERVER_PORT;
        /// <summary>
        /// 心跳间隔/Heartbeat
        /// </summary>
        public int HeartbeatSeconds { get; private set; } = 30;
        /// <summary>
        /// 连接超时/Timeout
        /// </summary>
        public int TimeoutSeconds { get; private set; } = 5;
        /// <summary>
        /// 构造函数
        /// </summary>
        public CloudClientSettings()
        {
            // An empty result is treated as missing; the create time is read alongside the UUID so
            // a stored UUID keeps its original time.
            ClientUUID = OSShell.RegistryGet(REGISTRY_KEY, REGISTRY_ITEM_CLIENT_UUID);
            ClientUUIDCreateTime = OSShell.RegistryGet(REGISTRY_KEY, REGISTRY_ITEM_CLIENT_CREATETIME);
            ServerIP = OSShell.RegistryGet(REGISTRY_KEY, REGISTRY_ITEM_SERVER_IP);
            // An empty address is replaced by the default and stored, so later runs read it from
            // the registry.
            if (ServerIP == "")
            {
                ServerIP = DEFAULT_SERVER_IP;
                OSShell.RegistrySet(REGISTRY_KEY, REGISTRY_ITEM_SERVER_IP, ServerIP);
            }
            int port = 0;
            // TryParse leaves port at 0 on failure, so both "abc" and "0" fall back to 7200 and
            // overwrite the stored value; any other parsed integer is used unchanged.
            int.TryParse(OSShell.RegistryGet(REGISTRY_KEY, REGISTRY_ITEM_SERVER_PORT), out port);
            if (port == 0)
            {
                ServerPort = DEFAULT_SERVER_PORT;
                OSShell.RegistrySet(REGISTRY_KEY, REGISTRY_ITEM_SERVER_PORT, ServerPort.ToString());
            }
            else
            {
                ServerPort = port;
            }
            // Runs after the server values so that a UUID problem cannot leave the address and
            // port unset.
            GetClientUUID();
        }
        /// <summary>
        /// 尝试加载/创建客户端UUID
        /// </summary>
        private void GetClientUUID()
        {
            // A new UUID is created only when none is stored; an existing one and its create time
            // are kept.
            if (ClientUUID == "")
            {
                try
                {
                    //再生成
                    ClientUUID = "OBSARIX" + OSInfo.RandomCode(8);
                    ClientUUIDCreateTime = OSInfo.Time;
                    if (ClientUUID == "")
                    {
                        throw new Exception("Cannot Generate Client UUID");
                    }
                    // Stored together so the next run reuses the same UUID and create time.
                    OSShell.RegistrySet(REGISTRY_KEY, REGISTRY_ITEM_CLIENT_UUID, ClientUUID);
                    OSShell.RegistrySet(REGISTRY_KEY, REGISTRY_ITEM_CLIENT_CREATETIME, ClientUUIDCreateTime);
                }
                catch (Exception ex)
                {
                    // If storing fails, the generated UUID is still used for this run, but the
                    // next run generates another.
                    LogHelper.Error(GetType(), ex);
                }
            }
        }
        /// <summary>
        /// 打印调试信息
        /// </summary>
        public override string ToString()
        {
            // Multi-line debug text with a header, covering the UUID, its create time, the server
            // IP and the port.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Cloud Client Setting");
            sb.AppendLine("\tClient UUID: " + this.ClientUUID);
            sb.AppendLine("\tClient UUID Create Time: " + this.ClientUUIDCreateTime);
            sb.AppendLine("\tServer IP: " + this.ServerIP);
            sb.AppendLine("\tServer Port: " + this.ServerPort);
            return sb.ToString();
        }
    }
}
