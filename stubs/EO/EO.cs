// Stand-in for the EO.WebBrowser browser engine, a commercial Chromium renderer that no registry here serves.
// It holds only the members that the hotspot window calls and renders nothing: a WebView keeps its address and
// its input filter, and the one engine that all WebViews share records whether it was started or stopped.
// It makes and accepts no licence key and has no licensed mode.
using System;
using EO.WebEngine;

namespace EO.Base
{
    public static class Runtime
    {
        public static void InitWorkerProcessExecutable(string workerProcessExecutable)
        {
        }
    }
}

namespace EO.WebEngine
{
    public enum EngineState
    {
        Stopped,
        Running
    }

    public enum InputMsgTarget
    {
        None,
        Application
    }

    public class Engine
    {
        internal static readonly Engine Default = new Engine();

        public EngineState State { get; private set; }

        public void Start()
        {
            State = EngineState.Running;
        }

        public void Stop(bool force)
        {
            State = EngineState.Stopped;
        }
    }
}

namespace EO.WebBrowser
{
    public static class Runtime
    {
        public static void AddLicense(string license)
        {
        }
    }

    public interface IInputMsgFilter
    {
        InputMsgTarget PreDispatchMsg(int Msg, IntPtr wParam, IntPtr lParam);
    }

    public class LoadFailedEventArgs : EventArgs
    {
        public void UseDefaultMessage()
        {
        }
    }

    public class WebView
    {
        public string Url { get; set; }

        public bool IsLoading => false;

        public IInputMsgFilter InputMsgFilter { get; set; }

        public Engine Engine => Engine.Default;

#pragma warning disable CS0067 // the stand-in loads nothing, so it raises neither event
        public event EventHandler IsLoadingChanged;

        public event EventHandler<LoadFailedEventArgs> LoadFailed;
#pragma warning restore CS0067
    }
}

namespace EO.Wpf
{
    public class WebView : EO.WebBrowser.WebView
    {
    }

    public class WebControl : System.Windows.Controls.Control
    {
        public EO.WebBrowser.WebView WebView { get; set; }
    }
}
