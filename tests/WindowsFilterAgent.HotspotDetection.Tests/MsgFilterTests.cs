using System;
using EO.WebEngine;
using WindowsFilterAgent.HotspotDetection.Wpf;
using Xunit;

namespace WindowsFilterAgent.HotspotDetection.Tests
{
    public class MsgFilterTests
    {
        [Fact]
        public void RightButtonIsKeptFromThePageAndOtherMessagesGoOn()
        {
            var webView = new EO.WebBrowser.WebView { InputMsgFilter = new MsgFilter() };

            // The first two messages are expected to reach no target and the third to pass on to
            // the application.
            Assert.Equal(InputMsgTarget.None, webView.InputMsgFilter.PreDispatchMsg(516, IntPtr.Zero, IntPtr.Zero));
            Assert.Equal(InputMsgTarget.None, webView.InputMsgFilter.PreDispatchMsg(517, IntPtr.Zero, IntPtr.Zero));
            Assert.Equal(InputMsgTarget.Application, webView.InputMsgFilter.PreDispatchMsg(513, IntPtr.Zero, IntPtr.Zero));
        }
    }
}
