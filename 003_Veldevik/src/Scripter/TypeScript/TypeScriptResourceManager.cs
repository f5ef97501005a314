/*
 * Supplies form resources for script-defined forms by finding a .resx file next to the script
 * whose file name matches the form name. The constructor loads the neutral .resx entries into a
 * dictionary that GetObject reads. GetResourceSet reads culture-specific files only when first
 * asked and caches them by culture name. ApplyResources uses the context's current culture when
 * none is passed, and unwraps a script object through its super chain before calling
 * ComponentResourceManager.
 */
using Veldevik.Common.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using JetBrains.Annotations;

namespace Veldevik.Scripter.TypeScript
{
    public class TypeScriptResourceManager : ComponentResourceManager
    {
        /// <summary>
        /// Neutral-culture entries read once by Load; a duplicate key in the .resx makes
        /// Dictionary.Add throw.
        /// </summary>
        [NotNull]
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        private string formName;

        private ScriptContext scriptContext;

        /// <summary>
        /// Culture-specific sets keyed by culture name; stays null until LocalResourceSets first
        /// creates it.
        /// </summary>
        private IDictionary<string, ResourceSet> localResourceSets;

        public TypeScriptResourceManager([NotNull] string formName, [NotNull] ScriptContext scriptContext)
        {
            this.scriptContext = scriptContext;
            this.formName = formName;
            // If no script or .resx is found, objects stays empty and GetObject returns null for
            // every name.
            var file = this.TryFindResXFile(formName, scriptContext.ScriptFilePaths, null);
            if (file != null)
            {
                this.Load(file);
            }
        }

        internal IDictionary<string, ResourceSet> LocalResourceSets
        {
            get
            {
                if (this.localResourceSets == null)
                {
                    this.localResourceSets = new Dictionary<string, ResourceSet>();
                }

                return this.localResourceSets;
            }
        }

        public override void ApplyResources(object value, string objectName, CultureInfo culture)
        {
            if (culture == null)
            {
                culture = this.scriptContext.CurrentCulture;
            }

            // The base class sets properties on the object it is given, so a script wrapper is
            // replaced by the CLR object it extends.
            base.ApplyResources(this.TryExtractBaseClrClassFromScriptObject(value), objectName, culture);
        }

        public override object GetObject(string name)
        {
            if (this.objects.TryGetValue(name, out var value))
            {
                return value;
            }

            return null;
        }

        public override ResourceSet GetResourceSet(
            CultureInfo culture,
            bool createIfNotExists,
            bool tryParents)
        {
            if (culture != null)
            {
                // Only successfully loaded cultures are cached, so a culture without a file is
                // searched for again on every call.
                if (this.localResourceSets != null
                    && this.localResourceSets.TryGetValue(culture.Name, out var resourceSet))
                {
                    return resourceSet;
                }

                var file = this.TryFindResXFile(this.formName, this.scriptContext.ScriptFilePaths, culture);

                if (file != null)
                {
                    // ResourceSet reads all entries in its constructor, so the reader can be
                    // disposed right after.
                    using (var reader = new ResXResourceReader(file))
                    {
                        resourceSet = new ResourceSet(reader);
                        this.LocalResourceSets[culture.Name] = resourceSet;

                        return resourceSet;
                    }
                }
            }

            return null;
        }

        [CanBeNull]
        private string TryFindResXFile(
            [NotNull] string formName,
            [NotNull] [ItemNotNull] string[] searchPaths,
            [CanBeNull] CultureInfo culture)
        {
            // For example, form name Main_Designer becomes Main and matches a script path such as
            // scripts/main.ts, case-insensitively.
            var name = formName.Replace("_Designer", string.Empty);

            var file = searchPaths.FirstOrDefault(x => Path.GetFileNameWithoutExtension(x).Equals(
                name,
                StringComparison.OrdinalIgnoreCase));

            if (file == null)
            {
                return null;
            }

            // With culture de-DE the path becomes scripts/main.de-DE.resx, while null or the
            // invariant culture gives scripts/main.resx.
            if (culture != null && culture.Name != CultureInfo.InvariantCulture.Name)
            {
                file = Path.ChangeExtension(file, $".{culture.Name}.resx");
            }
            else
            {
                file = Path.ChangeExtension(file, ".resx");
            }

            if (!File.Exists(file))
            {
                return null;
            }

            return file;
        }

        private void Load([NotNull] string resxFilePath)
        {
            using (var reader = new ResXResourceReader(resxFilePath))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    this.objects.Add((string)entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// Follows the dynamic super member while it is non-null and returns the deepest base;
        /// input that is not a DynamicObject comes back unchanged.
        /// </summary>
        [CanBeNull]
        private object TryExtractBaseClrClassFromScriptObject([CanBeNull] object input)
        {
            if (input is DynamicObject dynamicObject)
            {
                dynamic baseObject = ((dynamic)dynamicObject).super;

                if (baseObject != null)
                {
                    return this.TryExtractBaseClrClassFromScriptObject(baseObject);
                }
            }

            return input;
        }
    }
}
