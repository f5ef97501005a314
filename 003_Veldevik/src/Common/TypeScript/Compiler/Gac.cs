using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Veldevik.Common.TypeScript.Compiler
{
	/// <summary>
	/// The .NET Framework global assembly cache, read from its folders
	/// (%WINDIR%\Microsoft.NET\assembly\GAC_*\Name\v4.0_Version_Culture_Token and the 2.0 cache
	/// %WINDIR%\assembly\GAC_*\Name\Version_Culture_Token).
	/// </summary>
	public static class Gac
	{
		/// <summary>
		/// Enumerates the display names of the cached assemblies with a given simple name (all of
		/// them when the name is null).
		/// </summary>
		public class AssemblyCacheEnum
		{
			private readonly IEnumerator<string> names;

			public AssemblyCacheEnum(string assemblyName)
			{
				names = Enumerate(assemblyName).GetEnumerator();
			}

			/// <summary>
			/// The next display name ("Name, Version=..., Culture=..., PublicKeyToken=..."), or null
			/// at the end.
			/// </summary>
			public string GetNextAssembly()
			{
				return names.MoveNext() ? names.Current : null;
			}

			private static IEnumerable<string> Enumerate(string assemblyName)
			{
				var windows = Environment.GetEnvironmentVariable("WINDIR");
				if (string.IsNullOrEmpty(windows))
					yield break;

				foreach (var root in new[] { Path.Combine(windows, "Microsoft.NET", "assembly"), Path.Combine(windows, "assembly") })
				{
					if (!Directory.Exists(root))
						continue;
					foreach (var gac in Directory.GetDirectories(root, "GAC*"))
					{
						var nameDirectories = assemblyName == null
							? Directory.GetDirectories(gac)
							: new[] { Path.Combine(gac, assemblyName) }.Where(Directory.Exists).ToArray();
						foreach (var nameDirectory in nameDirectories)
						{
							foreach (var versionDirectory in Directory.GetDirectories(nameDirectory))
							{
								var displayName = GetDisplayName(Path.GetFileName(nameDirectory), Path.GetFileName(versionDirectory));
								if (displayName != null)
									yield return displayName;
							}
						}
					}
				}
			}

			/// <summary>
			/// "v4.0_4.0.0.0__b77a5c561934e089" or "2.0.0.0__b77a5c561934e089": version, culture
			/// (empty for neutral) and public key token.
			/// </summary>
			private static string GetDisplayName(string name, string folder)
			{
				if (folder.StartsWith("v4.0_", StringComparison.OrdinalIgnoreCase))
					folder = folder.Substring("v4.0_".Length);
				var parts = folder.Split('_');
				if (parts.Length != 3)
					return null;
				Version version;
				if (!Version.TryParse(parts[0], out version))
					return null;
				var culture = parts[1].Length == 0 ? "neutral" : parts[1];
				return name + ", Version=" + version + ", Culture=" + culture + ", PublicKeyToken=" + parts[2];
			}
		}
	}
}
