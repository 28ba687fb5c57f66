using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        private static readonly object nullCacheLock = new object();

        private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();

        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        private static int isAttached;


        private static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }

            return culture.Name;
        }

        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        private static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            if (fullname.EndsWith(".compressed"))
            {
                using (var compressedStream = executingAssembly.GetManifestResourceStream(fullname))
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    var memoryStream = new MemoryStream();
                    CopyTo(deflateStream, memoryStream);
                    memoryStream.Position = 0;

                    return memoryStream;
                }
            }

            return executingAssembly.GetManifestResourceStream(fullname);
        }

        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            var resourceName = default(string);
            return resourceNames.TryGetValue(name, out resourceName) ? LoadStream(resourceName) : null;
        }

        private static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            return buffer;
        }

        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
            }

            byte[] assemblyData;
            using (var assemblyStream = LoadStream(assemblyNames, assemblyName))
            {
                if (assemblyStream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(assemblyStream);
            }

            using (var symbolsStream = LoadStream(symbolNames, assemblyName))
            {
                if (symbolsStream != null)
                {
                    var symbolsData = ReadStream(symbolsStream);
                    return Assembly.Load(assemblyData, symbolsData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            var lockTaken = default(bool);

            Monitor.Enter(nullCacheLock, ref lockTaken);

            try
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(nullCacheLock); lockTaken = false;
            }

            var requestedAssemblyName = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var resolvedAssembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (resolvedAssembly == null)
            {
                Monitor.Enter(nullCacheLock, ref lockTaken);

                try
                {
                    nullCache[e.Name] = true;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(nullCacheLock); lockTaken = false;
                }

                if (requestedAssemblyName.Flags == AssemblyNameFlags.Retargetable)
                {
                    resolvedAssembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return resolvedAssembly;
        }

        static AssemblyLoader()
        {
            assemblyNames.Add("eo.base", "costura.eo.base.dll.compressed");
            assemblyNames.Add("eo.webbrowser", "costura.eo.webbrowser.dll.compressed");
            assemblyNames.Add("eo.webbrowser.wpf", "costura.eo.webbrowser.wpf.dll.compressed");
            assemblyNames.Add("eo.webengine", "costura.eo.webengine.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("simplewifi", "costura.simplewifi.dll.compressed");
            assemblyNames.Add("windowsfilteragent.hotspotdetection", "costura.windowsfilteragent.hotspotdetection.dll.compressed");
            symbolNames.Add("windowsfilteragent.hotspotdetection", "costura.windowsfilteragent.hotspotdetection.pdb.compressed");

        }

        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

    }
}
