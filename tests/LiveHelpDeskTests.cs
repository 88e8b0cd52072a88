using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Xml;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the FAQ stand-in on a free loopback port and keeps every line it prints.
    /// </summary>
    public sealed class FaqServer : IDisposable
    {
        public readonly int Port = FreePort();
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public FaqServer()
        {
            process = Start("FaqService.dll", Path.GetTempPath(), Port.ToString(), "helpdesk", "secret", Path.Combine(AppContext.BaseDirectory, "faq.json"));
            // The handler runs on another thread while tests read Lines, hence the lock; a null
            // Data marks the end of the stream and is skipped.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            // Polls for up to about ten seconds (100 tries, 100 ms apart) and returns at the first
            // accepted connection; if none succeeds the constructor still returns and the tests
            // fail later.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", Port).Dispose(); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// The trailing "?" lets LiveHelpDesk append its own query, which starts with "&amp;" (as
        /// in "/faq?&amp;dType=..."), and lets a test put "run=..." first.
        /// </summary>
        public string Url => "http://127.0.0.1:" + Port + "/faq?";

        /// <summary>
        /// Returns a snapshot copied under the lock, so callers can enumerate it while new lines
        /// arrive.
        /// </summary>
        public string[] Lines { get { lock (lines) return lines.ToArray(); } }

        // The stand-in's lines arrive through a pipe, a moment after its reply.
        public bool Printed(string line)
        {
            // Waits up to about five seconds (50 tries of 100 ms) for the line.
            for (int i = 0; i < 50 && !Lines.Contains(line); i++) Thread.Sleep(100);
            return Lines.Contains(line);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Process Start(string dll, string workDir, params string[] args)
        {
            // ArgumentList passes each argument as one unit, so a product name with spaces and
            // parentheses reaches the program intact.
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = workDir, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
            foreach (string arg in args) info.ArgumentList.Add(arg);
            return Process.Start(info);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    public class LiveHelpDeskTests : IClassFixture<FaqServer>
    {
        private const string Product = "Sample Board (MS-0001)";
        private readonly FaqServer server;
        private readonly string workDir = Directory.CreateTempSubdirectory().FullName;
        private readonly string infoFile;

        public LiveHelpDeskTests(FaqServer server)
        {
            this.server = server;
            // Off Windows the info folder is this single name in the working directory, and the
            // file lands beside it under the folder's name plus FAQList.xml.
            Directory.CreateDirectory(Path.Combine(workDir, "PELRAVEL\\LiveUpdate\\DL_INFO\\"));
            infoFile = Path.Combine(workDir, "PELRAVEL\\LiveUpdate\\DL_INFO\\FAQList.xml");
        }

        private static string Today => DateTime.Now.ToString("yyyy/MM/dd");

        /// <summary>
        /// Reading all output before WaitForExit keeps the child from blocking on a full pipe.
        /// </summary>
        private string Run(params string[] args)
        {
            Process process = FaqServer.Start("LiveHelpDesk.dll", workDir, args);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        [Fact]
        public void WrongArgumentCount_PrintsUsageAndWritesNothing()
        {
            // Four arguments instead of five; the only entry left in workDir is the info folder
            // made by the constructor.
            string output = Run(server.Url, "helpdesk", "secret", Product);

            Assert.StartsWith("LiveHelpDesk.exe [option1] [option2] [option3] [option4] [option5]", output);
            Assert.Single(Directory.GetFileSystemEntries(workDir));
        }

        [Fact]
        public void FirstFetch_WritesTenFaqsAPageWithEveryAttribute()
        {
            Assert.Equal("", Run(server.Url, "helpdesk", "secret", Product, "www"));

            // The product name arrives URL-encoded (space as %20, parentheses as %28 and %29),
            // followed by productLine=mb, the language and page=none.
            Assert.True(server.Printed("GET /faq?&dType=get_faq_list&productName=Sample%20Board%20%28MS-0001%29&productLine=mb&lang=www&page=none"));
            XmlDocument doc = new XmlDocument();
            doc.Load(infoFile);
            Assert.Equal(Today, ((XmlElement)doc.SelectSingleNode("root/date")).GetAttribute("last_scan"));
            XmlNodeList pages = doc.SelectNodes("root/PageNum");
            // The twelve matching entries are split ten to a page: page 1 holds 10 FAQs, page 2
            // the remaining 2.
            Assert.Equal(new[] { "1", "2" }, pages.Cast<XmlElement>().Select(page => page.GetAttribute("PageID")));
            Assert.Equal(10, pages[0].ChildNodes.Count);
            Assert.Equal(2, pages[1].ChildNodes.Count);

            JsonElement[] expected = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "faq.json"))).RootElement
                .EnumerateArray().Where(entry => entry.GetProperty("productName").GetString() == Product && entry.GetProperty("lang").GetString() == "www").ToArray();
            XmlElement[] faqs = doc.SelectNodes("root/PageNum/FAQ").Cast<XmlElement>().ToArray();
            Assert.Equal(12, faqs.Length);
            for (int i = 0; i < faqs.Length; i++)
            {
                foreach (string name in new[] { "UniqueId", "title", "publishdate", "text", "url", "type", "productFaqUrl" })
                    Assert.Equal(expected[i].GetProperty(name).GetString(), faqs[i].GetAttribute(name));
            }
            // The file belongs under the working directory, not beside the program binaries.
            Assert.False(File.Exists(Path.Combine(AppContext.BaseDirectory, "FAQList.xml")));
        }

        [Fact]
        public void StaleFile_IsFetchedAgain()
        {
            // A last_scan date before today makes the file due for a new download.
            File.WriteAllText(infoFile, "<root><date last_scan=\"2000/01/01\" /></root>");

            Run(server.Url, "helpdesk", "secret", Product, "www");

            XmlDocument doc = new XmlDocument();
            doc.Load(infoFile);
            Assert.Equal(Today, ((XmlElement)doc.SelectSingleNode("root/date")).GetAttribute("last_scan"));
            Assert.Equal(12, doc.SelectNodes("root/PageNum/FAQ").Count);
        }

        /// <summary>
        /// Three files that must not trigger a download: one scanned today, one with pages but no
        /// date, and one that fails to parse, which prints a line starting with " error: ".
        /// </summary>
        [Theory]
        [InlineData("<root><date last_scan=\"{today}\" /></root>", "")]
        [InlineData("<root><PageNum PageID=\"1\" /></root>", "")]
        [InlineData("not xml", " error: ")]
        public void ExistingFile_NotDueForRefresh_IsLeftAsItWasWithoutRequest(string content, string printed)
        {
            content = content.Replace("{today}", Today);
            File.WriteAllText(infoFile, content);
            // A query of this run's own, since an earlier test's request line may still be on its way.
            string run = "run=" + Guid.NewGuid();

            // With the run id first in the URL, every request this run makes carries it in its
            // request line.
            string output = Run(server.Url + run, "helpdesk", "secret", Product, "www");

            Assert.StartsWith(printed, output);
            Assert.Equal(content, File.ReadAllText(infoFile));
            // The stand-in prints requests in order: once this later one is printed, any of the run's was too.
            new HttpClient().GetAsync(server.Url + run + "&after").Wait();
            Assert.True(server.Printed("GET /faq?" + run + "&after"));
            // Only the marker request mentions the run, so LiveHelpDesk made no request of its
            // own.
            Assert.Single(server.Lines, line => line.Contains(run));
        }

        [Theory]
        [InlineData("wrong", Product, "ProtocolError")]
        [InlineData("secret", "Unknown Board (MS-9999)", "")]
        public void FailedOrEmptyDownload_WritesNothing(string password, string product, string printed)
        {
            Assert.Equal(printed, Run(server.Url, "helpdesk", password, product, "www").Trim());

            Assert.False(File.Exists(infoFile));
        }
    }
}
