/*
 * Builds nested name scopes for an editor's code analysis and answers which declaration a name at
 * a caret position refers to. A caller constructs a context and calls Load, which fills the
 * context symbol (parameters, imports, classes, descriptions) and then registers names in a
 * per-context lookup table. FindDeclaration looks a name up in that table and passes each match
 * through scope, position and reference checks. When one name has several declarations, the
 * candidates are narrowed first by call argument count and then by argument types, and the last
 * survivor wins. Subclasses change behaviour only by overriding the load, add and create hooks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Syntax;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class PythonContext
    {
        /// <summary>
        /// Backing field for Symbol; every load and add step reads this, never a new instance.
        /// </summary>
        private IPythonSymbol symbol;
        private IPythonSemanticModel model;

        /// <summary>
        /// Name to every declaration registered under it, in insertion order; duplicates are kept
        /// so overloads coexist, and later entries are preferred when several survive.
        /// </summary>
        private IDictionary<string, IList<IPythonSymbol>> declarations =
            new Dictionary<string, IList<IPythonSymbol>>();

        public PythonContext(IPythonSemanticModel model, IPythonSymbol symbol)
        {
            this.model = model;
            this.symbol = symbol;
        }

        /// <summary>
        /// When symbol is null, node must be non-null because its Name seeds CreateSymbol; the
        /// virtual CreateSymbol runs inside this base constructor, so overrides cannot rely on
        /// derived-class fields.
        /// </summary>
        public PythonContext(IPythonSemanticModel model, ISyntaxNode node,
            IPythonSymbol symbol, IPythonSymbol containingSymbol, bool isLocal = false)
        {
            Node = node;
            IsLocal = isLocal;

            if (symbol == null)
                symbol = CreateSymbol(node.Name, containingSymbol);

            this.model = model;
            this.symbol = symbol;
        }

        public bool IsLocal { get; set; }

        public bool IsStatic { get; set; }

        public ISyntaxNode Node { get; set; }

        public IPythonSymbol Symbol
        {
            get { return symbol; }
        }

        /// <summary>
        /// Order matters: AddDeclarations registers what LoadDeclarations placed on the symbol
        /// (parameters, imports), so swapping them would leave the lookup table empty.
        /// </summary>
        public virtual void Load()
        {
            LoadDeclarations();
            LoadDescription();
            AddDeclarations();
        }

        /// <summary>
        /// Scope is a bit mask: a static context accepts only symbols with the Static bit and any
        /// other context only those with the Instance bit, while a symbol carrying both passes
        /// either way.
        /// </summary>
        public virtual bool IsValidScope(IPythonSymbol symbol)
        {
            if (IsStatic)
                return (symbol.Scope & PythonScope.Static) != 0;
            else
                return (symbol.Scope & PythonScope.Instance) != 0;
        }

        /// <summary>
        /// Only local variables are position-sensitive; they become visible at their declaration
        /// point onward, comparing line (Y) first, then column (X).
        /// </summary>
        public virtual bool IsValidPosition(IPythonSymbol symbol, Point position)
        {
            var localVariable = symbol as IPythonLocalVariableSymbol;
            if (localVariable != null)
            {
                // Example: a local at X=4,Y=10 is hidden from a caret at X=2,Y=10, visible at
                // X=4,Y=10 and visible anywhere on Y=11.
                if (symbol.Location.Y < position.Y)
                    return true;
                else if (symbol.Location.Y == position.Y)
                    return symbol.Location.X <= position.X;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when the name is unknown or when its only declaration fails a check; it
        /// never falls back to an enclosing context itself.
        /// </summary>
        public virtual IPythonSymbol FindDeclaration(ISyntaxNode reference, Point position)
        {
            IList<IPythonSymbol> symbols;
            if (!declarations.TryGetValue(reference.Name, out symbols))
                return null;

            if (symbols.Count == 0)
                return null;
            else if (symbols.Count > 1)
                return FindBestCandidate(symbols, reference, position);

            var symbol = symbols[0];
            if (IsValidScope(symbol) && IsValidPosition(symbol, position) && IsValidReference(reference, symbol))
                return symbol;
            return null;
        }

        /// <summary>
        /// Filtering narrows in three stages, and each stage falls back to the previous stage's
        /// last survivor if it would remove every candidate, so a failing type check never loses a
        /// valid name.
        /// </summary>
        protected virtual IPythonSymbol FindBestCandidate(IList<IPythonSymbol> symbols, ISyntaxNode reference, Point position)
        {
            IList<IPythonSymbol> candidates = new List<IPythonSymbol>();

            foreach (var symbol in symbols)
            {
                if (IsValidScope(symbol) && IsValidPosition(symbol, position) && IsValidReference(reference, symbol))
                    candidates.Add(symbol);
            }

            if (candidates.Count == 0)
                return null;

            // Last-added candidate is the default answer whenever later filters cannot decide.
            var result = candidates[candidates.Count - 1];
            if (candidates.Count == 1)
                return result;

            //Try to filter symbol by argument count
            for (int i = candidates.Count - 1; i >= 0; i--)
            {
                if (!IsBestCandiateByArgCount(candidates[i], reference))
                    candidates.RemoveAt(i);
            }

            // Every candidate failed the count test, so the last scope/position survivor is kept
            // rather than returning null.
            if (candidates.Count == 0)
                return result;

            result = candidates[candidates.Count - 1];
            if (candidates.Count == 1)
                return result;

            //Try to filter symbol by argument type
            for (int i = candidates.Count - 1; i >= 0; i--)
            {
                if (!IsBestCandiateByArgType(candidates[i], reference))
                    candidates.RemoveAt(i);
            }

            //Use last candidate
            if (candidates.Count > 0)
                return candidates[candidates.Count - 1];
            return result;
        }

        protected virtual IPythonSymbol CreateSymbol(string name, IPythonSymbol containingSymbol)
        {
            return new PythonSymbol(name, containingSymbol);
        }

        /// <summary>
        /// Non-call references and non-method candidates always pass; an absent argument list
        /// counts as zero arguments.
        /// </summary>
        protected bool IsBestCandiateByArgCount(IPythonSymbol candidate, ISyntaxNode reference)
        {
            var parent = reference?.Parent;
            if (parent != null && parent.NodeType == PythonCommonTokens.FunctionCallExpression)
            {
                var method = candidate as IPythonMethodSymbol;
                var argList = parent.FindNode(PythonCommonTokens.ArgsList);
                var argCount = argList?.ChildCount ?? 0;
                if (method != null)
                {
                    // Example: a candidate with 3 parameters and a 2-argument call fails this
                    // exact match.
                    if (method.Parameters.Count == argCount)
                        return true;

                    // With no optional parameter (index below zero) or too few arguments to reach
                    // it, the call is accepted only when the method takes open arguments and at
                    // least one argument is given; e.g. OptionalParameter=1 with 2 arguments skips
                    // this and passes.
                    if (method.OptionalParameter < 0 || argCount < method.OptionalParameter)
                        return method.OpenArgs && argCount > 0;

                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Only positions present on both sides are compared, so a 3-parameter method called with 2
        /// arguments checks just the first two; parameters match arguments by list order.
        /// </summary>
        protected bool IsBestCandiateByArgType(IPythonSymbol candidate, ISyntaxNode reference)
        {
            var parent = reference?.Parent;
            if (parent != null && parent.NodeType == PythonCommonTokens.FunctionCallExpression)
            {
                var method = candidate as IPythonMethodSymbol;
                var argList = parent.FindNode(PythonCommonTokens.ArgsList);
                var argCount = argList?.ChildCount ?? 0;
                if (method != null)
                {
                    for (int i = 0; i < Math.Min(method.Parameters.Count, argCount); i++)
                    {
                        if (!IsTypeCompatible(method.Parameters[i].ParameterType, argList.ChildList[i]))
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The argument's type comes from its first child expression; a childless argument yields a
        /// null type, which is handed to the type checker unchanged.
        /// </summary>
        protected bool IsTypeCompatible(IPythonTypeSymbol type, ISyntaxNode argument)
        {
            var argumentType = argument.HasChildren ?
                model.GetSymbolType(argument.ChildList[0]) : null;

            return PythonTypeChecker.IsTypeCompatible(type, argumentType);
        }

        /// <summary>
        /// Accepts every reference and symbol pairing, so only scope and position restrict lookups.
        /// </summary>
        protected bool IsValidReference(ISyntaxNode reference, IPythonSymbol symbol)
        {
            return true;
        }

        protected virtual void LoadDeclarations()
        {

        }

        protected virtual void LoadDescription()
        {

        }

        protected virtual void AddDeclarations()
        {

        }

        /// <summary>
        /// Creates the bucket on first use of a name and appends otherwise, so registering the same
        /// symbol twice adds it twice.
        /// </summary>
        protected virtual void AddDeclaration(IPythonSymbol symbol)
        {
            IList<IPythonSymbol> symbols;
            if (!declarations.TryGetValue(symbol.Name, out symbols))
            {
                symbols = new List<IPythonSymbol>();
                declarations[symbol.Name] = symbols;
            }
            symbols.Add(symbol);
        }
    }

    /// <summary>
    /// Loop scope whose declarations come from declaration statements directly under the loop node.
    /// </summary>
    public class PythonForStatementContext : PythonBlockContext
    {
        public PythonForStatementContext(IPythonSemanticModel model, ISyntaxNode node, IPythonSymbol containingSymbol)
            : base(model, node, containingSymbol)
        { }

        protected override void LoadDeclarations()
        {
            if(Node == null)
                return;

            LoadForInitializer(Node);
        }

        /// <summary>
        /// Children of other node types are ignored; only declaration statements contribute locals.
        /// </summary>
        protected virtual void LoadForInitializer(ISyntaxNode node)
        {
            if (!node.HasChildren)
                return;

            foreach (var child in node.ChildList)
            {
                switch (child.NodeType)
                {
                    case PythonCommonTokens.DeclarationStatement:
                        LoadLocalVariables(child);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Passing a null symbol makes the inherited constructor build a fresh method symbol through
    /// PythonMethodContext.CreateSymbol.
    /// </summary>
    public class PythonLambdaContext : PythonMethodContext
    {
        public PythonLambdaContext(IPythonSemanticModel model, ISyntaxNode node, IPythonSymbol containingSymbol)
            : base(model, node, null, containingSymbol)
        { }

        /// <summary>
        /// Replaces the method parameter-list loading entirely: parameters come from the Lambda
        /// node's ParameterElement children, and base.LoadDeclarations is not called.
        /// </summary>
        protected override void LoadDeclarations()
        {
            if (Node == null)
                return;

            var method = Symbol as IPythonMethodSymbol;
            if (method == null)
                return;

            var node = Node.FindNode(PythonCommonTokens.Lambda);
            if ((node == null) || !node.HasChildren)
                return;

            foreach (var child in node.ChildList)
            {
                IPythonParameterSymbol parameter = null;

                switch (child.NodeType)
                {
                    case PythonCommonTokens.ParameterElement:
                        parameter = new PythonParameterSymbol(child.Name, method);
                        break;
                }

                if (parameter != null)
                {
                    // Recording the source position lets IsValidPosition and navigation point at
                    // the parameter.
                    parameter.Location = child.Position;
                    method.Parameters.Add(parameter);
                }
            }
        }
    }

    public class PythonMethodContext : PythonContext
    {
        public PythonMethodContext(IPythonSemanticModel model, ISyntaxNode node,
            IPythonSymbol symbol, IPythonSymbol containingSymbol)
            : base(model, node, symbol, containingSymbol)
        { }

        protected override IPythonSymbol CreateSymbol(string name, IPythonSymbol containingSymbol)
        {
            return new PythonMethodSymbol(name, containingSymbol);
        }

        /// <summary>
        /// Parameters are appended to the method symbol here, so reloading the same symbol would
        /// add them again.
        /// </summary>
        protected override void LoadDeclarations()
        {
            base.LoadDeclarations();
            LoadParamtererList();
        }

        /// <summary>
        /// Copies the description node's text onto the method symbol; absent descriptions leave the
        /// existing value untouched.
        /// </summary>
        protected override void LoadDescription()
        {
            if (Node == null)
                return;

            var method = Symbol as IPythonMethodSymbol;
            if (method == null)
                return;

            var node = Node.FindNode(PythonCommonTokens.Description);
            if (node != null)
                method.Description = node.GetDescription();
        }

        protected virtual void LoadParamtererList()
        {
            if (Node == null)
                return;

            var method = Symbol as IPythonMethodSymbol;
            if (method == null)
                return;

            var node = Node.FindNode(PythonCommonTokens.ParameterList);
            if (node == null || !node.HasChildren)
                return;

            // Parameter order in the list is the call-argument order used by
            // IsBestCandiateByArgType.
            foreach (var child in node.ChildList)
            {
                IPythonParameterSymbol parameter = null;

                switch (child.NodeType)
                {
                    case PythonCommonTokens.Parameter:
                        parameter = new PythonParameterSymbol(child.Name, method);
                        break;
                }

                if (parameter != null)
                {
                    parameter.Location = child.Position;
                    method.Parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// Registers only parameters; nothing else in a method body becomes a lookup entry at this
        /// level.
        /// </summary>
        protected override void AddDeclarations()
        {
            AddParameters();
        }

        protected virtual void AddParameters()
        {
            var method = Symbol as IPythonMethodSymbol;
            if (method == null)
                return;

            foreach (var parameter in method.Parameters)
                AddDeclaration(parameter);
        }
    }

    public class PythonModuleContext : PythonClassContext
    {
        public PythonModuleContext(IPythonSemanticModel model, ISyntaxNode node,
            IPythonModuleSymbol symbol)
            : base(model, node, symbol, null)
        { }

        public PythonModuleContext(IPythonSemanticModel model, IPythonSymbol symbol)
            : base(model, symbol)
        { }

        /// <summary>
        /// Lookup order is module globals, then each import in the order loaded, then the
        /// registered declarations; the first hit wins, so a global shadows an imported name of the
        /// same spelling.
        /// </summary>
        public override IPythonSymbol FindDeclaration(ISyntaxNode reference, Point position)
        {
            var module = Symbol as IPythonModuleSymbol;
            if (module == null)
                return base.FindDeclaration(reference, position);

            var symbol = module.FindGlobalVariable(reference.Name);
            if (symbol != null)
                return symbol;

            foreach (var import in module.Imports)
            {
                symbol = import.FindDeclaration(reference.Name);
                if (symbol != null)
                    return symbol;
            }

            return base.FindDeclaration(reference, position);
        }

        /// <summary>
        /// Imports are registered after the inherited declarations, so for duplicate names they
        /// come later and win in FindBestCandidate when every other filter ties.
        /// </summary>
        protected override void AddDeclarations()
        {
            base.AddDeclarations();
            AddImports();
        }

        protected virtual void AddImports()
        {
            var module = Symbol as IPythonModuleSymbol;
            if (module == null)
                return;

            AddImports(module);
        }

        protected virtual void AddImports(IPythonModuleSymbol moduleSymbol)
        {
            foreach (var import in moduleSymbol.Imports)
                AddDeclaration(import);
        }

        protected override IPythonSymbol CreateSymbol(string name, IPythonSymbol containingSymbol)
        {
            return new PythonModuleSymbol(string.Empty, name, containingSymbol);
        }

        protected override void LoadDescription()
        {
            var symbol = Symbol as IPythonModuleSymbol;
            if (symbol == null)
                return;

            if (Node != null)
                symbol.Description = Node.GetDescription();
        }

        /// <summary>
        /// Dispatches each top-level child by node type; unrecognised node types are skipped, and
        /// declaration order in the file is preserved in Members and Imports.
        /// </summary>
        protected override void LoadDeclarations()
        {
            if (Node == null || !Node.HasChildren)
                return;

            foreach (var child in Node.ChildList)
            {
                switch (child.NodeType)
                {
                    case PythonCommonTokens.ClassDeclaration:
                        LoadClassDeclaration(child);
                        break;
                    case PythonCommonTokens.StructDefinition:
                        LoadStructDeclaration(child);
                        break;
                    case PythonCommonTokens.MethodDeclaration:
                        LoadMethodDeclaration(child);
                        break;
                    case PythonCommonTokens.FieldDeclaration:
                        LoadFieldDeclaration(child);
                        break;
                    case PythonCommonTokens.AssignmentStatement:
                        LoadAssignmentDeclarations(child);
                        break;
                    case PythonCommonTokens.UsingStatement:
                        LoadImportDeclarations(child);
                        break;
                }
            }
        }

        /// <summary>
        /// Two forms are handled: a named import node declares each of its NamePath children, while
        /// an unnamed one declares the single name path under its own name.
        /// </summary>
        protected virtual void LoadImportDeclarations(ISyntaxNode node)
        {
            var module = Symbol as IPythonModuleSymbol;
            if (module == null)
                return;
            var namepath = node.FindNode(PythonCommonTokens.NamePath);
            if (namepath == null)
                return;

            var name = node.Name;
            // A non-empty node name selects the first form; otherwise the name path's text becomes
            // both the symbol name and its module name.
            var import = !string.IsNullOrEmpty(name);
            if (!import)
                name = namepath.Name;

            var symbol = new PythonImportSymbol(name, module);
            symbol.ModuleName = name;

            if (import)
            {
                foreach (var child in node.ChildList)
                {
                    if (child.NodeType == PythonCommonTokens.NamePath)
                    {
                        var alias = child.FindNode(PythonCommonTokens.Alias);
                        // Each entry maps the imported name to its alias, or to itself when no
                        // alias node is present.
                        symbol.AddDeclaration(child.Name, alias != null ? alias.Name : child.Name);
                    }
                }
            }
            else
                symbol.AddDeclaration(name, name);

            // Location points at the node's name for the named form and at the name path
            // otherwise, matching where the symbol's name came from.
            symbol.Location = import ? node.GetNamePosition() : namepath.GetNamePosition();

            // Only module.Imports is updated here; the name reaches the lookup table later, when
            // AddImports runs during AddDeclarations.
            module.Imports.Add(symbol);
        }

        /// <summary>
        /// Classes become module members positioned at their name; their bodies are not read here.
        /// </summary>
        protected virtual void LoadClassDeclaration(ISyntaxNode node)
        {
            var module = Symbol as IPythonModuleSymbol;
            if (module == null)
                return;

            var symbol = new PythonClassSymbol(node.Name, module);
            symbol.Location = node.GetNamePosition();
            module.Members.Add(symbol);
        }

        protected virtual void LoadStructDeclaration(ISyntaxNode node)
        {
            var module = Symbol as IPythonModuleSymbol;
            if (module == null)
                return;

            var symbol = new PythonStructSymbol(node.Name, module);
            symbol.Location = node.GetNamePosition();
            module.Members.Add(symbol);
        }
    }
}
