// Stand-in for the HiQPdf HTML to PDF converter, which NuGet does not serve. It holds only the
// members that BravaRa.Printing.Printer calls and hands the conversion on to wkhtmltopdf.
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace HiQPdf
{
    public enum PdfPageOrientation
    {
        Portrait,
        Landscape
    }

    /// <summary>
    /// Page size in points, given in its final width and height.
    /// </summary>
    public class PdfPageSize
    {
        public float Width { get; }
        public float Height { get; }

        public PdfPageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// The same margin in points on every side.
    /// </summary>
    public class PdfMargins
    {
        public float All { get; }

        public PdfMargins(float all)
        {
            All = all;
        }
    }

    public class PdfDocumentControl
    {
        public PdfPageSize PageSize { get; set; } = new PdfPageSize(595, 842);
        public PdfPageOrientation PageOrientation { get; set; }
        public PdfMargins Margins { get; set; } = new PdfMargins(0);
        public bool FitPageWidth { get; set; }
        public bool ForceFitPageWidth { get; set; }
        public bool FitPageHeight { get; set; }
    }

    public class HtmlToPdf
    {
        public int BrowserWidth { get; set; }
        public int BrowserHeight { get; set; }
        public string MediaType { get; set; } = "screen";
        public PdfDocumentControl Document { get; } = new PdfDocumentControl();

        /// <summary>
        /// Writes the HTML as a PDF file with pages of Document.PageSize. wkhtmltopdf reads the
        /// HTML from its standard input; a wkhtmltopdf built on unpatched Qt ignores the browser
        /// width and media type, and always lays out for print.
        /// </summary>
        public void ConvertHtmlToFile(string html, string baseUrl, string pdfFile)
        {
            string margin = Points(Document.Margins.All);
            string args = string.Format("-q --encoding utf-8 --page-width {0} --page-height {1} -T {2} -B {2} -L {2} -R {2} --viewport-size {3}x{4}{5} - \"{6}\"",
                Points(Document.PageSize.Width), Points(Document.PageSize.Height), margin,
                BrowserWidth, BrowserHeight, MediaType == "print" ? " --print-media-type" : "", HostPath(pdfFile));
            ProcessStartInfo info = new ProcessStartInfo("wkhtmltopdf", args);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.EnvironmentVariables["QT_QPA_PLATFORM"] = "offscreen";
            using (Process process = Process.Start(info))
            {
                using (StreamWriter input = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false)))
                {
                    input.Write(html);
                }
                process.WaitForExit();
                if (!File.Exists(pdfFile))
                {
                    throw new IOException("wkhtmltopdf exited with " + process.ExitCode + " and wrote no " + pdfFile);
                }
            }
        }

        /// <summary>
        /// The path as a program of this host takes it: the caller joins paths with backslashes,
        /// which Mono maps (MONO_IOMAP) but wkhtmltopdf and lp do not.
        /// </summary>
        internal static string HostPath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        private static string Points(float value)
        {
            return value.ToString(CultureInfo.InvariantCulture) + "pt";
        }
    }
}
