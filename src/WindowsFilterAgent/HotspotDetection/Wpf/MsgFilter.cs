using System;
using EO.WebBrowser;
using EO.WebEngine;

namespace WindowsFilterAgent.HotspotDetection.Wpf
{
    class MsgFilter : IInputMsgFilter
    {
        InputMsgTarget EO.WebBrowser.IInputMsgFilter.PreDispatchMsg(int Msg, IntPtr wParam, IntPtr lParam)
        {
            if (Msg == 516 || Msg == 517)
                return InputMsgTarget.None;

            return InputMsgTarget.Application;
        }
    }
}
