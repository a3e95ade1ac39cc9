/*
 * Runs SRestRequest calls against an HttpListener on a loopback port and checks how each reply
 * lands in the result. The constructor starts the listener and a background Serve thread. Serve
 * answers by path with a 403 JSON failure, a fixed file body, or a JSON echo of the method, path,
 * query and body. Dispose stops the listener, which ends that thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Xunit;

namespace PelraVio.Tests.Mivinex
{
    /// <summary>
    /// SRestRequest against a small HTTP listener on 127.0.0.1 that answers with what it received.
    /// </summary>
    public class RestRequestTests : IDisposable
    {
        public class Echo
        {
            public string method { get; set; }
            public string path { get; set; }
            public string query { get; set; }
            public string body { get; set; }
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;

        public RestRequestTests()
        {
            // Request paths are joined to this base, so "customer/c1" arrives as
            // "/api/customer/c1".
            _url = "http://127.0.0.1:" + FreePort() + "/api/";
            _listener.Prefixes.Add(_url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Port 0 lets the system pick an unused port, and the listener stops at once, so a later
        /// connect to that port finds nothing listening.
        /// </summary>
        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose stops the listener, which is how this thread
                // exits.
                try { ctx = _listener.GetContext(); } catch (Exception) { return; }
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                string path = ctx.Request.Url.AbsolutePath;
                string reply;
                if (path.EndsWith("/refused"))
                {
                    ctx.Response.StatusCode = 403;
                    reply = "{\"success\":false,\"msg\":\"no right\"}";
                }
                else if (path.EndsWith("/file.bin"))
                {
                    reply = "file-content";
                }
                else
                {
                    // The body is escaped so that quotes in a JSON body cannot break this
                    // hand-built reply, and the tests unescape it. The total of 7 is checked on
                    // the result.
                    reply = "{\"success\":false,\"total\":7,\"data\":{\"method\":\"" + ctx.Request.HttpMethod + "\",\"path\":\"" + path
                        + "\",\"query\":\"" + ctx.Request.Url.Query + "\",\"body\":\"" + Uri.EscapeDataString(body) + "\"}}";
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                // file.bin replies with 12 bytes, which is the length Download reports.
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        [Fact]
        public void GetPostPutDelete_ParseTheReplyIntoTheResult()
        {
            var req = new SRestRequest(_url);
            // For a GET, AddParameter becomes the query string and AddUrlSegment fills {id},
            // giving path /api/customer/c1 and query ?skip=10.
            IResult<Echo> got = req.AddParameter("skip", 10).AddUrlSegment("id", "c1").GET<Echo>("customer/{id}");
            Assert.True(got.success);
            Assert.Equal(7, got.total);
            Assert.Equal("GET", got.data.method);
            Assert.Equal("/api/customer/c1", got.data.path);
            Assert.Equal("?skip=10", got.data.query);
            Assert.Contains("\"method\":\"GET\"", got.content);

            IResult<Echo> posted = req.AddParameter("name", "Ann").POST<Echo>("customer");
            Assert.Equal("POST", posted.data.method);
            // On a POST the parameter goes form-encoded into the body instead.
            Assert.Equal("name=Ann", Uri.UnescapeDataString(posted.data.body));

            IResult<Echo> put = req.AddJsonString("{\"a\":1}").PUT<Echo>("customer/c1");
            Assert.Equal("PUT", put.data.method);
            Assert.Equal("{\"a\":1}", Uri.UnescapeDataString(put.data.body));

            IResult deleted = req.DELETE("customer/c1");
            Assert.True(deleted.success);
            // Without a type argument, the data comes back as a dictionary of the JSON object's
            // fields.
            Assert.Equal("DELETE", ((System.Collections.Generic.Dictionary<string, object>)deleted.data)["method"]);
        }

        [Fact]
        public void ParametersDoNotCarryOverToTheNextRequest()
        {
            var req = new SRestRequest(_url);
            req.AddParameter("skip", 10).GET<Echo>("a");
            // The second GET has an empty query, which shows that parameters are cleared once a
            // request is sent.
            Assert.Equal("", req.GET<Echo>("b").data.query);
        }

        [Fact]
        public void ANonOkStatusFailsWithTheServersMessage()
        {
            IResult<Echo> res = new SRestRequest(_url).GET<Echo>("refused");
            Assert.False(res.success);
            Assert.Equal("no right", res.msg);
            // The msg comes from the 403 body, and connect_error stays false because the server
            // answered.
            Assert.False(res.connect_error);
        }

        [Fact]
        public void ARefusedConnectionIsAConnectError()
        {
            // Nothing listens on a port from FreePort, so the connection is refused.
            IResult<Echo> res = new SRestRequest("http://127.0.0.1:" + FreePort() + "/").GET<Echo>("customer");
            Assert.False(res.success);
            Assert.True(res.connect_error);
        }

        [Fact]
        public void Download_SavesTheFileAndKeepsAnExistingOne()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string save = Path.Combine(dir, "sub", "f.bin");
            long length;
            // The sub folder does not exist yet, so Download must create it.
            Assert.True(new SRestRequest(_url).Download("file.bin", save, out length));
            Assert.Equal("file-content", File.ReadAllText(save));
            Assert.Equal(12, length);
            File.WriteAllText(save, "kept");
            // With the file already present, Download still returns true but leaves the file's
            // content as it is.
            Assert.True(new SRestRequest(_url).Download("file.bin", save));
            Assert.Equal("kept", File.ReadAllText(save));
            Directory.Delete(dir, true);
        }
    }
}
