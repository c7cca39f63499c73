/*
 * Turns the print settings stored in Settings.Default into the paper size, margins, printer name
 * and page scaling used for printing. Every property and method reads the stored values again on
 * each call, so a change to Settings.Default shows at the next read.
 */
using System;
using Spire.Pdf.Print;
using BravaRa.Properties;

namespace BravaRa
{
    /// <summary>
    /// 打印设置（纸张、边距、缩放、打印机），保存在用户设置中
    /// </summary>
    class BravaRaSettings
    {
        /// <summary>
        /// 纸张大小：预设纸张类型（PaperTypeList），自定义纸张取设置中的宽高（毫米）
        /// </summary>
        public OBSARIXSize PaperSize
        {
            get
            {
                // A PaperType that GetPaperType maps to Custom takes its size from PaperWidth and
                // PaperHeight; any other type builds the size from the type alone.
                OBSARIXSize.PaperType type = OBSARIXSize.GetPaperType(Settings.Default.PaperType);
                if (type == OBSARIXSize.PaperType.Custom)
                    return new OBSARIXSize(Settings.Default.PaperWidth, Settings.Default.PaperHeight);
                return new OBSARIXSize(type);
            }
        }

        /// <summary>
        /// 页边距（毫米）：宽为左右边距，高为上下边距
        /// </summary>
        public OBSARIXSize PaperMargin
        {
            get { return new OBSARIXSize(Settings.Default.PaperMarginWidth, Settings.Default.PaperMarginHeight); }
        }

        /// <summary>
        /// 打印机名称，空为默认打印机
        /// </summary>
        public String PrinterName
        {
            get { return Settings.Default.PrinterName; }
        }

        /// <summary>
        /// 页面缩放方式（PageScalingList），无法识别时不缩放
        /// </summary>
        public PdfSinglePageScalingMode GetPageScaling()
        {
            PdfSinglePageScalingMode mode;
            // A stored text that does not parse as a PdfSinglePageScalingMode name, such as an
            // empty string, falls back to ActualSize; the default text FitSize parses.
            if (Enum.TryParse(Settings.Default.PageScaling, out mode))
                return mode;
            return PdfSinglePageScalingMode.ActualSize;
        }
    }
}
