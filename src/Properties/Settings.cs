using System.Configuration;

namespace BravaRa.Properties
{
    /// <summary>
    /// 用户设置（绑定门店、纸张、边距、缩放、打印机），默认值在 App.config 的 userSettings 中
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        public string ClientMerchantCode
        {
            get { return (string)this["ClientMerchantCode"]; }
            set { this["ClientMerchantCode"] = value; }
        }

        [UserScopedSetting]
        public int ClientMerchantID
        {
            get { return (int)this["ClientMerchantID"]; }
            set { this["ClientMerchantID"] = value; }
        }

        [UserScopedSetting]
        public string ClientMerchantName
        {
            get { return (string)this["ClientMerchantName"]; }
            set { this["ClientMerchantName"] = value; }
        }

        [UserScopedSetting]
        public int ClientStoreID
        {
            get { return (int)this["ClientStoreID"]; }
            set { this["ClientStoreID"] = value; }
        }

        [UserScopedSetting]
        public string ClientStoreName
        {
            get { return (string)this["ClientStoreName"]; }
            set { this["ClientStoreName"] = value; }
        }

        [UserScopedSetting]
        public string ClientBindTime
        {
            get { return (string)this["ClientBindTime"]; }
            set { this["ClientBindTime"] = value; }
        }

        /// <summary>
        /// 纸张类型（PaperTypeList的键）
        /// </summary>
        [UserScopedSetting]
        public string PaperType
        {
            get { return (string)this["PaperType"]; }
            set { this["PaperType"] = value; }
        }

        /// <summary>
        /// 自定义纸张宽（毫米）
        /// </summary>
        [UserScopedSetting]
        public float PaperWidth
        {
            get { return (float)this["PaperWidth"]; }
            set { this["PaperWidth"] = value; }
        }

        /// <summary>
        /// 自定义纸张高（毫米）
        /// </summary>
        [UserScopedSetting]
        public float PaperHeight
        {
            get { return (float)this["PaperHeight"]; }
            set { this["PaperHeight"] = value; }
        }

        /// <summary>
        /// 左右边距（毫米）
        /// </summary>
        [UserScopedSetting]
        public float PaperMarginWidth
        {
            get { return (float)this["PaperMarginWidth"]; }
            set { this["PaperMarginWidth"] = value; }
        }

        /// <summary>
        /// 上下边距（毫米）
        /// </summary>
        [UserScopedSetting]
        public float PaperMarginHeight
        {
            get { return (float)this["PaperMarginHeight"]; }
            set { this["PaperMarginHeight"] = value; }
        }

        /// <summary>
        /// 页面缩放（PageScalingList的键）
        /// </summary>
        [UserScopedSetting]
        public string PageScaling
        {
            get { return (string)this["PageScaling"]; }
            set { this["PageScaling"] = value; }
        }

        /// <summary>
        /// 打印机名称，空为默认打印机
        /// </summary>
        [UserScopedSetting]
        public string PrinterName
        {
            get { return (string)this["PrinterName"]; }
            set { this["PrinterName"] = value; }
        }
    }
}
