using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using SimpleWifi;

namespace WindowsFilterAgent.HotspotDetection
{
    public sealed class HotspotMonitor
    {
        private const string DefaultHotspotCheckUrl = "http://www.msftconnecttest.com/connecttest.txt";
        private const int RequestTimeout = 5000;
        private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(30);

        private readonly string _hotspotCheckUrl;
        private readonly object _checkLock = new object();
        private Timer _checkTimer;

        public HotspotMonitor(string hotspotCheckUrl)
        {
            _hotspotCheckUrl = hotspotCheckUrl ?? DefaultHotspotCheckUrl;
        }

        public event Action HotspotStatusChanged;

        public bool AccessPointConnected => ConnectedAccessPointName != null;

        public string ConnectedAccessPointName { get; private set; }

        public RequestStatus RequestStatus { get; private set; }

        public void Start()
        {
            // The timer is kept in a field so it is not collected; zero due time runs the first
            // check at once.
            _checkTimer = new Timer(_ => CheckHotspot(), null, TimeSpan.Zero, CheckInterval);
        }

        public void ForceHotspotCheck()
        {
            ThreadPool.QueueUserWorkItem(_ => CheckHotspot());
        }

        private void CheckHotspot()
        {
            // Timer ticks and forced checks can overlap; the lock keeps each compare-and-store
            // whole, and handlers run inside it.
            lock (_checkLock)
            {
                string accessPointName = null;
                try
                {
                    accessPointName = new Wifi().GetAccessPoints().FirstOrDefault(a => a.IsConnected)?.Name;
                }
                catch (Exception ex)
                {
                    // A failed read counts as no access point, and the request is still checked.
                    Trace.WriteLine("HotspotMonitor error: the access points could not be read: " + ex.Message);
                }

                Trace.WriteLine("HotspotMonitor: access point " + (accessPointName ?? "none"));
                var requestStatus = CheckRequest();
                Trace.WriteLine("HotspotMonitor: request status " + requestStatus);

                // Before the first check the name is null and the status NoInternetAccess, so a
                // first check giving those values raises nothing.
                var changed = accessPointName != ConnectedAccessPointName || requestStatus != RequestStatus;

                ConnectedAccessPointName = accessPointName;
                RequestStatus = requestStatus;

                if (changed)
                    HotspotStatusChanged?.Invoke();
            }
        }

        private RequestStatus CheckRequest()
        {
            try
            {
                var request = (HttpWebRequest) WebRequest.Create(_hotspotCheckUrl);
                // A captive portal's redirect must be seen here, not followed.
                request.AllowAutoRedirect = false;
                request.Timeout = RequestTimeout;

                using (var response = (HttpWebResponse) request.GetResponse())
                {
                    var statusCode = (int) response.StatusCode;
                    if (statusCode >= 300 && statusCode < 400)
                    {
                        Trace.WriteLine("HotspotMonitor: redirected to " + response.Headers[HttpResponseHeader.Location]);
                        return RequestStatus.Redirected;
                    }

                    if (statusCode >= 200 && statusCode < 300)
                        return RequestStatus.InternetAccess;

                    Trace.WriteLine("HotspotMonitor error: the request was answered with status " + statusCode);
                }
            }
            catch (Exception ex)
            {
                // GetResponse throws for error statuses and timeouts, so they end here and count
                // as NoInternetAccess.
                Trace.WriteLine("HotspotMonitor error: the request failed: " + ex.Message);
            }

            return RequestStatus.NoInternetAccess;
        }
    }
}
