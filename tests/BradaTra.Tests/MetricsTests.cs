/*
 * Tests the static Metrics API against a local HttpListener that answers every request with one
 * fixed body and records what it received, then checks both what Metrics sent and what it
 * returned. Metrics keeps its settings between calls, so each test calls Metrics.Initialize with
 * its own server's host before doing anything else. Together the tests cover the posted event JSON
 * and its Authorization header, the blocking Track, false results when the server rejects the
 * event or sends broken text, nulls from Timestamp, and disabled tracking that sends nothing but
 * logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BradaTra;
using BradaTra.Diagnostics;
using Xunit;

namespace BradaTra.Tests
{
    /// <summary>
    /// The static Metrics API against a local HttpListener. Metrics is one shared instance, so
    /// these tests stay in one class, which xunit does not run in parallel.
    /// </summary>
    public class MetricsTests
    {
        private static readonly Token Token = new Token { Type = "Bearer", Value = "secret" };
        private static readonly App App = new App { Id = "Demo", Name = "Demo App", Version = "1.2.3" };
        private static readonly Device Device = new Device { Ssid = "home-wifi", Sn = "SN-42" };

        [Fact]
        public async Task TrackAsyncPostsTheEvent()
        {
            using (TestServer server = new TestServer("{\"code\":201}"))
            {
                Metrics.Initialize(server.Host, Token, App, Device);

                Assert.True(await Metrics.TrackAsync("gaga", (int)XwEventType.Login, "Login", 1765432100000, 15));

                Received request = Assert.Single(server.Requests);
                Assert.Equal("POST", request.Method);
                Assert.Equal("/xiaowei/client/v1/event", request.Path);
                Assert.Equal("Bearer secret", request.Authorization);
                // The expected text fixes the key order (app, device, event, user) and requires
                // whole numbers: startAt 1765432100000 and duration 15 must appear with no decimal
                // point.
                Assert.Equal("{\"app\":{\"id\":\"Demo\",\"name\":\"Demo App\",\"version\":\"1.2.3\"},\"device\":{\"ssid\":\"home-wifi\",\"sn\":\"SN-42\"},"
                    + "\"event\":{\"id\":2,\"content\":\"Login\",\"startAt\":1765432100000,\"duration\":15},\"user\":\"gaga\"}", request.Body);
            }
        }

        [Fact]
        public void TrackSendsTheEventBlocking()
        {
            using (TestServer server = new TestServer("{\"code\":201}"))
            {
                Metrics.Initialize(server.Host, Token, App, Device);

                Assert.True(Metrics.Track("gaga", (int)XwEventType.Launch, "Launch"));

                // With only user, type and content given, Launch must be sent as event id 1.
                Assert.Contains("\"event\":{\"id\":1,\"content\":\"Launch\"", Assert.Single(server.Requests).Body);
            }
        }

        [Fact]
        public async Task TrackAsyncFailsOnRejectionBrokenAnswerOrMissingSetup()
        {
            using (TestServer server = new TestServer("{\"code\":400}"))
            {
                Metrics.Initialize(server.Host, Token, App, Device);
                Assert.False(await Metrics.TrackAsync("gaga", 1));

                // The server keeps running, so the next reply is non-JSON text, and TrackAsync
                // must return false rather than throw.
                server.Answer = "<html>busy</html>";
                Assert.False(await Metrics.TrackAsync("gaga", 1));
                Assert.Equal(2, server.Requests.Count);

                // A null device must stop TrackAsync before it sends anything, which is why the
                // request count stays at 2.
                Metrics.Initialize(server.Host, Token, App, null);
                Assert.False(await Metrics.TrackAsync("gaga", 1));
                Assert.Equal(2, server.Requests.Count);
            }
        }

        [Fact]
        public async Task TimestampReadsTheServersTimestamp()
        {
            using (TestServer server = new TestServer("{\"timestamp\":1765432100123}"))
            {
                Metrics.Initialize(server.Host, Token, null, null);

                Assert.Equal(1765432100123, await Metrics.Timestamp());

                Received request = Assert.Single(server.Requests);
                Assert.Equal("GET", request.Method);
                Assert.Equal("/xiaowei/client/v1/timestamp", request.Path);
            }
        }

        [Fact]
        public async Task TimestampIsNullOnMissingFieldTokenOrServer()
        {
            using (TestServer server = new TestServer("{\"time\":1}"))
            {
                Metrics.Initialize(server.Host, Token, null, null);
                Assert.Null(await Metrics.Timestamp());

                // A null token must give null without any request, so the server still holds only
                // the first one.
                Metrics.Initialize(server.Host, null, null, null);
                Assert.Null(await Metrics.Timestamp());
                Assert.Single(server.Requests);
            }

            // The using block has already closed the listener, and a freshly probed port has
            // nothing listening on it, so the connection fails and Timestamp must still return
            // null.
            Metrics.Initialize("http://127.0.0.1:" + FreePort(), Token, null, null);
            Assert.Null(await Metrics.Timestamp());
        }

        [Fact]
        public async Task DisabledTrackingSendsNothingAndLogs()
        {
            List<string> lines = new List<string>();
            Action<string> listen = lines.Add;
            using (TestServer server = new TestServer("{\"code\":201}"))
            {
                Metrics.Initialize(server.Host, Token, App, Device);
                Metrics.IsEnabled = false;
                Debug.LogReceived += listen;
                try
                {
                    Assert.False(await Metrics.TrackAsync("gaga", 1));
                }
                finally
                {
                    // Both IsEnabled and LogReceived are shared static state, so they are restored
                    // in finally; otherwise a failed assertion would leave tracking off or a stray
                    // handler attached for later tests.
                    Metrics.IsEnabled = true;
                    Debug.LogReceived -= listen;
                }
                Assert.Empty(server.Requests);
                // The log line must match this text exactly, prefix and spacing included.
                Assert.Contains("[BradaTra] : Track:Disabled", lines);
            }
        }

        /// <summary>
        /// Binding to port 0 makes the operating system choose a free port, which is read back and
        /// released so it can be used later.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private sealed record Received(string Method, string Path, string Authorization, string Body);

        /// <summary>
        /// Answers every request with Answer and keeps what it got.
        /// </summary>
        private sealed class TestServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Each server instance probes its own port, so servers in different tests do not share
            /// a host.
            /// </summary>
            public readonly string Host = "http://127.0.0.1:" + FreePort();
            public readonly List<Received> Requests = new List<Received>();
            public string Answer;

            public TestServer(string answer)
            {
                Answer = answer;
                listener.Prefixes.Add(Host + "/");
                listener.Start();
                // Serve runs in the background and handles requests one at a time, so Requests
                // keeps them in arrival order.
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    using (StreamReader reader = new StreamReader(context.Request.InputStream))
                    {
                        // The request is recorded before the reply is written, so once the client
                        // has its answer the record is already in Requests for the assertions.
                        Requests.Add(new Received(context.Request.HttpMethod, context.Request.Url.AbsolutePath,
                            context.Request.Headers["Authorization"], await reader.ReadToEndAsync()));
                    }
                    byte[] answer = Encoding.UTF8.GetBytes(Answer);
                    // The length is set before the body is written so the client knows where the
                    // response ends.
                    context.Response.ContentLength64 = answer.Length;
                    await context.Response.OutputStream.WriteAsync(answer);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
