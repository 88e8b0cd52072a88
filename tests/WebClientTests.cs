/*
 * Tests the protected Connection_WebServer of SyvaNo.OverClock.method.WebClient through a subclass
 * that sets its port and path fields and exposes its reply and status fields. One test answers a
 * single request from an in-process HttpListener; the other targets a port where nothing listens.
 */
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class WebClientTests
    {
        private class LocalWebClient : SyvaNo.OverClock.method.WebClient
        {
            public LocalWebClient(int port, string path)
            {
                // Connection_WebServer posts to localhost on this port, at this path followed by
                // the query it is given.
                iPortNumber = port;
                sAbsolutePath = path;
            }

            public bool Call(string query) => Connection_WebServer(query);
            public string Response => sResponseData;
            public string Status => sWebException;
        }

        [Fact]
        public async Task ConnectionWebServer_PostsToLocalhostAndDecodesReply()
        {
            int port = FaqServer.FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            // Serves exactly one request and returns its method, URL and body length; it is
            // awaited only after Call has finished.
            Task<string> served = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                string seen = context.Request.HttpMethod + " " + context.Request.RawUrl + " " + context.Request.ContentLength64;
                byte[] reply = System.Text.Encoding.UTF8.GetBytes("{\"a\":\"x &amp; &lt;y&gt;\"}");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
                return seen;
            });
            LocalWebClient client = new LocalWebClient(port, "/api/status");

            Assert.True(client.Call("?id=1"));

            // A POST with an empty body, with the query appended directly after the path.
            Assert.Equal("POST /api/status?id=1 0", await served);
            // The reply's HTML entities are decoded: "&amp;" becomes "&" and "&lt;y&gt;" becomes
            // "<y>".
            Assert.Equal("{\"a\":\"x & <y>\"}", client.Response);
            Assert.Equal("OK", client.Status);
            listener.Stop();
        }

        [Fact]
        public void ConnectionWebServer_NothingListening_ReportsStatusNameAndStillReturnsTrue()
        {
            // FreePort releases its port again, so nothing is listening there.
            LocalWebClient client = new LocalWebClient(FaqServer.FreePort(), "/api/status");

            Assert.True(client.Call("?id=1"));

            // .NET 10 reports a refused connection as UnknownError (.NET Framework: ConnectFailure).
            Assert.Equal("UnknownError", client.Status);
            // After a failed connection the reply field stays empty.
            Assert.Equal("", client.Response);
        }
    }
}
