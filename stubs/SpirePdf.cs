// Stand-in for Spire.PDF, which NuGet does not serve. It holds only the members that
// BravaRa.Printing.Printer calls: pages are read with PdfPig, HTML goes through the HiQPdf
// stand-in (wkhtmltopdf) and printing is handed on to CUPS `lp`.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using Spire.Pdf.Graphics;
using Spire.Pdf.HtmlConverter;
using Spire.Pdf.Print;
using PigDocument = UglyToad.PdfPig.PdfDocument;

namespace Spire.Pdf
{
    public enum PdfPageOrientation
    {
        Portrait,
        Landscape
    }

    public enum PdfPageRotateAngle
    {
        RotateAngle0,
        RotateAngle90,
        RotateAngle180,
        RotateAngle270
    }

    public class PdfPageSettings
    {
        /// <summary>
        /// Page size in points.
        /// </summary>
        public SizeF Size { get; set; } = new SizeF(595, 842);
        public PdfPageOrientation Orientation { get; set; }
        public PdfPageRotateAngle Rotate { get; set; }
        public float Margin { get; private set; }

        public void SetMargins(float margin)
        {
            Margin = margin;
        }
    }

    public class PdfPageBase
    {
        private readonly UglyToad.PdfPig.Content.Page page;

        internal PdfPageBase(UglyToad.PdfPig.Content.Page page)
        {
            this.page = page;
        }

        internal int Number
        {
            get { return page.Number; }
        }

        /// <summary>
        /// Page size in points.
        /// </summary>
        public SizeF Size
        {
            get { return new SizeF((float)page.Width, (float)page.Height); }
        }

        /// <summary>
        /// True when nothing is drawn on the page: no text, no image and no path but a white fill
        /// (wkhtmltopdf paints each page's background white).
        /// </summary>
        public bool IsBlank()
        {
            return page.Letters.Count == 0 && !page.GetImages().Any()
                && !page.Paths.Any(p => p.IsStroked || (p.IsFilled && !IsWhite(p.FillColor)));
        }

        private static bool IsWhite(UglyToad.PdfPig.Graphics.Colors.IColor color)
        {
            return color != null && color.ToRGBValues() == (1, 1, 1);
        }
    }

    public class PdfPageCollection
    {
        private readonly List<PdfPageBase> pages = new List<PdfPageBase>();

        internal PdfPageCollection(IEnumerable<PdfPageBase> pages)
        {
            this.pages.AddRange(pages);
        }

        public int Count
        {
            get { return pages.Count; }
        }

        public PdfPageBase this[int index]
        {
            get { return pages[index]; }
        }

        public void Remove(PdfPageBase page)
        {
            pages.Remove(page);
        }

        internal IEnumerable<int> Numbers
        {
            get { return pages.Select(p => p.Number); }
        }
    }

    public class PdfDocument
    {
        private readonly PigDocument document;
        private readonly string fileName;
        private string html;

        public PdfPageCollection Pages { get; }
        public PdfPageSettings PageSettings { get; private set; } = new PdfPageSettings();
        public PdfPrintSettings PrintSettings { get; } = new PdfPrintSettings();

        public PdfDocument()
        {
            Pages = new PdfPageCollection(new PdfPageBase[0]);
        }

        public PdfDocument(string fileName)
        {
            this.fileName = fileName;
            document = PigDocument.Open(fileName);
            Pages = new PdfPageCollection(document.GetPages().Select(p => new PdfPageBase(p)));
        }

        /// <summary>
        /// Unlike Spire.PDF, which lays the HTML out into the document's pages here, this stub only
        /// keeps the HTML and settings for SaveToFile; autoDetectPageBreak and layoutFormat are
        /// ignored and Pages stays as the constructor built it.
        /// </summary>
        public void LoadFromHTML(string html, bool autoDetectPageBreak, PdfPageSettings settings, PdfHtmlLayoutFormat layoutFormat)
        {
            this.html = html;
            PageSettings = settings;
        }

