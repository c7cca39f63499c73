/*
 * Holds the user-scoped settings through ApplicationSettingsBase: the bound merchant and store,
 * and the paper, margin, scaling and printer choices read by BravaRaSettings. A single
 * synchronized instance is shared through Default. Each property reads and writes its value by
 * name through the base indexer, and the attribute's default text applies until a value is saved.
 * Save reassigns every property to itself before writing.
 */
using System.Configuration;

namespace BravaRa.Properties
{
    /// <summary>
    /// 用户设置（绑定门店、纸张、边距、缩放、打印机）
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance for use from several threads; a separately created new
        /// Settings() loads the saved values instead, which is how the tests check what was
        /// written.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Each value is set again before saving: Mono writes a value that still holds its default
        /// as empty, which would read back as "" after a restart.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
                this[property.Name] = this[property.Name];
            base.Save();
        }

        /// <summary>
        /// The merchant and store fields are filled together when a store is bound and cleared on
        /// unbind, leaving empty strings and zero IDs, as the tests check.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ClientMerchantCode
        {
            get { return (string)this["ClientMerchantCode"]; }
            set { this["ClientMerchantCode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ClientMerchantID
        {
            // The default text "0" is converted to int when the value is first read, so this cast
            // holds even before anything is saved.
            get { return (int)this["ClientMerchantID"]; }
            set { this["ClientMerchantID"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ClientMerchantName
        {
            get { return (string)this["ClientMerchantName"]; }
            set { this["ClientMerchantName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ClientStoreID
        {
            get { return (int)this["ClientStoreID"]; }
            set { this["ClientStoreID"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ClientStoreName
        {
            get { return (string)this["ClientStoreName"]; }
            set { this["ClientStoreName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ClientBindTime
        {
            // Kept as text; it is filled when a store is bound and set back to empty on unbind.
            get { return (string)this["ClientBindTime"]; }
            set { this["ClientBindTime"] = value; }
        }

        /// <summary>
        /// 纸张类型（PaperTypeList的键）
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("A4")]
        public string PaperType
        {
            get { return (string)this["PaperType"]; }
            set { this["PaperType"] = value; }
        }

        /// <summary>
        /// 自定义纸张宽（毫米）
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("210")]
        public float PaperWidth
        {
            // Read only when the paper type maps to Custom; the defaults 210 and 297 are the A4
            // portrait size.
            get { return (float)this["PaperWidth"]; }
            set { this["PaperWidth"] = value; }
        }

        /// <summary>
        /// 自定义纸张高（毫米）
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("297")]
        public float PaperHeight
        {
            get { return (float)this["PaperHeight"]; }
            set { this["PaperHeight"] = value; }
        }

        /// <summary>
        /// 左右边距（毫米）
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float PaperMarginWidth
        {
            get { return (float)this["PaperMarginWidth"]; }
            set { this["PaperMarginWidth"] = value; }
        }

        /// <summary>
        /// 上下边距（毫米）
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float PaperMarginHeight
        {
            get { return (float)this["PaperMarginHeight"]; }
            set { this["PaperMarginHeight"] = value; }
        }

        /// <summary>
        /// 页面缩放（PageScalingList的键）
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("FitSize")]
        public string PageScaling
        {
            // BravaRaSettings parses this as a PdfSinglePageScalingMode name; a name that does not
            // parse prints at actual size.
            get { return (string)this["PageScaling"]; }
            set { this["PageScaling"] = value; }
        }

        /// <summary>
        /// 打印机名称，空为默认打印机
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PrinterName
        {
            get { return (string)this["PrinterName"]; }
            set { this["PrinterName"] = value; }
        }
    }
}
