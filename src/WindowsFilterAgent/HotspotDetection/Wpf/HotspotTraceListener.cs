using System;
using System.Diagnostics;
using System.Text;

namespace WindowsFilterAgent.HotspotDetection.Wpf
{
    internal sealed class HotspotTraceListener : TraceListener
    {
        [ThreadStatic] private static StringBuilder _messageBuffer;

        public event Action<string> NewTraceArrived;

        public override void Write(string message)
        {
            if (!message.Contains("HotspotMonitor"))
                return;

            if (_messageBuffer == null)
                _messageBuffer = new StringBuilder();

            _messageBuffer.Append(message);
        }

        public override void WriteLine(string message)
        {
            if (!message.Contains("HotspotMonitor"))
                return;

            if (_messageBuffer == null)
                _messageBuffer = new StringBuilder();

            _messageBuffer.AppendLine(message);
            AppendEntry();
        }

        private void AppendEntry()
        {
            if (_messageBuffer == null)
                _messageBuffer = new StringBuilder();

            //The ugly AF StringBuilder API will not die so easily
            var message = _messageBuffer.ToString();
            _messageBuffer.Length = 0;

            //ensure that no trailing new line remains
            if (message.EndsWith(Environment.NewLine))
                message = message.Substring(0, message.Length - Environment.NewLine.Length);

            if (message.Length == 0)
                return;

            NewTraceArrived?.Invoke(message);
        }
    }
}