        /// <summary>
        /// Writes the HTML given to LoadFromHTML as a PDF file with pages of PageSettings.Size.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            HiQPdf.HtmlToPdf converter = new HiQPdf.HtmlToPdf();
            converter.Document.PageSize = new HiQPdf.PdfPageSize(PageSettings.Size.Width, PageSettings.Size.Height);
            converter.Document.Margins = new HiQPdf.PdfMargins(PageSettings.Margin);
            converter.ConvertHtmlToFile(html, null, fileName);
        }

        /// <summary>
        /// Sends the pages left in Pages to the printer through `lp`.
        /// </summary>
        public void Print()
        {
            PdfPrintSettings s = PrintSettings;
            CultureInfo inv = CultureInfo.InvariantCulture;
            // Paper size and margins are held in hundredths of an inch; lp gets the paper in
            // inches (827 by 1169 gives Custom.8.27x11.69in) and the margins in points through
            // integer division (50 gives 36, 30 gives 21).
            string args = string.Format(inv, "-n {0} -o media=Custom.{1}x{2}in -o print-scaling={3} -o page-top={4} -o page-bottom={5} -o page-left={6} -o page-right={7}",
                s.Copies, s.PaperSize.Width / 100f, s.PaperSize.Height / 100f, s.Scaling,
                s.MarginTop * 72 / 100, s.MarginBottom * 72 / 100, s.MarginLeft * 72 / 100, s.MarginRight * 72 / 100);
            if (!string.IsNullOrEmpty(s.PrinterName))
                args = "-d \"" + s.PrinterName + "\" " + args;
            if (s.Landscape)
                args += " -o landscape";
            // Removed pages are left out by listing the one-based numbers of the kept ones, for
            // example -P 1,3 after page 2 is removed; with nothing removed, the whole file prints.
            if (Pages.Count < document.NumberOfPages)
                args += " -P " + string.Join(",", Pages.Numbers);
            using (Process lp = Process.Start(new ProcessStartInfo("lp", args + " \"" + HiQPdf.HtmlToPdf.HostPath(fileName) + "\"") { UseShellExecute = false }))
            {
                lp.WaitForExit();
                if (lp.ExitCode != 0)
                {
                    throw new InvalidOperationException("lp exited with " + lp.ExitCode);
                }
            }
        }

        public void Close()
        {
            if (document != null)
                document.Dispose();
        }
    }
}

namespace Spire.Pdf.Print
{
    public enum PdfSinglePageScalingMode
    {
        ActualSize,
        FitSize,
        ShrinkToMargin
    }

    public class PdfPrintSettings
    {
        public bool Landscape { get; set; }
        public PaperSize PaperSize { get; set; } = new PaperSize("A4", 827, 1169);
        public string PrinterName { get; set; } = "";
        public short Copies { get; set; } = 1;
        internal string Scaling { get; private set; } = "fit";
        internal int MarginTop { get; private set; }
        internal int MarginBottom { get; private set; }
        internal int MarginLeft { get; private set; }
        internal int MarginRight { get; private set; }

        /// <summary>
        /// Maps the scaling mode to CUPS print-scaling.
        /// </summary>
        public void SelectSinglePageLayout(PdfSinglePageScalingMode mode, bool customScaling)
        {
            Scaling = mode == PdfSinglePageScalingMode.ActualSize ? "none" : mode == PdfSinglePageScalingMode.FitSize ? "fit" : "auto-fit";
        }

        /// <summary>
        /// Margins in hundredths of an inch.
        /// </summary>
        public void SetPaperMargins(int top, int bottom, int left, int right)
        {
            MarginTop = top;
            MarginBottom = bottom;
            MarginLeft = left;
            MarginRight = right;
        }
    }
}

namespace Spire.Pdf.Graphics
{
    public enum PdfLayoutType
    {
        Paginate,
        OnePage
    }
}

namespace Spire.Pdf.HtmlConverter
{
    public enum Clip
    {
        None,
        Width,
        Height,
        Both
    }

    public class PdfHtmlLayoutFormat
    {
        public Clip FitToPage { get; set; }
        public bool IsWaiting { get; set; }
        public PdfLayoutType Layout { get; set; }
    }
}
