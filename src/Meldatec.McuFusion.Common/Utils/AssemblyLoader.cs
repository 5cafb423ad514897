using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Collections.ObjectModel;
#if !NO_TARGET_REGISTRY
using Microsoft.Win32;
#endif

namespace Meldatec.McuFusion.Common.Utils
{
    /// <summary>
    /// Provides methods for loading assemblies and creating dynamic objects from the assemblies.
    /// </summary>
    public static class AssemblyLoader
    {
        private static readonly List<Assembly> assemblies;
        private static readonly ReadOnlyCollection<Assembly> roAssemblies;

        static AssemblyLoader()
        {
            assemblies = new List<Assembly> { Assembly.GetExecutingAssembly() };
            roAssemblies = new ReadOnlyCollection<Assembly>(assemblies);
        }

        /// <summary>
        /// Loads all assemblies within the specified directory.
        /// </summary>
        /// <param name="dir">A full path to the directory containig assemblies.</param>
        public static void LoadAll(string dir)
        {
            if (Directory.Exists(dir))
            {
                string[] dlls = Directory.GetFiles(dir, "*.dll");
                foreach (string file in dlls)
                {
                    try
                    {
                        Assembly asm = Assembly.LoadFrom(Path.Combine(dir, file));
                        assemblies.Add(asm);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Gets a collection of loaded assemblies.
        /// </summary>
        public static IList<Assembly> GetAssemblies()
        {
            return roAssemblies;
        }

        /// <summary>
        /// Gets a collection of dynamically created objects implementing the specified interface T.
        /// </summary>
        /// <typeparam name="T">An interface to implement by the objects.</typeparam>
        /// <returns>A collection of objects implementing the T interface.</returns>
        public static IList<T> GetObjects<T>() where T : class
        {
            List<T> list = new List<T>();
            foreach (Assembly asm in GetAssemblies())
            {
                foreach (Type t in GetLoadableTypes(asm))
                {
                    if (!t.IsAbstract &&
                        !t.IsGenericTypeDefinition &&
                        !t.IsInterface &&
                        typeof (T).IsAssignableFrom(t))
                    {
                        try
                        {
                            var o = Activator.CreateInstance(t);
                            list.Add((T) o);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Gets a collection of object types implementing the specified interface T
        /// </summary>
        /// <typeparam name="T">An interface to implement by the objects.</typeparam>
        /// <returns>A collection of object types implementing the T interface.</returns>
        public static IList<Type> GetTypes<T>() where T : class
        {
            List<Type> list = new List<Type>();
            foreach (Assembly asm in GetAssemblies())
            {
                foreach (Type t in GetLoadableTypes(asm))
                {
                    if (!t.IsAbstract &&
                        !t.IsGenericTypeDefinition &&
                        !t.IsInterface &&
                        typeof (T).IsAssignableFrom(t))
                    {
                        try
                        {
                            list.Add(t);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Gets the types of an assembly that could be loaded; a type whose dependency cannot be
        /// found is left out instead of failing the whole search.
        /// </summary>
        private static Type[] GetLoadableTypes(Assembly asm)
        {
            try
            {
                return asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }

        /// <summary>
        /// Gets an assembly resolution scope object. This should be disposed of
        /// using the "using" operator.
        /// </summary>
        public static IDisposable GetAssemblyResolutionScope()
        {
            return new AssemblyResolutionScope();
        }
    }
}
