using System.Windows;

namespace WindowsFilterAgent.HotspotDetection.Wpf
{
    public partial class App : Application
    {
        /// <summary>
        /// Runs before App is first used, so embedded assemblies resolve from then on.
        /// </summary>
        static App()
        {
            Costura.AssemblyLoader.Attach();
        }
    }
}
