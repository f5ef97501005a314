/*
 * Serves form resources from .resx files that sit beside the script files of a ScriptContext,
 * matched by form name. The constructor loads the neutral .resx into a name-to-value dictionary
 * that GetObject reads. GetResourceSet finds culture-specific .resx files on demand and caches
 * each set by culture name. ApplyResources fills in the context's culture when the caller passes
 * none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;

using Veldevik.Common.Resources;

namespace Veldevik.Common.Python
{
    /// <summary>
    /// A resource manager for python forms.
    /// </summary>
    public class PythonResourceManager : ComponentResourceManager
    {
        /// <summary>
        /// This dictionary is filled only from the neutral .resx, so GetObject returns null for any
        /// name missing there and never consults the culture sets.
        /// </summary>
        private readonly Dictionary<string, object?> objects =
            new Dictionary<string, object?>();

        private IDictionary<string, ResourceSet>? localResourceSets;
        private ScriptContext? scriptContext;
        private string? formName;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="PythonResourceManager"/> class.
        /// </summary>
        public PythonResourceManager(string formName, ScriptContext scriptContext)
        {
            this.scriptContext = scriptContext;
            this.formName = formName;

            string? resxPath = TryFindResXFile(formName, scriptContext.ScriptFilePaths, null);
            if (resxPath != null)
                Load(resxPath);
        }

        internal IDictionary<string, ResourceSet> LocalResourceSets
        {
            get
            {
                // The dictionary is created on first use through this property, while
                // GetResourceSet reads the field itself, so a lookup before anything is cached
                // creates nothing.
                localResourceSets ??= new Dictionary<string, ResourceSet>();

                return localResourceSets;
            }
        }

        /// <inheritdoc/>
        public override void ApplyResources(
            object value,
            string objectName,
            CultureInfo? culture)
        {
            // The context's CurrentCulture may itself be null, in which case null is passed on to
            // the base class.
            if (culture == null)
                culture = scriptContext!.CurrentCulture;
            base.ApplyResources(value, objectName, culture);
        }

        /// <inheritdoc/>
        public override object? GetObject(string name)
        {
            if (objects.TryGetValue(name, out object? o))
                return o;
            return null;
        }

        /// <inheritdoc/>
        public override ResourceSet? GetResourceSet(
            CultureInfo culture,
            bool createIfNotExists,
            bool tryParents)
        {
            // A null culture, or one with neither a cached set nor a matching file, yields null.
            if (culture != null)
            {
                if (localResourceSets != null &&
                    localResourceSets.TryGetValue(culture.Name, out ResourceSet? result))
                {
                    return result;
                }

                string? path = TryFindResXFile(formName!, scriptContext!.ScriptFilePaths, culture);
                if (path != null)
                {
                    using ResXResourceReader reader = new ResXResourceReader(path);
                    result = new ResourceSet(reader);
                    // The set is cached under the culture name, so later calls for the same
                    // culture return it without reading the file again.
                    LocalResourceSets[culture.Name] = result;
                    return result;
                }
            }

            return null;
        }

        private string? TryFindResXFile(
            string formName,
            string[] searchPaths,
            CultureInfo? culture)
        {
            // "_Designer" is removed wherever it occurs, so a form named "MainForm_Designer"
            // matches a script "MainForm.py", with names compared ignoring case.
            string name = formName.Replace("_Designer", string.Empty);
            string? scriptFile = searchPaths.FirstOrDefault(x =>
                Path.GetFileNameWithoutExtension(x)
                    .Equals(name, StringComparison.OrdinalIgnoreCase));

            if (scriptFile == null)
                return null;

            // For culture "de-DE", "s\MainForm.py" becomes "s\MainForm.de-DE.resx", while the
            // invariant culture, whose name is empty, uses plain ".resx".
            if (culture != null && culture.Name != CultureInfo.InvariantCulture.Name)
                scriptFile = Path.ChangeExtension(scriptFile, $".{culture.Name}.{"resx"}");
            else
                scriptFile = Path.ChangeExtension(scriptFile, ".resx");

            if (!File.Exists(scriptFile))
                return null;

            return scriptFile;
        }

        private void Load(string resxFilePath)
        {
            using ResXResourceReader reader = new ResXResourceReader(resxFilePath);
            foreach (System.Collections.DictionaryEntry entry in reader)
                objects.Add((string)entry.Key!, entry.Value);
        }
    }
}
