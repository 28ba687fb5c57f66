using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using EO.WebBrowser;
using EO.Wpf;
using LogLevel = WindowsFilterAgent.HotspotDetection.Wpf.LogLevel;
using ServicePointManager = System.Net.ServicePointManager;
using Timer = System.Windows.Forms.Timer;
using Window = System.Windows.Window;

namespace WindowsFilterAgent.HotspotDetection.Wpf
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly HotspotMonitor _hotspotMonitor;
        private readonly HotspotTraceListener _hotspotTraceListener;
        private WebControl _webControl;

        public MainWindow()
        {
            var currentExe = string.Empty;
            using (var currentProcess = Process.GetCurrentProcess())
                currentExe = currentProcess.MainModule.FileName;
            
            if (!Path.GetFileName(currentExe).Equals("WindowsFilterAgent.HotspotDetection.Wpf.exe"))
            {
                var oldExes = Directory.GetFiles(Path.GetDirectoryName(currentExe), "WindowsFilterAgent.HotspotDetection.Wpf*.exe", SearchOption.TopDirectoryOnly).Where(f => !f.Equals(currentExe));

                foreach (var o in oldExes)
                {
                    foreach (var p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(o)))
                    using (p)
                    {
                        p.Kill();
                        p.WaitForExit();
                    }

                    File.Delete(o);
                }

                using (var p = Process.Start(new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments =
                        "/c taskkill.exe /f /im \"" + Path.GetFileName(currentExe) + "\" & ren \"" + currentExe + "\" WindowsFilterAgent.HotspotDetection.Wpf.exe & \"" +
                        Path.Combine(Path.GetDirectoryName(currentExe), "WindowsFilterAgent.HotspotDetection.Wpf.exe") + "\" & exit",
                    CreateNoWindow = true,
                    UseShellExecute = false
                }))
                    p.WaitForExit();
            }

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch
            {
                // ignored
            }
            using (var currentProcess = Process.GetCurrentProcess())
                EO.Base.Runtime.InitWorkerProcessExecutable(Path.Combine(Path.GetTempPath(), Path.GetFileName(currentProcess.MainModule.FileName)));

            EO.WebBrowser.Runtime.AddLicense("YOUR_EO_LICENSE_KEY");
            
            InitializeComponent();

            foreach (var level in Enum.GetNames(typeof (LogLevel)))
                LogLevelComboBox.Items.Add(level);

            LogLevelComboBox.SelectedIndex = 1;
            //create our trace listener
            _hotspotTraceListener = new HotspotTraceListener();
            _hotspotTraceListener.NewTraceArrived += HotspotTraceListener_NewTraceArrived;
            Trace.Listeners.Add(_hotspotTraceListener);

            _hotspotMonitor = new HotspotMonitor(null);

            _hotspotMonitor.HotspotStatusChanged += _hotspotMonitor_HotspotStatusChanged;

            SetAccessPointLabelState(_hotspotMonitor.AccessPointConnected, _hotspotMonitor.ConnectedAccessPointName);
            SetHotspotWindowState();
            _hotspotMonitor.Start();
        }
        
        private void WebView_LoadFailed(object sender, LoadFailedEventArgs e)
        {
            e.UseDefaultMessage();
        }

        private void WebView_IsLoadingChanged(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                HotspotBrowserProgressBar.IsIndeterminate = _webControl.WebView.IsLoading;
            }));
        }

        private void HotspotTraceListener_NewTraceArrived(string message)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (message.Contains("HotspotMonitor error") && LogLevelComboBox.SelectedIndex == 0)
                    return;

                var logTextBoxString = new StringBuilder(LogTextBox.Text);
                logTextBoxString.AppendLine(message);
                
                LogTextBox.Text = logTextBoxString.ToString();
            }));
        }

        private void _hotspotMonitor_HotspotStatusChanged()
        {
            SetAccessPointLabelState(_hotspotMonitor.AccessPointConnected, _hotspotMonitor.ConnectedAccessPointName);
            SetHotspotWindowState();
        }
        
        private void SetHotspotWindowState()
        {
           
            
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {

                var state = new StringBuilder();

                state.Append("You are" + (_hotspotMonitor.AccessPointConnected ? string.Empty : " not") + " connected to the hotspot");
                state.Append(_hotspotMonitor.RequestStatus == RequestStatus.Redirected ? "." : " and" + (_hotspotMonitor.RequestStatus == RequestStatus.InternetAccess ? string.Empty : " do not") + " have internet access.");

                //we need to use an un-styled access text label to prevent subsequent label repetitions
                var accessTextLabel = new AccessText {Text = state.ToString()};
                //ensure insertion of a line breaking point on possible overflows
                accessTextLabel.TextWrapping = TextWrapping.Wrap;

                HotspotLabel.Content = accessTextLabel;

                if ((_hotspotMonitor.AccessPointConnected && _hotspotMonitor.RequestStatus == RequestStatus.Redirected)
                    || KeepBrowserVisibleCheckBox.IsChecked.GetValueOrDefault())
                {
                    if (_webControl == null)
                    {
                        _webControl = new WebControl();
                        _webControl.WebView = new EO.WebBrowser.WebView
                        {
                            InputMsgFilter = new MsgFilter()
                        };
                        _webControl.WebView.IsLoadingChanged += WebView_IsLoadingChanged;
                        _webControl.WebView.LoadFailed += WebView_LoadFailed;

                        BrowserHolder.Children.Add(_webControl);
                    }

                    if (_webControl.WebView.Engine.State != EO.WebEngine.EngineState.Running)
                    {
                        _webControl.WebView.Engine.Start();
                        _webControl.WebView = new EO.Wpf.WebView(); //control needs a new child control after its WebView has been recreated
                        _webControl.WebView.InputMsgFilter = new MsgFilter(); //need to re-assign input filter after new Web view has been created
                        _webControl.WebView.IsLoadingChanged += WebView_IsLoadingChanged;
                        _webControl.WebView.LoadFailed += WebView_LoadFailed;
                    }

                    _webControl.WebView.Url = UrlToUseTextBox.Text;
                    HotspotBrowser.Visibility = Visibility.Visible;
                }
                else
                {
                    if (_webControl != null && _webControl.WebView.Engine.State!=EO.WebEngine.EngineState.Stopped)
                        _webControl.WebView.Engine.Stop(true);

                    HotspotBrowser.Visibility = Visibility.Hidden;
                }
            }));
        }

        private void LogTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                LogTextBox.CaretIndex = LogTextBox.Text.Length;
                LogTextBox.ScrollToEnd();
            }));
        }

        private void ClearLogsButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                LogTextBox.Text = string.Empty;
            }));
        }

        private void ExportLogsButton_Click(object sender, RoutedEventArgs e)
        {
            using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog {Filter = @"Text file (*.txt)|*.txt"})
            {
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    File.WriteAllText(saveFileDialog.FileName, LogTextBox.Text);
                }
            }
        }

        private void SetAccessPointLabelState(bool connectedToAccessPoint, string accessPointName)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (connectedToAccessPoint)
                {
                    AccessPointLabel.Visibility = Visibility.Visible;
                    AccessPointLabel.Content = "Connected to access point: " + accessPointName;
                }
                else
                    AccessPointLabel.Visibility = Visibility.Collapsed;
            }));
        }

        private void CheckHotspotButton_Click(object sender, RoutedEventArgs e)
        {
            _hotspotMonitor.ForceHotspotCheck();
        }

        private void RefreshBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            if (_webControl != null)
                _webControl.WebView.Url = UrlToUseTextBox.Text;
        }

        private void KeepBrowserVisibleCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetHotspotWindowState();
        }

        private void KeepBrowserVisibleCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SetHotspotWindowState();
        }
    }
}
