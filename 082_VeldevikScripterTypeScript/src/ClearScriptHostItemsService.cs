/*
 * Registers configured host items with a V8 script engine so scripts can reach .NET objects and
 * types. AddHostItems walks the configuration and hands each item to AddItem, which routes it by
 * its runtime class. Object items become host objects and type items become host types. Type or
 * assembly collections are first built into a HostTypeCollection, which is then added as one host
 * object. Item options are cast straight to ClearScript flags, an empty name is replaced with a
 * random one, and the script context object is registered after all configured items under the
 * fixed name scriptContext.
 */
using System;
using System.Collections.Generic;

using Veldevik.Common;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.HostObjects;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;

namespace Veldevik.Scripter.TypeScript
{
    class ClearScriptHostItemsService
    {
        public void AddHostItems(V8ScriptEngine engine, HostItemsConfiguration configuration, ScriptContext scriptContext)
        {
            foreach (var item in configuration.Items)
            {
                AddItem(engine, item);
            }

            // Registered after every configured item, under a fixed global name that scripts can
            // rely on.
            engine.AddHostObject("scriptContext", scriptContext);
        }

        private void AddItem(V8ScriptEngine engine, HostItem item)
        {
            HostItemFlags flags = GetItemFlags(item.Options);
            string name = EnsureNameNonEmpty(item.Name);

            var objectItem = item as ObjectHostItem;
            // Items of the SkipAtRuntimeObjectHostItem class are not added as objects here and
            // fall through to the checks below.
            if (objectItem != null && !(objectItem is SkipAtRuntimeObjectHostItem))
            {
                engine.AddHostObject(name, flags, objectItem.Value);
                return;
            }

            var typeItem = item as TypeHostItem;
            // A type item whose info is neither a TypeInfo nor a TypeNameInfo adds nothing here
            // and falls through to the collection checks.
            if (typeItem != null && AddTypeItem(engine, flags, typeItem.Type, name))
            {
                return;
            }

            var typeCollectionItem = item as TypeCollectionHostItem;
            if (typeCollectionItem != null)
            {
                var collection = new HostTypeCollection();
                AddTypeItems(collection, flags, typeCollectionItem);
                engine.AddHostObject(name, flags, collection);
            }

            var assemblyCollectionItem = item as AssemblyCollectionHostItem;
            if (assemblyCollectionItem != null)
            {
                var collection = new HostTypeCollection();
                AddAssemblyItems(collection, flags, assemblyCollectionItem);
                engine.AddHostObject(name, flags, collection);
            }
        }

        /// <summary>
        /// Returns true only when the info is a TypeInfo, registered by its Type, or a
        /// TypeNameInfo, registered by its type name; any other info returns false and adds
        /// nothing.
        /// </summary>
        private bool AddTypeItem(V8ScriptEngine engine, HostItemFlags flags, TypeInfoBase typeInfo, string name)
        {
            var ti = typeInfo as TypeInfo;
            if (ti != null)
            {
                engine.AddHostType(name, flags, ti.Type);
                return true;
            }
            var tni = typeInfo as TypeNameInfo;
            if (tni != null)
            {
                engine.AddHostType(name, flags, tni.TypeName);
                return true;
            }
            return false;
        }

        private void AddTypeItems(HostTypeCollection collection, HostItemFlags flags, TypeCollectionHostItem typeCollectionItem)
        {
            // Each listed type is added by Type or by name, and entries of any other info class
            // are skipped.
            foreach (var item in typeCollectionItem.Types)
            {
                var ti = item as TypeInfo;
                if (ti != null)
                {
                    collection.AddType(ti.Type);
                    continue;
                }
                var tni = item as TypeNameInfo;
                if (tni != null)
                {
                    collection.AddType(tni.TypeName);
                }
            }
        }

        private void AddAssemblyItems(HostTypeCollection collection, HostItemFlags flags, AssemblyCollectionHostItem assemblyCollectionItem)
        {
            // Rejects a type whose simple name already exists in the collection under its
            // namespace. For System.Collections.Generic.HashSet`1 the generic suffix is cut to
            // give HashSet and the namespace part is System.Collections.Generic. The type is then
            // skipped if that namespace node already holds HashSet, while a missing namespace node
            // lets it through.
            Predicate<Type> deduplicationFilter = new Predicate<Type>(type =>
            {
                string fullName = type.FullName;

                // Like 'HashSet`1' we need to cut off generic type forward apostrophe from the name
                int index = fullName.LastIndexOf('`');
                if (index >= 0) { fullName = fullName.Substring(0, index); }

                // Get namespace string and clear leading part from the name
                string namespaceStr = string.Empty;
                index = fullName.LastIndexOf('.');
                if (index >= 0) { namespaceStr = fullName.Substring(0, index); fullName = fullName.Substring(index + 1); }

                // Lookup collection is it namespace or namespace+class?
                var node = string.IsNullOrWhiteSpace(namespaceStr) ? collection : collection.GetNamespaceNode(namespaceStr);

                // Try add only non existing types to the collection
                return node?.ContainsKey(fullName) == true ? false : true;
            });
            foreach (var item in assemblyCollectionItem.Assemblies)
            {
                var assembly = item as AssemblyCollectionHostItem.AssemblyInfo;
                if (assembly != null)
                {
                    // The deduplication filter runs first, so the assembly's own filter is only
                    // consulted for types whose names are not yet present.
                    collection.AddAssembly
                    (
                        assembly.Assembly,
                        x => deduplicationFilter(x) && assembly.Filter(x)
                    );

                    continue;
                }
                var assemblyName = item as AssemblyCollectionHostItem.AssemblyNameInfo;
                if (assemblyName != null)
                {
                    collection.AddAssembly(assemblyName.AssemblyName, x => deduplicationFilter(x) && assemblyName.Filter(x));
                }
            }
        }

        /// <summary>
        /// A null or empty name becomes an underscore followed by a new GUID written as 32 hex
        /// digits without dashes, so each unnamed item gets a distinct global name.
        /// </summary>
        private string EnsureNameNonEmpty(string name)
        {
            if (!String.IsNullOrEmpty(name))
                return name;
            return "_" + Guid.NewGuid().ToString("N");
        }

        private HostItemFlags GetItemFlags(HostItemOptions options)
        {
            // A plain numeric cast, so each HostItemOptions value must carry the same bits as the
            // matching HostItemFlags value.
            return (HostItemFlags)options;
        }
    }
}
