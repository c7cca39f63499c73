/*
 * Holds one paper size in five units at once: millimetres, inches, hundredths of an inch, points
 * at 72 per inch and pixels at 96 per inch. Each setter (mm, pt, px, inch, inch100) keeps the unit
 * it was given exactly and converts it to millimetres. It then derives the other units through the
 * static Unit helpers, which round inches to two decimals and truncate to int. Setters return the
 * instance so calls can be chained, and paper applies a preset name and size by calling mm.
 * Printing code builds these sizes from settings to pick page size, orientation and margins.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace BravaRa
{
    class OBSARIXSize
    {
        /// <summary>
        /// 毫米
        /// </summary>
        private float _mmWidth;
        private float _mmHeight;
        /// <summary>
        /// 英寸
        /// </summary>
        private float _inchWidth;
        private float _inchHeight;
        /// <summary>
        /// 0.01英寸
        /// </summary>
        private int _inch100Width;
        private int _inch100Height;
        /// <summary>
        /// PostScript点，72dpi
        /// </summary>
        private int _ptWidth;
        private int _ptHeight;
        private int _pxWidth;
        private int _pxHeight;
        /// <summary>
        /// Starts as Custom and only paper changes it, so the unit setters resize without touching
        /// the type or name.
        /// </summary>
        private PaperType _paperType = PaperType.Custom;
        private String _name = "";
        /// <summary>
        /// True only when width is strictly greater than height; a square size gives false.
        /// </summary>
        private Boolean _isWide;

        public enum PaperType
        {
            Custom,
            A3,
            A4,
            A5,
            ContinuousWhole,
            Continuous2Parts,
            Continuous3Parts
        }

        public OBSARIXSize()
        {
            paper(PaperType.A4);
        }

        public OBSARIXSize(PaperType paperType)
        {
            paper(paperType);
        }

        public OBSARIXSize(float w, float h)
        {
            paper(PaperType.Custom);
            mm(w, h);
        }

        /// <summary>
        /// Example for A4, mm(210, 297): inches 8.27 x 11.69, points 595 x 841 (8.27 * 72 = 595.44,
        /// truncated), pixels 793 x 1122, and isWide is false.
        /// </summary>
        public OBSARIXSize mm(float w, float h)
        {
            _mmWidth = w;
            _mmHeight = h;
            _inchWidth = UnitInch(_mmWidth);
            _inchHeight = UnitInch(_mmHeight);
            _inch100Width = UnitInch100(_mmWidth);
            _inch100Height = UnitInch100(_mmHeight);
            _ptWidth = UnitPt(_mmWidth);
            _ptHeight = UnitPt(_mmHeight);
            _pxWidth = UnitPx(_mmWidth);
            _pxHeight = UnitPx(_mmHeight);
            _isWide = _mmWidth > _mmHeight;
            return this;
        }

        /// <summary>
        /// The given points are kept exactly, millimetres are exact conversions, and the other
        /// units pass through the two-decimal inch rounding: pt(595, 841) gives about 209.9 x 296.7
        /// mm and 8.26 x 11.68 inches.
        /// </summary>
        public OBSARIXSize pt(int w, int h)
        {
            _ptWidth = w;
            _ptHeight = h;
            _mmWidth = w / 72f * 25.4f;
            _mmHeight = h / 72f * 25.4f;
            _inchWidth = UnitInch(_mmWidth);
            _inchHeight = UnitInch(_mmHeight);
            _inch100Width = UnitInch100(_mmWidth);
            _inch100Height = UnitInch100(_mmHeight);
            _pxWidth = UnitPx(_mmWidth);
            _pxHeight = UnitPx(_mmHeight);
            _isWide = _mmWidth > _mmHeight;
            return this;
        }

        /// <summary>
        /// Same pattern as pt at 96 pixels per inch; the given pixel counts are kept while points
        /// are derived from the rounded inches.
        /// </summary>
        public OBSARIXSize px(int w, int h)
        {
            _pxWidth = w;
            _pxHeight = h;
            _mmWidth = w / 96f * 25.4f;
            _mmHeight = h / 96f * 25.4f;
            _inchWidth = UnitInch(_mmWidth);
            _inchHeight = UnitInch(_mmHeight);
            _inch100Width = UnitInch100(_mmWidth);
            _inch100Height = UnitInch100(_mmHeight);
            _ptWidth = UnitPt(_mmWidth);
            _ptHeight = UnitPt(_mmHeight);
            _isWide = _mmWidth > _mmHeight;
            return this;
        }

        /// <summary>
        /// Unlike mm, hundredths of an inch come from the raw inches by truncation, skipping the
        /// two-decimal rounding step.
        /// </summary>
        public OBSARIXSize inch(float w, float h)
        {
            _inchWidth = w;
            _inchHeight = h;
            _inch100Width = (int)(w * 100);
            _inch100Height = (int)(h * 100);
            _mmWidth = w * 25.4f;
            _mmHeight = h * 25.4f;
            _ptWidth = UnitPt(_mmWidth);
            _ptHeight = UnitPt(_mmHeight);
            _pxWidth = UnitPx(_mmWidth);
            _pxHeight = UnitPx(_mmHeight);
            _isWide = _mmWidth > _mmHeight;
            _isWide = w > h; //出于上下边距无较大意义，为照顾打印相关程序，只能将_isWide设为照顾打印服务器的值
            return this;
        }

        /// <summary>
        /// Inches are the given hundredths divided by 100, so inch100(827, 1169) yields 8.27 x
        /// 11.69 inches and 595 x 841 points.
        /// </summary>
        public OBSARIXSize inch100(int w, int h)
        {
            _inchWidth = w / 100f;
            _inchHeight = h / 100f;
            _inch100Width = w;
            _inch100Height = h;
            _mmWidth = w / 100f * 25.4f;
            _mmHeight = h / 100f * 25.4f;
            _ptWidth = UnitPt(_mmWidth);
            _ptHeight = UnitPt(_mmHeight);
            _pxWidth = UnitPx(_mmWidth);
            _pxHeight = UnitPx(_mmHeight);
            _isWide = _mmWidth > _mmHeight;
            _isWide = w > h; //出于上下边距无较大意义，为照顾打印相关程序，只能将_isWide设为照顾打印服务器的值
            return this;
        }

        /// <summary>
        /// 预设纸张类型，根据纸张类型自动设置预设纸张宽高
        /// </summary>
        /// <param name="paperType"></param>
        public OBSARIXSize paper(PaperType paperType)
        {
            // Type and name are set before mm overwrites every unit field; a value outside the
            // listed cases records the type but keeps the previous size and name.
            _paperType = paperType;
            switch (paperType)
            {
                case PaperType.Custom:
                    _name = "自定义";
                    // Custom starts as a one-inch square until a caller sets its real size.
                    mm(25.4f, 25.4f);
                    break;
                case PaperType.A3:
                    _name = "标准A3纸";
                    mm(297, 420);
                    break;
                case PaperType.A4:
                    _name = "标准A4纸";
                    mm(210, 297);
                    break;
                case PaperType.A5:
                    _name = "标准A5纸";
                    mm(148, 210);
                    break;
                case PaperType.ContinuousWhole:
                    _name = "一等分针式打印纸";
                    // The continuous presets share an 8-inch (203.2 mm) width; the 2-part and
                    // 3-part heights are roughly a half and a third of the whole sheet's 279.5 mm.
                    mm(203.2f, 279.5f);
                    break;
                case PaperType.Continuous2Parts:
                    _name = "二等分针式打印纸";
                    mm(203.2f, 139.8f);
                    break;
                case PaperType.Continuous3Parts:
                    _name = "三等分针式打印纸";
                    mm(203.2f, 93f);
                    break;
            }
            return this;
        }

        /// <summary>
        /// Maps a stored enum name back to a PaperType by exact, case-sensitive comparison; null,
        /// empty or unknown text falls through to Custom.
        /// </summary>
        public static PaperType GetPaperType(String paperType)
        {
            if (paperType == PaperType.A3.ToString()) return PaperType.A3;
            else if (paperType == PaperType.A4.ToString()) return PaperType.A4;
            else if (paperType == PaperType.A5.ToString()) return PaperType.A5;
            else if (paperType == PaperType.ContinuousWhole.ToString()) return PaperType.ContinuousWhole;
            else if (paperType == PaperType.Continuous2Parts.ToString()) return PaperType.Continuous2Parts;
            else if (paperType == PaperType.Continuous3Parts.ToString()) return PaperType.Continuous3Parts;
            else return PaperType.Custom;
        }

        public PaperType paperType
        {
            get
            {
                return _paperType;
            }
        }

        public String name
        {
            get
            {
                return _name;
            }
        }

        public float mmWidth
        {
            get
            {
                return _mmWidth;
            }
        }

        public float mmHeight
        {
            get
            {
                return _mmHeight;
            }
        }

        public float inchWidth
        {
            get
            {
                return _inchWidth;
            }
        }

        public float inchHeight
        {
            get
            {
                return _inchHeight;
            }
        }

        public int inch100Width
        {
            get
            {
                return _inch100Width;
            }
        }

        public int inch100Height
        {
            get
            {
                return _inch100Height;
            }
        }

        public int pxWidth
        {
            get
            {
                return _pxWidth;
            }
        }

        public int pxHeight
        {
            get
            {
                return _pxHeight;
            }
        }

        public int ptWidth
        {
            get
            {
                return _ptWidth;
            }
        }

        public int ptHeight
        {
            get
            {
                return _ptHeight;
            }
        }

        public Boolean isWide
        {
            get
            {
                return _isWide;
            }
        }

        /// <summary>
        /// Math.Round here uses its default to-even midpoint rule, so every derived unit below
        /// inherits a step of 0.01 inch.
        /// </summary>
        public static float UnitInch(float mm)
        {
            return (float)Math.Round(mm / 25.4f, 2);
        }

        /// <summary>
        /// Each int helper multiplies the rounded inches and truncates toward zero, so fractional
        /// points or pixels are dropped, not rounded.
        /// </summary>
        public static int UnitInch100(float mm)
        {
            return (int)(UnitInch(mm) * 100);
        }

        public static int UnitPt(float mm)
        {
            return (int)(UnitInch(mm) * 72);
        }

        public static int UnitPx(float mm)
        {
            // Printer uses this pixel width as the HTML renderer's browser width so layout matches
            // the page width.
            return (int)(UnitInch(mm) * 96);
        }
    }
}
