using System;
using System.Reflection;

namespace Meldatec.McuFusion.Common.Utils
{
    /// <summary>
    /// Provides a helper scope object for better AppDomain and assembly
    /// handling.
    /// </summary>
    internal class AssemblyResolutionScope : IDisposable
    {
        public AssemblyResolutionScope()
        {
            // Hooks the whole app domain until Dispose, so every failed assembly load passes
            // through here meanwhile.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
        }

        /// <summary>
        /// Supplies resolved assemblies based on loaded assemblies.
        /// </summary>
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var assemblies = AssemblyLoader.GetAssemblies();

            // First check the full names.
            foreach (var assembly in assemblies)
            {
                // Exact full names win first, so the requested version is used when loaded.
                if (assembly.FullName == args.Name)
                {
                    return assembly;
                }
            }

            // Then check the short names.
            var shortName = (new AssemblyName(args.Name)).Name;
            // This fallback ignores version, culture and key; the earliest loaded match wins.
            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                if (assemblyName.Name == shortName)
                {
                    return assembly;
                }
            }

            // Null leaves the load failure to the runtime.
            return null;
        }
    }
}
