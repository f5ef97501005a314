using System;
using System.Linq;
using System.Reflection;

namespace Veldevik.Common
{
    public static class AssemblyUtilities
    {
        /// <summary>
        /// The assembly's public types; types that fail to load are left out instead of failing the call.
        /// </summary>
        public static Type[] GetExportedTypesSafe(Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(x => x != null && x.IsPublic).ToArray();
            }
        }

        /// <summary>
        /// A loaded assembly with this full or simple name, else the assembly loaded by that name; null when none loads.
        /// </summary>
        public static Assembly GetAssemblyByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(x => x.FullName == name || x.GetName().Name == name);
            if (loaded != null)
                return loaded;

            try
            {
                return Assembly.Load(name);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
