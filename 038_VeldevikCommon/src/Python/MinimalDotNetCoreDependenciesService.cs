/*
 * Picks the smallest set of .NET Core assemblies a script needs. It asks
 * DotNetCoreDefaultAssembliesProvider for every default assembly of a technology, then keeps only
 * those whose bare names appear in the system set, plus the Windows Forms and WPF sets where they
 * apply. Results are either full paths or names without the .dll extension. The three sets are
 * static and publicly settable, so replacing one changes the result of every later call in the
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Veldevik.Common.DotNet.DefaultAssemblies.DotNetCore;

namespace Veldevik.Common.Python
{
    public class MinimalDotNetCoreDependenciesService
    {
        /// <summary>
        /// Names are stored without extension and matched ignoring case, for example "system.linq"
        /// matches "System.Linq.dll".
        /// </summary>
        private static HashSet<string> systemReferences = new HashSet<string>(
            new string[]
            {
                "mscorlib",
                "System",
                "System.Collections",
                "System.Runtime",
                "System.Console",
                "System.Xml",
                "System.IO.FileSystem",
                "System.Linq",
            },
            StringComparer.OrdinalIgnoreCase);

        private static HashSet<string> winFormsReferences = new HashSet<string>(
            new string[]
            {
                "System.Windows.Forms",
                "System.Drawing",
                "System.Drawing.Common",
                "System.Drawing.Primitives",
            },
            StringComparer.OrdinalIgnoreCase);

        private static HashSet<string> wpfReferences = new HashSet<string>(
            new string[]
            {
                "PresentationCore",
                "PresentationFramework",
                "System.Xaml",
                "WindowsBase",
            },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The setter replaces the set used by all later calls, because GetReferences reads only
        /// these properties and never the private fields.
        /// </summary>
        public static HashSet<string> WpfReferences { get; set; } = wpfReferences;

        public static HashSet<string> WinFormsReferences { get; set; } = winFormsReferences;

        public static HashSet<string> SystemReferences { get; set; } = systemReferences;

        /// <summary>
        /// Получает точки подключения для указанных фреймворков.
        /// </summary>
        /// <param name="framework">Комбинация фреймворков.</param>
        /// <param name="needFullPaths">Нужен полный путь для возвращаемых точек подключения.</param>
        /// <returns>Список точек подключения.</returns>
        public static IReadOnlyList<string> GetReferences(Framework framework, bool needFullPaths)
        {
            // None returns an empty list, but a value carrying only the System bit still yields
            // the system assemblies.
            if (framework == Framework.None)
                return new string[] { };

            TechnologyEnvironment technologyEnvironment = GetTechnologyEnvironment(framework);

            // Runtime assemblies are never requested on this path.
            IReadOnlyList<string> references = GetReferences(
                technologyEnvironment,
                false,
                needFullPaths);

            return references;
        }

        /// <summary>
        /// Получает минимальные necessary точки подключения по фреймворку выполнения.
        /// </summary>
        /// <param name="useRuntimeAssemblies">Получить минимальный набор точек подключения из Runtime сборок.</param>
        /// <param name="needFullPaths">Нужен полный путь для возвращаемых точек подключения.</param>
        /// <returns>Список точек подключения.</returns>
        public static IReadOnlyList<string> GetReferences(
            TechnologyEnvironment technologyEnvironment,
            bool useRuntimeAssemblies,
            bool needFullPaths)
        {
            DotNetCoreDefaultAssembliesProvider provider = new DotNetCoreDefaultAssembliesProvider();

            string[] all = provider.GetDefaultAssemblies(
                technologyEnvironment,
                null,
                useRuntimeAssemblies);

            List<string> references = new List<string>();

            // The system set is always included, and AddRange runs the lazy filter right away. The
            // three sets share no names, but an assembly that appears twice in the provider's list
            // is kept twice.
            references.AddRange(filter(SystemReferences));

            // WpfAndWindowsForms satisfies both checks, so it receives both the Windows Forms and
            // the WPF groups.
            if (technologyEnvironment == TechnologyEnvironment.WindowsForms || technologyEnvironment == TechnologyEnvironment.WpfAndWindowsForms)
            {
                references.AddRange(filter(WinFormsReferences));
            }

            if (technologyEnvironment == TechnologyEnvironment.Wpf || technologyEnvironment == TechnologyEnvironment.WpfAndWindowsForms)
            {
                references.AddRange(filter(WpfReferences));
            }

            return references;

            string transform(string path)
            {
                if (needFullPaths)
                {
                    return path;
                }
                else
                {
                    // Only paths judged fully qualified lose their directory here. A relative .dll
                    // path still loses its directory in the next step, because
                    // GetFileNameWithoutExtension strips it.
                    string fileName = PathUtilities.IsPathFullyQualified(path)
                        ? Path.GetFileName(path)
                        : path;
                    // For example, "C:\r\System.Linq.dll" becomes "System.Linq", while a name
                    // without .dll is returned unchanged.
                    if (IsDll(fileName))
                    {
                        return Path.GetFileNameWithoutExtension(fileName);
                    }
                    else
                    {
                        return fileName;
                    }
                }
            }

            IEnumerable<string> filter(HashSet<string> minimal)
            {
                // Membership is tested on the file name without its extension, so the directory
                // and the extension case do not matter.
                return all
                    .Where(x => minimal.Contains(Path.GetFileNameWithoutExtension(x)))
                    .Select(x => transform(x));
            }
        }

        /// <summary>
        /// Only the Wpf and WindowsForms bits count. For example, System|Wpf (5) gives Wpf, and
        /// System alone (1) gives System.
        /// </summary>
        private static TechnologyEnvironment GetTechnologyEnvironment(Framework framework)
        {
            bool wpf = (Framework.Wpf & framework) != 0;
            bool forms = (Framework.WindowsForms & framework) != 0;
            TechnologyEnvironment environment;
            if (wpf && forms)
            {
                environment = TechnologyEnvironment.WpfAndWindowsForms;
            }
            else if (wpf && !forms)
            {
                environment = TechnologyEnvironment.Wpf;
            }
            else if (!wpf && forms)
            {
                environment = TechnologyEnvironment.WindowsForms;
            }
            else
            {
                environment = TechnologyEnvironment.System;
            }

            return environment;
        }

        internal static bool IsDll(string filePath)
        {
            // The extension test ignores case, so ".DLL" counts as a dll too.
            return Path.GetExtension(filePath).Equals(".dll", StringComparison.OrdinalIgnoreCase);
        }
    }
}
