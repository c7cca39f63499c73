/*
 * Turns print jobs into PDF files and sends them to the configured printer. PrintPdf saves an
 * incoming PDF stream, PrintHtml renders HTML to a PDF sized to the configured paper minus small
 * allowances, and PrintTestPage uses a PDF shipped beside the executable. All three queue their
 * work with BeginInvoke on the constructor's control, so callers return at once, the job runs on
 * that control's thread, and errors are only logged. Each path ends in PrintPdfFile, which drops
 * blank pages, picks orientation by comparing the first page with the paper, and applies paper
 * size, margins, scaling, printer and copies from the settings.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Spire.Pdf;
using Spire.Pdf.Print;
using System.Drawing.Printing;
using System.Drawing;
using Spire.Pdf.HtmlConverter;
using Spire.Pdf.Graphics;

namespace BravaRa.Printing
{
    class Printer
    {
        public const String OBSARIX_PDF_FILE = "ybsfaq.pdf";

        private BravaRaSettings bravaRaSettings;
        /// <summary>
        /// BeginInvoke needs this control's window handle to exist; queued jobs run one after
        /// another on its thread.
        /// </summary>
        private Control printThreadHandle;

        public Printer(BravaRaSettings setting, Control handle)
        {
            bravaRaSettings = setting;
            printThreadHandle = handle;
        }

        /// <summary>
        /// Keys are PdfSinglePageScalingMode names and values are display labels; a new dictionary
        /// is built on every read.
        /// </summary>
        public static Dictionary<String, String> PageScalingList
        {
            get
            {
                Dictionary<String, String> dic = new Dictionary<String, String>();
                dic.Add(PdfSinglePageScalingMode.ActualSize.ToString(), "不缩放，按实际大小打印");
                dic.Add(PdfSinglePageScalingMode.FitSize.ToString(), "适应纸张大小");
                dic.Add(PdfSinglePageScalingMode.ShrinkToMargin.ToString(), "如果超出纸张大小则缩小");
                return dic;
            }
        }

        /// <summary>
        /// Offers five of the seven PaperType values, keyed by enum name so
        /// OBSARIXSize.GetPaperType can map a stored choice back; A3 and Continuous3Parts are not
        /// offered.
        /// </summary>
        public static Dictionary<String, String> PaperTypeList
        {
            get
            {
                Dictionary<String, String> dic = new Dictionary<String, String>();
                dic.Add(OBSARIXSize.PaperType.ContinuousWhole.ToString(), "一等分针式打印纸（针式A4）");
                dic.Add(OBSARIXSize.PaperType.Continuous2Parts.ToString(), "二等分针式打印纸（针式A5）");
                dic.Add(OBSARIXSize.PaperType.A4.ToString(), "标准A4纸");
                dic.Add(OBSARIXSize.PaperType.A5.ToString(), "标准A5纸");
                dic.Add(OBSARIXSize.PaperType.Custom.ToString(), "自定义纸张");
                return dic;
            }
        }

        public void PrintPdf(MemoryStream pdfStream, short copies)
        {
            printThreadHandle.BeginInvoke(new ThreadStart(() =>
            {
                try
                {
                    LogHelper.Debug(GetType(), "PrintPdf Begin");
                    String pdfFile = GetPdfFileName();
                    FileStream fileStream = new FileStream(pdfFile, FileMode.Create, FileAccess.Write);
                    // MemoryStream.WriteTo copies the whole buffer regardless of Position, and the
                    // caller's stream is closed afterwards, so it cannot be reused.
                    pdfStream.WriteTo(fileStream);
                    pdfStream.Close();
                    fileStream.Close();
                    LogHelper.Log(GetType(), "PrintPdf, " + pdfFile);
                    PrintPdfFile(pdfFile, copies);
                    LogHelper.Debug(GetType(), "PrintPdf End");
                }
                catch (Exception e)
                {
                    LogHelper.Error(GetType(), e);
                }
            }));
        }

        public void PrintHtml(String html, short copies, Boolean isWideMode)
        {
            printThreadHandle.BeginInvoke(new ThreadStart(() =>
            {
                try
                {
                    LogHelper.Debug(GetType(), "PrintHtml Begin");
                    OBSARIXSize paperSize = new OBSARIXSize(bravaRaSettings.PaperSize.mmWidth, bravaRaSettings.PaperSize.mmHeight);
                    OBSARIXSize size = new OBSARIXSize();
                    // The rendered page is the configured paper less 2 mm of width and 8 mm of
                    // height, floored to whole millimetres.
                    float deltaWidth = 2;
                    float deltaHeight = 8;
                    // When the requested mode matches the paper's shape the allowances apply as
                    // is, otherwise width and height swap: A4 paper of 210 x 297 gives 208 x 289
                    // mm for portrait content and 289 x 208 mm when wide mode is requested.
                    if (isWideMode == paperSize.isWide)
                        size.mm((float)Math.Floor(paperSize.mmWidth - deltaWidth), (float)Math.Floor(paperSize.mmHeight - deltaHeight));
                    else
                        size.mm((float)Math.Floor(paperSize.mmHeight - deltaHeight), (float)Math.Floor(paperSize.mmWidth - deltaWidth));
                    String pdfFile = GetPdfFileName();
                    // A fresh OBSARIXSize is built so the type is Custom and all units come from the
                    // floored mm values.
                    SaveHtmlToPdfHQ(html, pdfFile, new OBSARIXSize(size.mmWidth, size.mmHeight));
                    LogHelper.Log(GetType(), "PrintHtml, " + pdfFile);
                    PrintPdfFile(pdfFile, copies);
                    LogHelper.Debug(GetType(), "PrintHtml End");
                }
                catch (Exception e)
                {
                    LogHelper.Error(GetType(), e);
                }
            }));
        }

        public void PrintTestPage() {
            printThreadHandle.BeginInvoke(new ThreadStart(() =>
            {
                try
                {
                    PrintPdfFile(Application.StartupPath + "\\" + OBSARIX_PDF_FILE, 1);
                }
                catch (Exception e)
                {
                    LogHelper.Error(GetType(), e);
                }
            }));
        }

        private String GetPdfFileName()
        {
            // Files accumulate in a pdf folder under the executable, created on demand, and each
            // name carries a timestamp to the second.
            String pdfpath = Application.StartupPath + "\\pdf";
            if (!Directory.Exists(pdfpath)) Directory.CreateDirectory(pdfpath);
            return pdfpath + "\\OBSARIX" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
        }

        private void SaveHtmlToPdf(String html, String filename, OBSARIXSize pdfSize)
        {
            // Renders onto pages measured in points with zero margins, clipping content to the
            // page width and paginating whatever overflows.
            PdfDocument doc = new PdfDocument();
            PdfPageSettings ps = new PdfPageSettings();
            ps.Size = new SizeF(pdfSize.ptWidth, pdfSize.ptHeight);
            ps.Orientation = PdfPageOrientation.Portrait;
            ps.Rotate = PdfPageRotateAngle.RotateAngle0;
            ps.SetMargins(0);
            PdfHtmlLayoutFormat htmlLayoutFormat = new PdfHtmlLayoutFormat();
            htmlLayoutFormat.FitToPage = Clip.Width;
            htmlLayoutFormat.IsWaiting = false;
            htmlLayoutFormat.Layout = PdfLayoutType.Paginate;
            doc.LoadFromHTML(html, true, ps, htmlLayoutFormat);
            doc.SaveToFile(filename);
            doc.Close();
        }

        private void SaveHtmlToPdfHQ(String html, String filename, OBSARIXSize pdfSize)
        {
            HiQPdf.HtmlToPdf htmltoPdfConverter = new HiQPdf.HtmlToPdf();
            // Browser width in pixels at 96 per inch matches the page width, so HTML wraps as it
            // would on paper; 208 mm gives 786 px against a 589 pt page.
            htmltoPdfConverter.BrowserWidth = pdfSize.pxWidth;
            htmltoPdfConverter.BrowserHeight = 0;
            // The print media type makes the renderer apply the HTML's print style rules.
            htmltoPdfConverter.MediaType = "print";
            htmltoPdfConverter.Document.PageSize = new HiQPdf.PdfPageSize(pdfSize.ptWidth, pdfSize.ptHeight);
            // Orientation follows the size's own shape, so the 289 x 208 mm wide case is marked
            // landscape.
            htmltoPdfConverter.Document.PageOrientation = pdfSize.isWide ? HiQPdf.PdfPageOrientation.Landscape : HiQPdf.PdfPageOrientation.Portrait;
            htmltoPdfConverter.Document.Margins = new HiQPdf.PdfMargins(0);
            htmltoPdfConverter.Document.FitPageWidth = true;
            htmltoPdfConverter.Document.ForceFitPageWidth = true;
            htmltoPdfConverter.Document.FitPageHeight = false;
            htmltoPdfConverter.ConvertHtmlToFile(html, null, filename);
        }

        /// <summary>
        /// 向打印机发送Pdf文档
        /// </summary>
        /// <param name="filename"></param>
        private void PrintPdfFile(String filename, short copies)
        {
            PdfDocument doc = new PdfDocument(filename);
            try
            {
                //proc for deleting blank pages
                for (int i = 0; i < doc.Pages.Count; i++)
                {
                    // Decrementing i after a removal re-checks the page that moved into the same
                    // slot: for pages blank, blank, text, both blanks go and the text page is then
                    // seen at index 0.
                    PdfPageBase page = doc.Pages[i];
                    if (page.IsBlank())
                    {
                        doc.Pages.Remove(page);
                        i--;
                    }
                }
                //proc for printing
                if (doc.Pages.Count > 0)//still some left
                {
                    // Reached only when some page survives; if every page was blank nothing
                    // prints, and finally still closes the document.
                    OBSARIXSize firstSize = new OBSARIXSize();
                    // Sizes are compared by shape only: a first page of 842 x 595 pt is wide, A4
                    // paper of 827 x 1169 hundredths is not, so the job is rotated 90 degrees and
                    // printed landscape.
                    firstSize.pt((int)doc.Pages[0].Size.Width, (int)doc.Pages[0].Size.Height);
                    OBSARIXSize paperSize = new OBSARIXSize();
                    // Rebuilding from inch100 values sets isWide directly from those integers.
                    paperSize.inch100(
                        bravaRaSettings.PaperSize.inch100Width, bravaRaSettings.PaperSize.inch100Height
                    );
                    Boolean isLandscape = firstSize.isWide != paperSize.isWide;
                    PdfSinglePageScalingMode scalingMode = bravaRaSettings.GetPageScaling();
                    // Margins come from settings in hundredths of an inch; the margin height is
                    // used for the top and bottom margins and the width for the left and right
                    // ones.
                    int width = bravaRaSettings.PaperMargin.inch100Width;
                    int height = bravaRaSettings.PaperMargin.inch100Height;
                    doc.PageSettings.Rotate = isLandscape ? PdfPageRotateAngle.RotateAngle90 : PdfPageRotateAngle.RotateAngle0;
                    doc.PageSettings.Orientation = isLandscape ? PdfPageOrientation.Landscape : PdfPageOrientation.Portrait;
                    doc.PrintSettings.Landscape = isLandscape;
                    doc.PrintSettings.SelectSinglePageLayout(scalingMode, false);
                    doc.PrintSettings.SetPaperMargins(height, height, width, width);
                    // System.Drawing PaperSize takes hundredths of an inch, matching the inch100
                    // values; its name is only a label.
                    doc.PrintSettings.PaperSize = new PaperSize("BravaRa", paperSize.inch100Width, paperSize.inch100Height);
                    doc.PrintSettings.PrinterName = bravaRaSettings.PrinterName;
                    doc.PrintSettings.Copies = copies;
                    doc.Print();
                }
            }
            finally
            {
                // Closing in finally releases the document even when printing throws.
                doc.Close();
            }
        }
    }
}
