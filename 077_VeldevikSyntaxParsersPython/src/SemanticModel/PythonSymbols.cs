/*
 * The symbols the semantic model builds: classes (with members filled on first read), functions
 * and their parameters, fields, local variables, imports and modules.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// A class: its members are filled by <see cref="AddTypeMembers"/> the first time they are read.
    /// </summary>
    public class PythonClassSymbol : PythonTypeSymbol, IPythonClassSymbol
    {
        private IList<IPythonSymbol> members;

        public PythonClassSymbol(string name)
            : this(name, null)
        {
        }

        public PythonClassSymbol(string name, IPythonSymbol containingSymbol)
            : base(name, containingSymbol)
        {
            SymbolKind = PythonSymbolKind.Class;
        }

        public IPythonClassSymbol BaseType { get; set; }

        public IList<IPythonSymbol> Members
        {
            get
            {
                if (members == null)
                {
                    // The list exists before AddTypeMembers runs, so its Members.Add calls land here.
                    members = new List<IPythonSymbol>();
                    AddTypeMembers();
                }
                return members;
            }
        }

        /// <summary>
        /// The class's __init__ method, or null.
        /// </summary>
        public virtual IPythonSymbol Constructor
        {
            get
            {
                foreach (var member in Members)
                {
                    if (member is IPythonMethodSymbol method && method.IsConstructor)
                        return member;
                }
                return null;
            }
        }

        /// <summary>
        /// Adds a field (an instance attribute set in __init__) unless a member of that name exists.
        /// </summary>
        public virtual void AddField(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName) || FindMember(fieldName) != null)
                return;
            Members.Add(new PythonFieldSymbol(fieldName, this));
        }

        /// <summary>
        /// Finds a member by name in this class, then in its base classes.
        /// </summary>
        public virtual IPythonSymbol FindMember(string name)
        {
            for (IPythonClassSymbol cls = this; cls != null; cls = cls.BaseType)
            {
                foreach (var member in cls.Members)
                {
                    if (member.Name == name)
                        return member;
                }
                if (cls.BaseType == this)
                    break;
            }
            return null;
        }

        public override string GetDataType()
        {
            return Name;
        }

        /// <summary>
        /// Fills <see cref="Members"/>; built-in types add their methods here.
        /// </summary>
        protected virtual void AddTypeMembers()
        {
        }
    }

    /// <summary>
    /// A function or method.
    /// </summary>
    public class PythonMethodSymbol : PythonSymbol, IPythonMethodSymbol
    {
        public PythonMethodSymbol(string name, IPythonSymbol containingSymbol)
            : base(name, containingSymbol)
        {
            SymbolKind = PythonSymbolKind.Method;
            Parameters = new List<IPythonParameterSymbol>();
            OptionalParameter = -1;
        }

        public PythonMethodSymbol(string name, IPythonSymbol containingSymbol, IPythonTypeSymbol returnType)
            : this(name, containingSymbol)
        {
            ReturnType = returnType;
        }

        public PythonMethodSymbol(string name, IPythonSymbol containingSymbol, IPythonTypeSymbol returnType,
            string[] parameterNames, IPythonTypeSymbol[] parameterTypes)
            : this(name, containingSymbol, returnType, parameterNames, parameterTypes, -1, false)
        {
        }

        /// <summary>
        /// A method with parameters; parameters from index <paramref name="optionalParameter"/> on are
        /// optional (-1: none), and <paramref name="openArgs"/> marks a method taking any number of arguments.
        /// </summary>
        public PythonMethodSymbol(string name, IPythonSymbol containingSymbol, IPythonTypeSymbol returnType,
            string[] parameterNames, IPythonTypeSymbol[] parameterTypes, int optionalParameter, bool openArgs = false)
            : this(name, containingSymbol, returnType)
        {
            OptionalParameter = optionalParameter;
            OpenArgs = openArgs;
            for (int i = 0; i < parameterNames.Length; i++)
            {
                var parameter = new PythonParameterSymbol(parameterNames[i], this);
                parameter.ParameterType = parameterTypes != null && i < parameterTypes.Length ? parameterTypes[i] : null;
                parameter.IsOptional = optionalParameter >= 0 && i >= optionalParameter;
                Parameters.Add(parameter);
            }
        }

        public IPythonTypeSymbol ReturnType { get; set; }

        public IList<IPythonParameterSymbol> Parameters { get; set; }

        public virtual bool IsConstructor => Name == "__init__";

        public int OptionalParameter { get; set; }

        public bool OpenArgs { get; set; }

        public override string GetDataType()
        {
            return ReturnType != null ? ReturnType.Name : string.Empty;
        }
    }

    /// <summary>
    /// A field of a class.
    /// </summary>
    public class PythonFieldSymbol : PythonSymbol, IPythonFieldSymbol
    {
        public PythonFieldSymbol(string name, IPythonSymbol containingSymbol)
            : base(name, containingSymbol)
        {
            SymbolKind = PythonSymbolKind.Field;
        }

        public IPythonTypeSymbol FieldType { get; set; }

        public override string GetDataType()
        {
            return FieldType != null ? FieldType.Name : string.Empty;
        }
    }

    /// <summary>
    /// A variable assigned in a module, class, function or block.
    /// </summary>
    public class PythonLocalVariableSymbol : PythonSymbol, IPythonLocalVariableSymbol
    {
        public PythonLocalVariableSymbol(string name, IPythonSymbol containingSymbol)
            : base(name, containingSymbol)
        {
            SymbolKind = PythonSymbolKind.LocalVar;
        }

        public IPythonTypeSymbol VariableType { get; set; }

        public override string GetDataType()
        {
            return VariableType != null ? VariableType.Name : string.Empty;
        }
    }

    /// <summary>
    /// A parameter of a function.
    /// </summary>
    public class PythonParameterSymbol : PythonSymbol, IPythonParameterSymbol
    {
        public PythonParameterSymbol(string name, IPythonSymbol containingSymbol)
            : base(name, containingSymbol)
        {
            SymbolKind = PythonSymbolKind.Parameter;
        }

        public IPythonTypeSymbol ParameterType { get; set; }

        public bool IsOptional { get; set; }

        public override string GetDataType()
        {
            return ParameterType != null ? ParameterType.Name : string.Empty;
        }
    }

    /// <summary>
    /// An import: the module it names and the names it brings in (name to alias).
    /// </summary>
    public class PythonImportSymbol : PythonSymbol, IPythonImportSymbol
    {
        private readonly IDictionary<string, string> declarations = new Dictionary<string, string>();
        private IPythonModuleSymbol module;

        public PythonImportSymbol(string name, IPythonSymbol containingSymbol)
            : base(name, containingSymbol)
        {
            SymbolKind = PythonSymbolKind.Include;
        }

        public string ModuleName { get; set; }

        public string Alias { get; set; }

        public IDictionary<string, string> Declarations => declarations;

        /// <summary>
        /// The imported module; while this import has none, the module another import of the same
        /// name loaded ('import m' and 'from m import f' share one module).
        /// </summary>
        public IPythonModuleSymbol Module
        {
            get
            {
                if (module == null && ContainingModule != null)
                {
                    foreach (var other in ContainingModule.Imports)
                    {
                        if (other is PythonImportSymbol import && import != this && import.module != null && import.ModuleName == ModuleName)
                            return import.module;
                    }
                }
                return module;
            }
            set
            {
                module = value;
            }
        }

        public void AddDeclaration(string declration, string alias)
        {
            declarations[declration] = alias;
        }

        /// <summary>
        /// The symbol a name brought in by this import stands for: the import itself for the module's
        /// own name, else the module's member ('from m import f' or 'from m import *').
        /// </summary>
        public IPythonSymbol FindDeclaration(string reference)
        {
            foreach (var pair in declarations)
            {
                if (pair.Key == "*")
                {
                    var any = Module?.FindMember(reference);
                    if (any != null)
                        return any;
                    continue;
                }
                if (pair.Value != reference)
                    continue;
                if (pair.Key == ModuleName)
                    return this;
                var member = Module?.FindMember(pair.Key);
                if (member == null)
                    return null;
                return pair.Key == reference ? member : new PythonAliasSymbol(reference, this, member);
            }
            return null;
        }

        public override string GetDataType()
        {
            return ModuleName ?? string.Empty;
        }
    }

    /// <summary>
    /// A module: a file's top-level classes, functions and variables, its imports and globals.
    /// </summary>
    public class PythonModuleSymbol : PythonClassSymbol, IPythonModuleSymbol
    {
        private readonly IList<IPythonImportSymbol> imports = new List<IPythonImportSymbol>();
        private readonly IDictionary<string, IPythonSymbol> globalVariables = new Dictionary<string, IPythonSymbol>();
        private readonly IList<IPythonTypeSymbol> globalTypes = new List<IPythonTypeSymbol>();

        public PythonModuleSymbol(string fileName, string name, IPythonSymbol containingSymbol)
            : base(string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(fileName) ? Path.GetFileNameWithoutExtension(fileName) : name, containingSymbol)
        {
            SymbolKind = PythonSymbolKind.Module;
            FileName = fileName;
        }

        public string FileName { get; set; }

        public bool IsGlobal { get; set; }

        public IList<IPythonImportSymbol> Imports => imports;

        public IDictionary<string, IPythonSymbol> GlobalVariables => globalVariables;

        public virtual IList<IPythonTypeSymbol> GlobalTypes => globalTypes;

        public IPythonSymbol FindGlobalVariable(string name)
        {
            IPythonSymbol symbol;
            return name != null && globalVariables.TryGetValue(name, out symbol) ? symbol : null;
        }

        public void AddGlobalVariable(IPythonSymbol symbol)
        {
            globalVariables[symbol.Name] = symbol;
        }

        public override string GetDataType()
        {
            return string.Empty;
        }
    }
}
