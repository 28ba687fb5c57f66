namespace WindowsFilterAgent.HotspotDetection.Wpf
{
    internal enum LogLevel
    {
        Info,
        Debug
    }
}
