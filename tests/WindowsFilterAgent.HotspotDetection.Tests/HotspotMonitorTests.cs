using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SimpleWifi;
using WindowsFilterAgent.HotspotDetection.Wpf;
using Xunit;

namespace WindowsFilterAgent.HotspotDetection.Tests
{
    public class HotspotMonitorTests
    {
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);

        [Fact]
        public void AnswersGiveTheirRequestStatus()
        {
            var lines = CollectTraceLines(() =>
            {
                HotspotMonitor monitor;
                using (var server = new CheckServer(200))
                {
                    monitor = new HotspotMonitor(server.Url);
                    WaitForStatusChange(monitor, monitor.Start);
                    Assert.Equal(RequestStatus.InternetAccess, monitor.RequestStatus);
                }

                // The server is closed now, so the request fails and the status drops to
                // NoInternetAccess.
                WaitForStatusChange(monitor, monitor.ForceHotspotCheck);
                Assert.Equal(RequestStatus.NoInternetAccess, monitor.RequestStatus);
            });

            // The failed request is traced with the error prefix.
            Assert.Contains(lines, l => l.StartsWith("HotspotMonitor error: "));
        }

        [Fact]
        public void LoggingInAtTheHotspotGivesInternetAccess()
        {
            using (var server = new CheckServer(302))
            {
                var monitor = new HotspotMonitor(server.Url);
                WaitForStatusChange(monitor, monitor.Start);
                Assert.Equal(RequestStatus.Redirected, monitor.RequestStatus);
                // Compared against the machine's real Wi-Fi state, which may be null.
                Assert.Equal(new Wifi().GetAccessPoints().FirstOrDefault(a => a.IsConnected)?.Name, monitor.ConnectedAccessPointName);

                server.StatusCode = 200;
                WaitForStatusChange(monitor, monitor.ForceHotspotCheck);
                Assert.Equal(RequestStatus.InternetAccess, monitor.RequestStatus);
            }
        }

        [Fact]
        public void TraceListenerPassesOnTheMonitorsLinesOneByOne()
        {
            var lines = CollectTraceLines(() =>
            {
                Trace.WriteLine("an unrelated line");
                using (var server = new CheckServer(302))
                {
                    var monitor = new HotspotMonitor(server.Url);
                    WaitForStatusChange(monitor, monitor.Start);
                }
            });

            Assert.Contains("HotspotMonitor: redirected to " + CheckServer.LoginPage, lines);
            Assert.Contains("HotspotMonitor: request status Redirected", lines);
            // The unrelated line written above must not reach the collected lines.
            Assert.All(lines, l => Assert.StartsWith("HotspotMonitor", l));
            // Each trace line arrives as its own entry, never joined with another.
            Assert.DoesNotContain(lines, l => l.Contains("\n"));
        }

        private static ConcurrentQueue<string> CollectTraceLines(Action action)
        {
            // Trace lines are written from timer and pool threads, hence a concurrent queue.
            var lines = new ConcurrentQueue<string>();
            var listener = new HotspotTraceListener();
            listener.NewTraceArrived += lines.Enqueue;
            Trace.Listeners.Add(listener);
            try
            {
                action();
            }
            finally
            {
                // Removed even on failure so later tests do not feed this queue.
                Trace.Listeners.Remove(listener);
            }

            return lines;
        }

        private static void WaitForStatusChange(HotspotMonitor monitor, Action check)
        {
            using (var changed = new ManualResetEventSlim())
            {
                // Subscribed before the check starts so an immediate change is not missed.
                monitor.HotspotStatusChanged += changed.Set;
                check();
                Assert.True(changed.Wait(Patience), "HotspotStatusChanged was not raised");
                monitor.HotspotStatusChanged -= changed.Set;
            }
        }

        private sealed class CheckServer : IDisposable
        {
            public const string LoginPage = "http://127.0.0.1/login";

            private readonly HttpListener _listener = new HttpListener();

            public CheckServer(int statusCode)
            {
                StatusCode = statusCode;
                // Port 0 lets the system pick a free port; it is released again for HttpListener
                // to bind.
                var freePort = new TcpListener(IPAddress.Loopback, 0);
                freePort.Start();
                var prefix = "http://127.0.0.1:" + ((IPEndPoint) freePort.LocalEndpoint).Port + "/";
                freePort.Stop();

                Url = prefix + "connecttest.txt";
                _listener.Prefixes.Add(prefix);
                _listener.Start();
                // Background, so a blocked GetContext never keeps the test process alive.
                new Thread(Serve) {IsBackground = true}.Start();
            }

            public string Url { get; }

            /// <summary>
            /// Written by the test thread and read by the serving thread.
            /// </summary>
            public volatile int StatusCode;

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        // Throws once Dispose closes the listener, which ends the loop.
                        var context = _listener.GetContext();
                        context.Response.StatusCode = StatusCode;
                        if (StatusCode == 302)
                            context.Response.RedirectLocation = LoginPage;
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // the listener was closed
                }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
