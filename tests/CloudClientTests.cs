/*
 * Drives a CloudClient against a TcpListener on a free loopback port that the test owns. The
 * constructor writes that address into the CloudServerIP and CloudServerPort registry values
 * before the client is built. Each test starts the client, accepts its connection and exchanges
 * raw JSON over the socket. The tests cover the online greeting and welcome, bind and unbind kept
 * in saved settings, heartbeat ping and pong counts, print jobs whose pages come from a local HTTP
 * server, and log lines for refused URLs and rejects.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BravaRa.Cloud;
using BravaRa.Printing;
using BravaRa.Properties;
using BravaRa.Util;
using Newtonsoft.Json.Linq;
using UglyToad.PdfPig.Content;
using Xunit;

namespace BravaRa.Tests
{
    /// <summary>
    /// Runs CloudClient as the window joins it, against this test's own server on 127.0.0.1.
    /// </summary>
    public sealed class CloudClientTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, which is read back from LocalEndpoint after Start.
        /// </summary>
        private readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        private readonly Form window = new Form();
        private readonly CloudClient client;
        private NetworkStream connection;

        public CloudClientTests()
        {
            log4net.Config.XmlConfigurator.Configure();
            server.Start();
            // These values are written under HKEY_CURRENT_USER, and Dispose does not remove them.
            OSShell.RegistrySet(@"SOFTWARE\solrebex", "CloudServerIP", "127.0.0.1");
            OSShell.RegistrySet(@"SOFTWARE\solrebex", "CloudServerPort", ((IPEndPoint)server.LocalEndpoint).Port.ToString());
            // Reading Handle creates the native window without showing the form;
            // Control.BeginInvoke throws on a form that has no handle yet.
            IntPtr handle = window.Handle;
            client = new CloudClient(new Printer(new BravaRaSettings(), window));
        }

        public void Dispose()
        {
            client.Stop();
            server.Stop();
            window.Dispose();
        }

        [Fact]
        public void OnlineIsWelcomedAndStopCloses()
        {
            // Connect returns the client's first message, which must be the online greeting
            // carrying its UUID, app name and merchant info.
            JObject online = Connect();
            Assert.Equal("online", (string)online["type"]);
            Assert.Equal(client.Settings.ClientUUID, (string)online["client_uuid"]);
            Assert.Equal("BravaRa", (string)online["client_info"]["AppName"]);
            Assert.NotNull(online["merchant_info"]["MerchantCode"]);
            Send("{\"type\": \"welcome\", \"data\": {\"client_id\": \"s1\", \"client_auth\": \"a1\", \"merchant_code\": \"M9\", "
                + "\"merchant_id\": 9, \"merchant_name\": \"店\", \"store_id\": 2, \"store_name\": \"分店\"}}");
            // The welcome is handled away from the test thread, so the test polls instead of
            // asserting at once.
            WaitFor(() => client.Status.LastSessionID == "s1");
            Assert.True(client.Status.IsConnected);
            Assert.Equal("a1", client.Status.LastAuthCode);
            Assert.Equal("M9", client.Merchant.MerchantCode);
            // A fresh Settings object loads the saved values, so this proves the merchant code was
            // saved and not only kept in memory.
            Assert.Equal("M9", new Settings().ClientMerchantCode);
            client.Stop();
            Assert.False(client.Status.IsConnected);
            // A Read that returns 0 bytes means the client closed its end of the socket on Stop.
            Assert.Equal(0, connection.Read(new byte[16], 0, 16));
        }

        [Fact]
        public void BindAndUnbindAreKept()
        {
            Connect();
            // A message without the fields it needs fails alone: the next one is still received.
            Send("{\"type\": \"welcome\", \"data\": {\"client_id\": \"s2\", \"client_auth\": \"a2\"}}");
            WaitFor(() => client.Status.LastSessionID == "s2");
            Send("{\"type\": \"bind\", \"data\": {\"merchant_code\": \"B1\", \"merchant_id\": 11, \"merchant_name\": \"服装店\", "
                + "\"store_id\": 3, \"store_name\": \"一号店\"}}");
            WaitFor(() => client.Merchant.MerchantCode == "B1");
            Settings saved = new Settings();
            Assert.Equal(11, saved.ClientMerchantID);
            Assert.Equal("一号店", saved.ClientStoreName);
            // BindTime is only checked for being non-empty, since its text depends on the clock.
            Assert.NotEqual("", saved.ClientBindTime);
            Send("{\"type\": \"unbind\"}");
            WaitFor(() => client.Merchant.MerchantCode == "");
            saved = new Settings();
            Assert.Equal(0, saved.ClientMerchantID);
            Assert.Equal("", saved.ClientBindTime);
        }

        [Fact]
        public void HeartbeatPingsAndCountsPongs()
        {
            Connect();
            // Waits up to 40 seconds, so the client's next message after the greeting must be its
            // heartbeat ping within that time.
            JObject ping = Receive(40);
            Assert.Equal("ping", (string)ping["type"]);
            Send("{\"type\": \"pong\"}");
            // LastPings is checked after the pong is counted, so it still being 1 means no second
            // ping went out meanwhile.
            WaitFor(() => client.Status.LastPongs == 1);
            Assert.Equal(1, client.Status.LastPings);
        }

        [Fact]
        public void PrintDownloadsThePageAndPrintsIt()
        {
            // Set on the shared Default without saving, so BravaRaSettings reads A4 for these jobs
            // whatever an earlier run stored.
            Settings.Default.PaperType = "A4";
            HttpListener web = new HttpListener();
            // A listener on port 0 finds a free port and is stopped at once so that HttpListener
            // can take that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            web.Prefixes.Add("http://127.0.0.1:" + port + "/");
            web.Start();
            ManualResetEvent firstAsked = new ManualResetEvent(false);
            ManualResetEvent release = new ManualResetEvent(false);
            // A request for /one.html signals that it has arrived, then holds its reply until
            // release is set or 30 seconds pass, which keeps the first job downloading.
            AsyncCallback serve = result =>
            {
                HttpListenerContext context = web.EndGetContext(result);
                if (context.Request.Url.AbsolutePath == "/one.html")
                {
                    firstAsked.Set();
                    release.WaitOne(30000);
                }
                byte[] page = Encoding.UTF8.GetBytes("<html><head><meta charset=\"utf-8\"></head><body>云打印 cloud print</body></html>");
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            };
            // Each BeginGetContext serves one request, so two are queued, one for each job.
            web.BeginGetContext(serve, null);
            web.BeginGetContext(serve, null);
            Connect();
            // The second job (portrait) comes while the first one's page (landscape) is downloading.
            string second = PrinterTests.PrintOnQueue(() =>
            {
                Send("{\"type\": \"print\", \"data\": {\"name\": \"t\", "
                    + "\"content\": \"http://127.0.0.1:" + port + "/one.html\", \"copies\": 1, \"landscape\": true}}");
                // Blocks until /one.html has been requested, so the second job is sent while the
                // first one's download is held.
                firstAsked.WaitOne(10000);
                Send("{\"type\": \"print\", \"data\": {\"name\": \"t\", "
                    + "\"content\": \"http://127.0.0.1:" + port + "/two.html\", \"copies\": 1, \"landscape\": false}}");
            });
            string first = PrinterTests.PrintOnQueue(() => release.Set());
            web.Stop();
            // The landscape job's PDF still has one A4 page of portrait height: 297 / 25.4 × 72 ≈
            // 841.9 points, hence the range 841 to 843.
            using (UglyToad.PdfPig.PdfDocument pdf = UglyToad.PdfPig.PdfDocument.Open(first))
            {
                Assert.Equal(1, pdf.NumberOfPages);
                Assert.InRange(pdf.GetPage(1).Height, 841, 843);
            }
            // The landscape job is turned on the A4 sheet: its line runs down the sheet, not across.
            Assert.False(LineRunsAcross(first));
            Assert.True(LineRunsAcross(second));
        }

        /// <summary>
        /// Compares the horizontal and vertical spread of the letter positions on page 1: one line
        /// of text spreads wider in X than in Y when it runs across the page. A page with no
        /// letters fails the test.
        /// </summary>
        private static bool LineRunsAcross(string file)
        {
            using (UglyToad.PdfPig.PdfDocument pdf = UglyToad.PdfPig.PdfDocument.Open(file))
            {
                Letter[] letters = pdf.GetPage(1).Letters.ToArray();
                Assert.NotEmpty(letters);
                return letters.Max(l => l.Location.X) - letters.Min(l => l.Location.X)
                    > letters.Max(l => l.Location.Y) - letters.Min(l => l.Location.Y);
            }
        }

        [Fact]
        public void RefusedUrlAndRejectAreLogged()
        {
            // A fresh GUID makes this run's log lines unique, since the log file is not cleared
            // between runs.
            string mark = Guid.NewGuid().ToString("N");
            Connect();
            Send("{\"type\": \"print\", \"data\": {\"name\": \"t\", \"content\": \"file:///tmp/" + mark + "\", \"copies\": 1, \"landscape\": false}}");
            WaitFor(() => Log().Contains("Unsupported Print Url - file:///tmp/" + mark));
            Send("{\"type\": \"reject\", \"data\": {\"reason\": \"" + mark + "\"}}");
            // The pattern allows whitespace or a line break between the brace and "reason", so the
            // data object may be logged indented.
            WaitFor(() => Regex.IsMatch(Log(), "Message Received - Reject - \\{\\s*\"reason\": \"" + mark));
        }

        private JObject Connect()
        {
            client.Start();
            // Blocks with no timeout until the client, started just before, connects.
            TcpClient accepted = server.AcceptTcpClient();
            connection = accepted.GetStream();
            return Receive(10);
        }

        private JObject Receive(int seconds)
        {
            connection.ReadTimeout = seconds * 1000;
            byte[] buffer = new byte[65536];
            // Each message is taken to arrive whole in a single Read of at most 64 KB and is
            // parsed as one JSON object; if the timeout passes first, Read throws an IOException.
            int length = connection.Read(buffer, 0, buffer.Length);
            return JObject.Parse(Encoding.UTF8.GetString(buffer, 0, length));
        }

        private void Send(string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message);
            // Sent as raw UTF-8 JSON, with no delimiter or length prefix added.
            connection.Write(data, 0, data.Length);
        }

        private static string Log()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", "BravaRa.log");
            // FileShare.ReadWrite lets the log be read while log4net still holds it open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 100 ms up to 100 times, about 10 seconds, then checks once more so that
            // a late success still passes.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }
    }
}
