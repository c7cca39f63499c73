using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BravaRa.Printing;
using BravaRa.Properties;
using Xunit;
using PigDocument = UglyToad.PdfPig.PdfDocument;

// The tests share the user settings, the registry and the printer queue.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BravaRa.Tests
{
    public class PrinterTests
    {
        [Fact]
        public void PrintHtmlPrintsAtThePaperSizeAndDropsBlankPages()
        {
            Settings.Default.PaperType = "A5";
            Settings.Default.PageScaling = "FitSize";
            string html = "<html><body><div style=\"page-break-after:always\">第一页 one</div>"
                + "<div style=\"height:300px\"></div><div style=\"page-break-before:always\">第三页 three</div></body></html>";
            string printed;
            using (Form window = new Form())
            {
                IntPtr handle = window.Handle;
                printed = PrintOnQueue(() => new Printer(new BravaRaSettings(), window).PrintHtml(html, 1, false));
            }
            using (PigDocument pdf = PigDocument.Open(printed))
            {
                Assert.Equal(2, pdf.NumberOfPages);
                // A5 is 5.83 x 8.27 in, 420 x 595 pt; cups-pdf rounds up to whole points.
                Assert.InRange(pdf.GetPage(1).Width, 419, 422);
                Assert.InRange(pdf.GetPage(1).Height, 594, 597);
                Assert.All(pdf.GetPages(), page => Assert.NotEmpty(page.Letters));
            }
        }

        /// <summary>
        /// Runs the job, pumps this thread's window messages as the program's message loop does,
        /// and waits for the PDF that the CUPS "PDF" queue writes into ~/PDF.
        /// </summary>
        internal static string PrintOnQueue(Action job)
        {
            string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            string[] before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            job();
            for (int i = 0; i < 600; i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
                string printed = Directory.Exists(folder)
                    ? Directory.GetFiles(folder, "OBSARIX*").Except(before).FirstOrDefault()
                    : null;
                if (printed != null)
                {
                    Thread.Sleep(500);
                    return printed;
                }
            }
            throw new TimeoutException("nothing printed into " + folder);
        }
    }
}
