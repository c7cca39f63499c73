/*
 * Holds the merchant and store the client is bound to, loaded from application settings when the
 * object is created and written back on every bind or unbind so the binding survives restarts.
 * Empty strings and zero IDs mean not bound. The dispatcher serializes the public properties into
 * the online message and uses ToString in its log lines.
 */
using System.Linq;
using System.Text;
using BravaRa.Util;

namespace BravaRa.Cloud
{
    /// <summary>
    /// 已绑定的门店
    /// </summary>
    public class CloudClientMerchant
    {
        /// <summary>
        /// 绑定的门店码
        /// </summary>
        public string MerchantCode { get; private set; } = "";
        /// <summary>
        /// 绑定的门店ID
        /// </summary>
        public int MerchantID { get; private set; } = 0;
        /// <summary>
        /// 绑定的门店名
        /// </summary>
        public string MerchantName { get; private set; } = "";
        /// <summary>
        /// 绑定的子门店ID
        /// </summary>
        public int StoreID { get; private set; } = 0;
        /// <summary>
        /// 绑定的子门店名
        /// </summary>
        public string StoreName { get; private set; } = "";
        /// <summary>
        /// 绑定的时间
        /// </summary>
        public string BindTime { get; private set; } = "";
        /// <summary>
        /// 构造函数
        /// </summary>
        public CloudClientMerchant()
        {
            // Loading in the constructor replaces the property initializers with the saved values.
            LoadAppConfig();
        }
        /// <summary>
        /// 绑定门店(置入内存+保存)
        /// </summary>
        public void OnBind(string mcode, int mid, string mname, int sid, string sname)
        {
            MerchantCode = mcode;
            MerchantID = mid;
            MerchantName = mname;
            StoreID = sid;
            StoreName = sname;
            // The bind time is taken here, not from the message, so it records when this client
            // applied the binding.
            BindTime = OSInfo.Time;
            // Persisted on every bind, including a welcome that repeats an existing binding.
            SaveAppConfig();
        }
        /// <summary>
        /// 解绑门店
        /// </summary>
        public void OnUnbind()
        {
            // Clears to the same values the properties start with, so an unbound state looks the
            // same whether it was loaded from settings or set here.
            MerchantCode = "";
            MerchantID = 0;
            MerchantName = "";
            StoreID = 0;
            StoreName = "";
            BindTime = "";
            SaveAppConfig();
        }
        /// <summary>
        /// 加载配置（from application）
        /// </summary>
        private void LoadAppConfig()
        {
            MerchantCode = Properties.Settings.Default.ClientMerchantCode;
            MerchantID = Properties.Settings.Default.ClientMerchantID;
            MerchantName = Properties.Settings.Default.ClientMerchantName;
            StoreID = Properties.Settings.Default.ClientStoreID;
            StoreName = Properties.Settings.Default.ClientStoreName;
            BindTime = Properties.Settings.Default.ClientBindTime;
        }
        /// <summary>
        /// 保存配置（to application）
        /// </summary>
        private void SaveAppConfig()
        {
            Properties.Settings.Default.ClientMerchantCode = MerchantCode;
            Properties.Settings.Default.ClientMerchantID = MerchantID;
            Properties.Settings.Default.ClientMerchantName = MerchantName;
            Properties.Settings.Default.ClientStoreID = StoreID;
            Properties.Settings.Default.ClientStoreName = StoreName;
            Properties.Settings.Default.ClientBindTime = BindTime;
            // All six values are written together in a single save.
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// 打印调试信息
        /// </summary>
        public override string ToString()
        {
            // Multi-line text with a header line, used in bind and unbind log entries.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Cloud Client");
            sb.AppendLine("\tMerchant Code: " + this.MerchantCode);
            sb.AppendLine("\tMerchant ID: " + this.MerchantID);
            sb.AppendLine("\tMerchant Name: " + this.MerchantName);
            sb.AppendLine("\tStore ID: " + this.StoreID);
            sb.AppendLine("\tStore Name: " + this.StoreName);
            sb.AppendLine("\tUUID Bind Time: " + this.BindTime);
            return sb.ToString();
        }
    }
}
