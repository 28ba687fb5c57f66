using System;
using System.IO;
using WindowsFilterAgent.HotspotDetection.Wpf;
using Xunit;

namespace WindowsFilterAgent.HotspotDetection.Tests
{
    public class AssemblyLoaderTests
    {
        private static readonly string[] EmbeddedTypes =
        {
            "SimpleWifi.Wifi, SimpleWifi",
            "WindowsFilterAgent.HotspotDetection.HotspotMonitor, WindowsFilterAgent.HotspotDetection"
        };

        [Fact]
        public void ExeAloneLoadsItsDependenciesFromItsEmbeddedResources()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // Only the exe and test assemblies are copied, so SimpleWifi and HotspotDetection must
            // come from embedded resources to load.
            foreach (var assembly in new[] {typeof(HotspotTraceListener).Assembly, typeof(AssemblyLoaderTests).Assembly})
                File.Copy(assembly.Location, Path.Combine(folder, Path.GetFileName(assembly.Location)));

            var domain = AppDomain.CreateDomain("exe alone", null, new AppDomainSetup {ApplicationBase = folder});
            try
            {
                domain.DoCallBack(LoadEmbeddedTypes);
                foreach (var typeName in EmbeddedTypes)
                    Assert.Equal(string.Empty, domain.GetData(typeName));
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(folder, true);
            }
        }

        private static void LoadEmbeddedTypes()
        {
            Costura.AssemblyLoader.Attach();
            foreach (var typeName in EmbeddedTypes)
                AppDomain.CurrentDomain.SetData(typeName, Type.GetType(typeName, true).Assembly.Location);
        }
    }
}
