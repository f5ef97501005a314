using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

#nullable disable

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// A repository of the completion items.
    /// </summary>
    public class T4Repository : CodeCompletionRepository
    {
        private static object assemblyLock = new object();
        private HashSet<Assembly> assemblies;
        private Hashtable internalObjects;
        private Hashtable internalTypes;
        private IList<INetNamespace> namespaces;
        private Hashtable objects;
        private Hashtable types;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="caseSensitive">If true the completion is case sensitive.</param>
        /// <param name="syntaxTree">Syntax tree of the currently parsed file.</param>
        public T4Repository(bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
            // Objects and types each have two tables. One is keyed for lookup and folded to lower
            // case when not case sensitive. The other keeps the original name for objects, or maps
            // each Type back to its name.
            objects = new Hashtable();
            internalObjects = new Hashtable();
            types = new Hashtable();
            internalTypes = new Hashtable();
            namespaces = new List<INetNamespace>();
            assemblies = new HashSet<Assembly>();
        }

        /// <summary>
        /// Assemblies which are imported by using assembly directive.
        /// </summary>
        public virtual HashSet<Assembly> Assemblies
        {
            get
            {
                return assemblies;
            }
        }

        /// <summary>
        /// List of registered namespaces that are used for the completion.
        /// </summary>
        public IList<INetNamespace> Namespaces
        {
            get { return namespaces; }
        }

        /// <summary>
        /// Hashtable of objects. The keys are the names of the objects and the values are the registered objects.
        /// </summary>
        public Hashtable Objects
        {
            get { return objects; }
        }

        /// <summary>
        /// Clear the list of assemblies found in the document being completed.
        /// </summary>
        public virtual void ClearAssemblies()
        {
            assemblies.Clear();
        }

        /// <summary>
        /// Clears the namespaces.
        /// </summary>
        public virtual void ClearNamespaces()
        {
            namespaces.Clear();
        }

        /// <summary>
        /// Clears the list of objects.
        /// </summary>
        public virtual void ClearObjects()
        {
            objects.Clear();
            internalObjects.Clear();
        }

        /// <summary>
        /// Clears the list of registered types.
        /// </summary>
        public virtual void ClearTypes()
        {
            types.Clear();
            internalTypes.Clear();
        }

        /// <summary>
        /// Gets a registered object by its name.
        /// </summary>
        /// <param name="name">Object name to search for.</param>
        /// <returns>Object by the name.</returns>
        public virtual object GetRegisteredObject(string name)
        {
            // The key is folded the same way RegisterObject folds it. A name that was never
            // registered gives null. A null name throws when completion is not case sensitive.
            return objects[CaseSensitive ? name : name.ToLower()];
        }

        /// <summary>
        /// gets a type by its name.
        /// </summary>
        /// <param name="name">Type name to search for.</param>
        /// <returns>Type by the name.</returns>
        public virtual object GetRegisteredType(string name)
        {
            return types[CaseSensitive ? name : name.ToLower()];
        }

        /// <summary>
        /// Registers the assembly for the completion.
        /// </summary>
        /// <param name="assembly">Assembly to register.</param>
        public virtual void RegisterAssembly(Assembly assembly)
        {
            if (assembly == null)
                return;
            // The lock is static, so every repository instance serializes its set updates through
            // it. NetTypes.AddAssembly runs outside the lock, even when the assembly was already
            // in the set.
            lock (assemblyLock)
            {
                if (!assemblies.Contains(assembly))
                    assemblies.Add(assembly);
            }

            NetTypes.AddAssembly(assembly);
        }

        /// <summary>
        /// Loads and registers the assembly by its name or path if the parameter is the
        /// path of the assembly.
        /// </summary>
        /// <param name="name">Name or path of the assembly.</param>
        /// <returns>True if the assembly loaded successfully.</returns>
        public virtual bool RegisterAssembly(string name)
        {
            // A null or empty name returns false before any lookup or load is tried.
            if (name == null || name == string.Empty)
                return false;

            Assembly assembly = null;
            // An assembly that ReflectionRepository already knows is used first. Otherwise the
            // name is tried as a file path, then as an assembly name.
            if (!ReflectionRepository.FindAssembly(name, out assembly))
            {
                var f = new FileInfo(name);
                try
                {
                    if (f.Exists)
                    {
                        // ReflectionOnlyLoadFrom exists only on .NET Framework, so other runtimes
                        // take the metadata loader branch.
                        if (Common.Consts.IsNetFramework)
                        {
                            assembly = Assembly.ReflectionOnlyLoadFrom(name);
                        }
                        else
                        {
                            assembly = Common.AssemblyMetaDataLoader.LoadAssemblyMetadata(name, null);
                        }
                    }
                    else
                        assembly = Assembly.Load(name);
                }
                catch (Exception)
                {
                }
            }

            // Any load failure above is swallowed and leaves assembly null, so the method returns
            // false instead of throwing.
            if (assembly != null)
                RegisterAssembly(assembly);
            return assembly != null;
        }

        /// <summary>
        /// Registers the namespace for the completion.
        /// </summary>
        /// <param name="nspace">Namespace to register.</param>
        public virtual void RegisterNamespace(string nspace)
        {
            // No duplicate check is made here. RegisterType checks with IndexOfNamespace before
            // calling.
            namespaces.Add(new NetNamespace(nspace, true));
        }

        /// <summary>
        /// Registers an object for the completion.
        /// </summary>
        /// <param name="name">Name of the registered object.</param>
        /// <param name="obj">An instance of the object.</param>
        public virtual void RegisterObject(string name, object obj)
        {
            // When completion is not case sensitive the key is lower-cased, so "Foo" and "foo"
            // share one entry and the later call overwrites it. internalObjects keeps the name
            // exactly as given.
            objects[CaseSensitive ? name : name.ToLower()] = obj;
            internalObjects[name] = obj;
        }

        /// <summary>
        /// Registers a type for the completion.
        /// </summary>
        /// <param name="name">Name of the registered type</param>
        /// <param name="type">Type to register.</param>
        public virtual void RegisterType(string name, Type type)
        {
            RegisterType(name, type, false);
        }

        /// <summary>
        /// Registers a type for the completion.
        /// </summary>
        /// <param name="name">Name of the registered type</param>
        /// <param name="type">Type to register.</param>
        /// <param name="global">Indicates whether the type is registered globally, which also registers its namespace.</param>
        public virtual void RegisterType(string name, Type type, bool global)
        {
            types[CaseSensitive ? name : name.ToLower()] = type;
            // This table is keyed by the Type itself. Registering the same type under a second
            // name replaces the name stored here, while both names stay in types.
            internalTypes[type] = name;
            NetTypes.AddType(type, global);
            // A global type also adds its namespace, but only once. The check follows the
            // CaseSensitive setting. Types with a null or empty namespace add none.
            if (global && type.Namespace != null && type.Namespace != string.Empty &&
                    IndexOfNamespace(Namespaces, type.Namespace) < 0)
                RegisterNamespace(type.Namespace);
        }

        /// <summary>
        /// Unregisters an assembly.
        /// </summary>
        /// <param name="assembly">Assembly to unregister.</param>
        /// <param name="removeReferences">Specifies whether references to the assembly should be removed.</param>
        /// <returns>true, if the assembly has been unregistered. False no assembly was found.</returns>
        public virtual bool UnregisterAssembly(Assembly assembly, bool removeReferences)
        {
            bool result = false;
            lock (assemblyLock)
            {
                result = assemblies.Contains(assembly);
                if (result)
                    assemblies.Remove(assembly);
            }

            // Only an assembly that was in this repository's set is removed from NetTypes and
            // DescriptionHelper. With removeReferences false, its type data stays.
            if (result && removeReferences)
            {
                NetTypes.RemoveAssembly(assembly);
                DescriptionHelper.UnloadAssembly(assembly);
            }

            return result;
        }

        /// <summary>
        /// Unregisters an assembly by its name.
        /// </summary>
        /// <param name="name">Name of the assembly to unregister.</param>
        /// <param name="removeReferences">Specifies whether references to the assembly
        /// should be removed.</param>
        /// <returns>true, if the assembly has been unregistered. False no assembly was found.</returns>
        public virtual bool UnregisterAssembly(string name, bool removeReferences)
        {
            System.Reflection.Assembly assembly;
            if (!ReflectionRepository.FindAssembly(name, out assembly))
                return false;
            return UnregisterAssembly(assembly, removeReferences);
        }

        /// <summary>
        /// Unregisters the namespace.
        /// </summary>
        /// <param name="nspace">Namespace to unregister.</param>
        /// <returns>True if the namespace has been unregistered. False if the namespace
        /// was not found.</returns>
        public virtual bool UnregisterNamespace(string nspace)
        {
            int index = IndexOfNamespace(namespaces, nspace);
            if (index >= 0)
                namespaces.RemoveAt(index);
            // Only the first match is removed. Repeated RegisterNamespace calls with the same name
            // leave further entries behind.
            return index >= 0;
        }

        /// <summary>
        /// Unregisters the object.
        /// </summary>
        /// <param name="name">Name of the object to unregister.</param>
        /// <returns>True if the object has been unregistered. False if the object was not found.</returns>
        public virtual bool UnregisterObject(string name)
        {
            // internalObjects holds the unfolded name, so only the exact spelling used at
            // registration is removed here. objects is checked with the folded key.
            if (internalObjects.Contains(name))
                internalObjects.Remove(name);
            name = CaseSensitive ? name : name.ToLower();

            bool result = objects.Contains(name);
            if (result)
                objects.Remove(name);
            return result;
        }

        /// <summary>
        /// Unregisters the type.
        /// </summary>
        /// <param name="name">Name of the type to unregister.</param>
        /// <returns>True if the type has been unregistered. False if the type was not found.</returns>
        public virtual bool UnregisterType(string name)
        {
            name = CaseSensitive ? name : name.ToLower();
            // Hashtable returns null for a missing key, and that null stands for "not found".
            object type = types[name];
            if (type != null)
            {
                if (internalTypes.Contains(type))
                    internalTypes.Remove(type);
                types.Remove(name);
                // Values in types come only from RegisterType, so the cast holds.
                NetTypes.RemoveType((Type)type);
            }

            return type != null;
        }

        /// <summary>
        /// Returns the index of the namespace with the given name in the namespaces list.
        /// </summary>
        /// <param name="namespaces">Namespaces list.</param>
        /// <param name="name">Name of the namespace.</param>
        /// <returns>Index of the namespace, or -1 if it was not found.</returns>
        protected virtual int IndexOfNamespace(IList<INetNamespace> namespaces, string name)
        {
            for (int i = 0; i < namespaces.Count; i++)
                if (string.Compare(namespaces[i].Namespace, name, !CaseSensitive) == 0)
                    return i;
            return -1;
        }
    }
}
