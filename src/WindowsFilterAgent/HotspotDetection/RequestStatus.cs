namespace WindowsFilterAgent.HotspotDetection
{
    public enum RequestStatus
    {
        /// <summary>
        /// The default value, so it is also the monitor's status before any check.
        /// </summary>
        NoInternetAccess,
        InternetAccess,
        Redirected
    }
}
