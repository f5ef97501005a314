/*
 * Binds a parsed Python syntax tree to symbols and infers types for editor features. Build clears
 * both lookup tables, sets the code environment and module symbol, then walks the tree from the
 * root through BindNode, which sends each node kind to its own binder. The contexts list works as
 * a scope stack: binders push a context before binding children and pop it in a finally block, and
 * FindDeclaration searches it from the innermost scope outward. Resolved symbols go into a
 * node-to-symbol table and a symbol-to-references table, which GetSymbol, GetReferences and
 * GetSymbolType read after Build. Types are set on variable, field and parameter symbols only
 * after their child nodes are bound, so the order of binding decides what a later lookup sees.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Veldevik.Common;
using Veldevik.Common.Python;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Provides a type information for python syntax tree.
    /// </summary>
    public class PythonSemanticModel : IPythonSemanticModel
    {
        /// <summary>
        /// Maps each bound syntax node to the one symbol it resolves to. AddSymbol replaces an
        /// existing entry, so a node never holds two symbols. The table is rebuilt on every Build.
        /// </summary>
        private IDictionary<ISyntaxNode, IPythonSymbol> symbols =
            new Dictionary<ISyntaxNode, IPythonSymbol>();

        /// <summary>
        /// Lists, for each symbol, the nodes that refer to it, with at most one reference per node.
        /// Built-in object and primitive type symbols never get an entry because AddSymbol returns
        /// before recording them.
        /// </summary>
        private IDictionary<IPythonSymbol, IList<SymbolReference>> symbolReferences =
            new Dictionary<IPythonSymbol, IList<SymbolReference>>();

        /// <summary>
        /// Whether built with IsGlobal true.
        /// </summary>
        public bool IsGlobal { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to suppress errors for unresolved declarations.
        /// </summary>
        public static bool SuppressErrors { get; set; } = true;

        /// <summary>
        /// Gets or sets the <see cref="Common.Python.ICodeEnvironment">
        /// CodeEnvironment</see>.
        /// </summary>
        /// <value>A <see cref="Common.Python.ICodeEnvironment">
        /// CodeEnvironment</see>.</value>
        public ICodeEnvironment CodeEnvironment { get; set; }

        /// <summary>
        /// Gets the <see cref="IPythonModuleSymbol">ModuleSymbol</see>.
        /// </summary>
        /// <value>Object <see cref="IPythonModuleSymbol">
        /// IPythonModuleSymbol</see>.</value>
        public IPythonModuleSymbol ModuleSymbol { get; private set; }

        /// <summary>
        /// Returns symbol for the specified node.
        /// </summary>
        /// <param name="node">A <see cref="ISyntaxNode">ISyntaxNode</see>
        /// object.</param>
        public virtual IPythonSymbol GetSymbol(ISyntaxNode node)
        {
            // Any node not bound during the last Build gives null, including nodes of an older
            // tree, since Build clears this table.
            IPythonSymbol symbol;
            if (symbols.TryGetValue(node, out symbol))
                return symbol;

            return null;
        }

        /// <summary>
        /// Returns references for the specified symbol.
        /// </summary>
        /// <param name="symbol">A <see cref="IPythonSymbol">
        /// IPythonSymbol</see> object.</param>
        public virtual IList<SymbolReference> GetReferences(IPythonSymbol symbol)
        {
            // Returns null rather than an empty list when the symbol has no recorded uses; this
            // always holds for built-in type symbols.
            IList<SymbolReference> references;
            if (symbolReferences.TryGetValue(symbol, out references))
                return references;
            return null;
        }

        /// <summary>
        /// Returns type symbol for the specified node.
        /// </summary>
        /// <param name="node">A <see cref="ISyntaxNode">ISyntaxNode</see>
        /// object.</param>
        public virtual IPythonTypeSymbol GetSymbolType(ISyntaxNode node)
        {
            // Same lookup as the two-argument overload, but the static flag is discarded.
            return GetSymbolType(node, out _);
        }

        /// <summary>
        /// Returns type symbol for the specified symbol.
        /// </summary>
        /// <param name="symbol">A <see cref="IPythonSymbol">
        /// IPythonSymbol</see> object.</param>
        public virtual IPythonTypeSymbol GetSymbolType(IPythonSymbol symbol, out bool isStatic)
        {
            // isStatic is true only when the symbol is itself a type or is an import of a static
            // module; BindMemberAccess hands this flag to the class context it pushes.
            isStatic = false;
            // The type check comes first, so a class symbol returns itself rather than some member
            // type.
            if (symbol is IPythonTypeSymbol typeSym)
            {
                isStatic = true;
                return typeSym;
            }

            // Variables, fields and parameters give whatever type binding has stored so far. This
            // can still be null if no assignment, for loop or parameter binder has set it yet.
            if (symbol is IPythonLocalVariableSymbol localVar)
                return localVar.VariableType;

            if (symbol is IPythonFieldSymbol fieldVar)
                return fieldVar.FieldType;

            if (symbol is IPythonParameterSymbol parameterVar)
                return parameterVar.ParameterType;

            // A method gives its return type, so a name that resolves to a function is typed by
            // what the function returns.
            if (symbol is IPythonMethodSymbol methodSym)
                return methodSym.ReturnType;

            if (symbol is IPythonImportSymbol importSym)
            {
                // An import gives its loaded module symbol. If LoadModule failed, the module is
                // null, so both the result and isStatic are null and false.
                isStatic = (importSym.Module != null && importSym.Module.IsStatic);
                return importSym.Module;
            }

            // Any other symbol kind has no type.
            return null;
        }

        /// <summary>
        /// Returns type symbol for the specified node.
        /// </summary>
        /// <param name="node">A <see cref="ISyntaxNode">ISyntaxNode</see>
        /// object.</param>
        public virtual IPythonTypeSymbol GetSymbolType(ISyntaxNode node, out bool isStatic)
        {
            // Reset first so every return that does not go through the symbol lookup at the end
            // reports non-static.
            isStatic = false;
            // Recognises expression shapes whose type follows from their form. Cases that break
            // instead of returning fall through to the identifier lookup at the end.
            switch (node.NodeType)
            {
                case (int)PythonNodeType.TypeSpecifier:
                    // The attribute value must be an int token type. A missing attribute, a
                    // non-int value or an unlisted keyword all break to the fallback.
                    var attr = node.FindAttribute("Type Specifier");
                    if (attr != null)
                    {
                        var value = attr.Value;
                        if (value is int)
                        {
                            switch ((int)value)
                            {
                                case (int)TokenType.KeywordInt:
                                    return PythonPrimitiveTypeSymbol.IntType;
                                case (int)TokenType.KeywordFloat:
                                // Float and decimal keywords both map to the float type, and
                                // string and char both map to the string type.
                                case (int)TokenType.KeywordDecimal:
                                    return PythonPrimitiveTypeSymbol.FloatType;
                                case (int)TokenType.KeywordBool:
                                    return PythonPrimitiveTypeSymbol.BoolType;
                                case (int)TokenType.KeywordString:
                                case (int)TokenType.KeywordChar:
                                    return PythonPrimitiveTypeSymbol.StringType;
                            }
                        }
                    }

                    break;
                case (int)PythonNodeType.NegationExpression:
                // Unary and additive expressions take the type of their first operand only. For a
                // + b with a typed int the result is int, whatever b is.
                case (int)PythonNodeType.PlusEqualsExpression:
                case (int)PythonNodeType.AddExpression:
                case (int)PythonNodeType.MinusExpression:
                case (int)PythonNodeType.MinusEqualsExpression:
                    if (node.HasChildren)
                    {
                        var typeSym = GetSymbolType(node.ChildList[0]);
                        if (typeSym != null)
                            return typeSym;
                    }

                    break;
                case (int)PythonNodeType.ParenthesizedExpression:
                    if (node.HasChildren)
                    {
                        var firstChild = node.ChildList[0];
                        // An Operand wrapper is unwrapped so that (x) is typed by x's own node and
                        // not by the wrapper.
                        if (firstChild.NodeType == (int)PythonNodeType.Operand && firstChild.HasChildren)
                            firstChild = firstChild.ChildList[0];
                        var typeSym = GetSymbolType(firstChild);
                        if (typeSym != null)
                            return typeSym;
                    }

                    break;
                case (int)PythonNodeType.TupleExpression:
                    // Tuples, comparisons, lambdas and list, set and dict displays have fixed
                    // types, so their children are never examined.
                    return PythonObjectTypeSymbol.TupleType;
                case (int)PythonNodeType.PrimaryExpression:
                    if (node.HasChildren)
                    {
                        var typeSym = GetSymbolType(node.ChildList[0]);
                        if (typeSym != null)
                            return typeSym;
                    }

                    break;
                case (int)PythonNodeType.EqualsExpression:
                case (int)PythonNodeType.NotEqualsExpression:
                case (int)PythonNodeType.GreaterThanExpression:
                case (int)PythonNodeType.LessThanExpression:
                    // Comparisons are always bool, whatever their operands.
                    return PythonPrimitiveTypeSymbol.BoolType;
                case (int)PythonNodeType.AnonymousFunctionExpression:
                    return PythonObjectTypeSymbol.FunctionType;
                case (int)PythonNodeType.ElementAccessList:
                    return PythonObjectTypeSymbol.ListType;
                case (int)PythonNodeType.ElementAccessSet:
                    return PythonObjectTypeSymbol.SetType;
                case (int)PythonNodeType.ElementAccessDict:
                    return PythonObjectTypeSymbol.DictType;
            }

            // Reached by identifiers and by expressions whose first-child lookup gave null. Only
            // nodes marked as identifiers that have a bound symbol get a type here; everything
            // else gives null.
            if ((node.Options & ParserNodeOptions.IsId) != 0)
            {
                var sym = GetSymbol(node);
                if (sym != null)
                    return GetSymbolType(sym, out isStatic);
            }

            return null;
        }

        /// <summary>
        /// Builds symbol information a tree with the specified root node.
        /// </summary>
        /// <param name="parser">A <see cref="PythonParser">SyntaxParser</see>
        /// object.</param>
        public virtual void Build(PythonParser parser)
        {
            // Both tables are emptied first, so symbols and references from an earlier tree no
            // longer resolve.
            symbols.Clear();
            symbolReferences.Clear();
            if (parser == null)
                return;
            // The environment and module symbol are set before any binding, because LoadModule
            // reads CodeEnvironment and the root module context reads ModuleSymbol.
            CodeEnvironment = GetCodeEnvironment(parser);
            ModuleSymbol = CreateModuleSymbol(parser);
            ModuleSymbol.IsGlobal = IsGlobal;
            // A fresh scope stack for this build. Every binder pops what it pushes, so the stack
            // is empty again when binding ends.
            IList<PythonContext> contexts = new List<PythonContext>();
            BindUnit(parser.SyntaxTree, contexts);
        }

        /// <summary>
        /// Creates instance of <see cref="IPythonModuleSymbol">
        /// IPythonModuleSymbol</see>.
        /// </summary>
        /// <returns>Object <see cref="IPythonModuleSymbol">
        /// IPythonModuleSymbol</see>.</returns>
        protected virtual IPythonModuleSymbol CreateModuleSymbol(PythonParser parser)
        {
            // The module symbol is named after the parser's file name; the other arguments are
            // left empty or null.
            return new PythonModuleSymbol(parser.FileName, string.Empty, null);
        }

        protected ICodeEnvironment GetCodeEnvironment(PythonParser parser)
        {
            // A code environment supplied by the parser takes precedence; otherwise one is built
            // with a single search directory.
            if (parser.CodeEnvironment != null)
                return parser.CodeEnvironment;
            var fileName = parser.FileName;
            // Only a fully qualified file name yields a directory, for example /src/app.py gives
            // /src. A relative or empty name gives an empty search directory.
            var dir = (!string.IsNullOrEmpty(fileName) && PathUtilities.IsPathFullyQualified(fileName))
                ? Path.GetDirectoryName(fileName)
                : string.Empty;
            if (dir != null)
                return new CodeEnvironment(null, new[] { dir }, null, null,
                    TechnologyEnvironment.System);
            return null;
        }

        /// <summary>
        /// Binds a error with specified parameters.
        /// </summary>
        protected virtual void BindError(ISyntaxNode node, Point pos, Point endPos)
        {
            // The flag is static, so it applies to every model at once. Its default of true means
            // no declaration errors are recorded until it is turned off.
            if (SuppressErrors)
                return;
            ISyntaxError error = new SyntaxError(pos, node.Name, "Can't find declaration");
            // A negative Y in endPos stands for an unknown end, so the error keeps its default
            // range end.
            if (endPos.Y >= 0)
                error.Range.EndPoint = endPos;
            error.ErrorType = SyntaxErrorType.CompileTimeFatal;
            node.AddError(error);
        }

        /// <summary>
        /// Binds error for the specified node.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        protected virtual void BindError(ISyntaxNode node)
        {
            // The span defaults to the node's name position up to the node's end. When a Name
            // attribute exists, the span is narrowed to the name text: "foo" at (4,2) gives (4,2)
            // to (7,2).
            var pos = node.GetNamePosition();
            var endPos = node.Range.EndPoint;
            var name = node.FindAttribute(PythonNodeType.Name.ToString());
            if (name != null)
            {
                pos = name.Position;
                endPos = new Point(name.Position.X + name.Value.ToString().Length, name.Position.Y);
            }

            BindError(node, pos, endPos);
        }

        /// <summary>
        /// Binds tree unit.
        /// See <see cref="Common.AbstractSyntaxParser.Units"/>
        /// </summary>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindUnit(ISyntaxTree tree, IList<PythonContext> contexts)
        {
            // Without a syntax tree nothing is bound, and both tables stay empty after Build.
            if (tree == null)
                return;
            // The root node's own context, such as the module context, is created when
            // DoBindChildNodes reaches it through GetContext.
            BindNode(tree.Root, contexts);
        }

        /// <summary>
        /// Binds a class node.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindClass(ISyntaxNode node, IList<PythonContext> contexts)
        {
            // The class name is resolved in the enclosing scopes first, so its symbol is already
            // in the table when it is read just below and when CreateContext builds the class
            // context.
            DoBindNode(node, contexts);
            if (!node.HasChildren)
                return;
            var classSym = GetSymbol(node) as IPythonClassSymbol;
            // The base type is bound before the body and in the outer scopes, so base names
            // resolve outside the class. BaseType is therefore set before any super() call in the
            // body reads it.
            var baseType = node.FindNode((int)PythonNodeType.BaseType);
            if (baseType != null)
            {
                BindNode(baseType, contexts);
                // The first child of the base-type node gives the base class. A base that resolves
                // to something other than a class leaves BaseType null.
                if (baseType.HasChildren)
                    classSym.BaseType = GetSymbol(baseType.ChildList[0]) as
                        IPythonClassSymbol;
                // The base-type node is passed as the node to skip, so it is not bound a second
                // time inside the class context.
                DoBindChildNodes(node, contexts, baseType);
            }
            else
            {
                DoBindChildNodes(node, contexts, null);
            }
        }

        /// <summary>
        /// Binds node's symbol.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void DoBindNode(ISyntaxNode node,
            IList<PythonContext> contexts)
        {
            // Only nodes marked as identifiers are resolved; every other node passes through
            // without a symbol.
            if ((node.Options & ParserNodeOptions.IsId) != 0)
            {
                var pos = node.Position;
                var endPos = node.Range.EndPoint;
                // Calculate symbol
                var sym = FindDeclaration(node, contexts, ref pos, ref endPos);
                if (sym != null)
                {
                    // On success the node is bound and a reference is added. On failure the node
                    // stays unbound and an error is raised unless errors are suppressed.
                    AddSymbol(node, sym);
                }
                else
                {
                    BindError(node, pos, endPos);
                }
            }
        }

        /// <summary>
        /// Returns initializer for the specified child node index.
        /// </summary>
        protected virtual ISyntaxNode GetInitializer(ISyntaxNode node, int index)
        {
            // An index past the value's children gives null. In a, b = x there is one value child,
            // so b gets no initializer and keeps its type.
            if (index >= node.ChildCount)
                return null;
            return node.ChildList[index];
        }

        /// <summary>
        /// Binds assignment statement.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindAssigmentStatement(ISyntaxNode node,
            IList<PythonContext> contexts)
        {
            // Children are bound first so that each target already has its symbol before a type is
            // assigned to it.
            BindChildNodes(node, contexts);
            // At least one target plus the value are needed. The last child is always treated as
            // the value side.
            if (node.ChildCount < 2)
                return;
            var declarationNode = node.ChildList[node.ChildCount - 1];
            if (!declarationNode.HasChildren)
                return;
            // Every child except the last is a target list.
            for (int i = 0; i < node.ChildCount - 1; i++)
            {
            	var childNode = node.ChildList[i];
                if (!childNode.HasChildren)
                    continue;
                // Targets written as a tuple are skipped, so their names get no type from this
                // statement.
                if (childNode.NodeType == (int)PythonNodeType.TupleExpression)
                    continue;
                // Each target is paired with the value child at the same position within its own
                // parent. In a, b = 1, "s", a takes value child 0 and b takes value child 1.
                foreach (var id in childNode.ChildList)
                {
                    if (IsDeclarationNode(id) || IsMemberAccessExpression(id))
                    {
                        var initializerNode = GetInitializer(declarationNode, id.Index);
                        if (initializerNode == null)
                            continue;
                        var sym = GetSymbol(id);
                        if (sym == null)
                            continue;
                        var typeSym = GetSymbolType(initializerNode);
                        if (typeSym == null)
                            continue;
                        // When a list value meets more than one target, the element types are not
                        // known, so object is used instead of the list type.
                        if (typeSym == PythonObjectTypeSymbol.ListType
                            && childNode.ChildList.Count > 1)
                        {
                            typeSym = PythonObjectTypeSymbol.ObjectType;
                        }

                        // Only local variables and fields receive the type; other symbol kinds are
                        // left unchanged. A later assignment in tree order overwrites an earlier
                        // one.
                        var localVar = sym as IPythonLocalVariableSymbol;
                        if (localVar != null)
                        {
                            localVar.VariableType = typeSym;
                        }

                        var fieldVar = sym as IPythonFieldSymbol;
                        if (fieldVar != null)
                        {
                            fieldVar.FieldType = typeSym;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds parenthesized expression.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindParenthesizedExpression(ISyntaxNode node,
            IList<PythonContext> contexts)
        {
            // Empty parentheses are treated like any plain node.
            if (!node.HasChildren)
            {
                DoBindNode(node, contexts);
                return;
            }

            var child = node.ChildList[0];
            // The inner expression is bound in the current scopes; parentheses never open a new
            // context.
            BindNode(child, contexts);
            if (child != null && child.HasChildren)
            {
                // The parenthesized node takes the symbol of its inner operand's first child
                // without adding a reference, so (x) resolves to x while the reference list counts
                // only x's own node.
                var childSym = GetSymbol(child.ChildList[0]);
                if (childSym != null)
                    AddSymbol(node, childSym, false);
            }
        }

        /// <summary>
        /// Binds tuple expression.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindTupleExpression(ISyntaxNode node,
            IList<PythonContext> contexts)
        {
            // An empty tuple is resolved like a plain node.
            if (!node.HasChildren)
            {
                DoBindNode(node, contexts);
                return;
            }

            // DoBindChildNodes is used instead of BindChildNodes, so the tuple node itself is
            // never looked up as an identifier.
            DoBindChildNodes(node, contexts, null);
            // The tuple node is bound to the built-in tuple type. AddSymbol records no reference
            // for built-in types.
            AddSymbol(node, PythonObjectTypeSymbol.TupleType);
        }

        /// <summary>
        /// Binds element access expression.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindElementAccess(ISyntaxNode node,
            IList<PythonContext> contexts)
        {
            // The children are bound first so the container expression has a symbol before its
            // type is read.
            DoBindChildNodes(node, contexts, null);
            // Bind element access for array type
            if (node.HasChildren)
            {
                // The container's type is mapped to its element type. A list or dict gives object,
                // a string gives string, and range gives int.
                var typeSym = GetSymbolType(node.ChildList[0]);
                var elementTypeSym = GetElementSymbolType(typeSym);
                if (elementTypeSym != null)
                {
                    AddSymbol(node, elementTypeSym, false);
                }
                else
                {
                    // An unknown container type, including class instances and unresolved names,
                    // puts an error on the whole access node.
                    BindError(node);
                }
            }
        }

        /// <summary>
        /// Binds method parameter.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindMethodParameter(ISyntaxNode node,
            IList<PythonContext> contexts)
        {
            // The parameter's name is bound first, through DoBindNode, in the method context
            // already on the stack.
            BindChildNodes(node, contexts);
            // Set instance type for the first parameter and object type for the
            //	rest of parameters
            var parameterSym = GetSymbol(node) as IPythonParameterSymbol;
            if (parameterSym != null)
            {
                // Check for instance method
                if (node.Index == 0)
                {
                    // The first parameter of a non-static method is typed as the enclosing class.
                    // In def f(self) inside class A, self gets type A, which lets self.x resolve
                    // through BindMemberAccess.
                    var methodSym = GetContainingSymbol(contexts) as IPythonMethodSymbol;
                    if (methodSym != null && !methodSym.IsStatic)
                    {
                        var classSym = methodSym?.ContainingSymbol as IPythonClassSymbol;
                        if (classSym != null && !(classSym is IPythonModuleSymbol))
                            parameterSym.ParameterType = classSym;
                    }
                }

                // Check for object type
                if (parameterSym.ParameterType == null)
                    parameterSym.ParameterType = PythonObjectTypeSymbol.ObjectType;
            }
        }

        /// <summary>
        /// Binds lambda parameter.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindLambdaParameter(ISyntaxNode node,
            IList<PythonContext> contexts)
        {
            // Lambda parameters are always typed object, replacing any type bound earlier.
            BindChildNodes(node, contexts);
            // Set object type for the parameter
            var parameterSym = GetSymbol(node) as IPythonParameterSymbol;
            if (parameterSym != null)
            {
                parameterSym.ParameterType = PythonObjectTypeSymbol.ObjectType;
            }
        }

        /// <summary>
        /// Binds for statement.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindForStatement(ISyntaxNode node,
            IList<PythonContext> contexts)
        {
            // Children are bound inside the for-statement context that GetContext creates, so the
            // loop names already have symbols when their types are set.
            BindChildNodes(node, contexts);
            // The IdList child holds the loop variables, and the Operand child holds the
            // expression being iterated.
            var localNode = node.FindNode((int)PythonNodeType.IdList);
            var rangeExpr = node.FindNode((int)PythonNodeType.Operand);
            if (localNode == null || rangeExpr == null)
                return;
            // Only plain names among the loop targets are typed; nested target shapes are skipped.
            for (int i = 0; i < localNode.ChildCount; i++)
            {
                var id = localNode.ChildList[i];
                if (id.NodeType == (int)PythonNodeType.VariableDeclarator)
                {
                    var localVarSym = GetSymbol(id) as IPythonLocalVariableSymbol;
                    if (localVarSym != null)
                    {
                        // Each loop variable takes the element type of the iterated expression. An
                        // expression typed range gives int and a string gives string; an unknown
                        // type puts an error on the loop variable.
                        var typeSym = (
                            rangeExpr.ChildCount > 0) ? GetSymbolType(rangeExpr.ChildList[0]) : null;
                        var elementTypeSym = GetElementSymbolType(typeSym);
                        if (elementTypeSym != null)
                        {
                            localVarSym.VariableType = elementTypeSym;
                        }
                        else
                        {
                            BindError(id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds member access.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindMemberAccess(ISyntaxNode node,
            IList<PythonContext> contexts)
        {
            // A member access with no target is resolved as a plain name.
            if (!node.HasChildren)
            {
                DoBindNode(node, contexts);
                return;
            }

            // The target left of the dot is bound first, because its type decides where the member
            // name is looked up.
            var targetExpression = node.ChildList[0];
            BindNode(targetExpression, contexts);
            // isStatic separates access through the class itself from access through an instance,
            // and is passed into the class context below.
            var targetTypeSym = GetSymbolType(targetExpression, out var isStatic);
            var classSym = targetTypeSym as IPythonClassSymbol;
            // Only targets whose type is a class symbol can resolve a member. Any other target
            // type, or none, puts an error on the node.
            if (classSym != null)
            {
                // The parent check recognises a member access written as an assignment side. In
                // self.x = 1 inside __init__ or __new__ of that class, the field x is added before
                // the lookup below, so the lookup finds it.
                if (IsAssignmentStatement(node.Parent))
                {
                    if (InClassConstructor(classSym, contexts))
                    {
                        // Add new field to class whithin class constructor in assignment statement
                        classSym.AddField(node.Name);
                    }
                }

                // The class context is marked local, so FindDeclaration searches only the class's
                // members and never falls back to outer variables for the name after the dot.
                var context = new PythonClassContext(this, classSym);
                contexts.Add(context);
                try
                {
                    context.IsLocal = true;
                    context.IsStatic = isStatic;
                    context.Load();
                    DoBindNode(node, contexts);
                }
                finally
                {
                    // The pop is in finally so the stack stays balanced even if binding throws.
                    contexts.RemoveAt(contexts.Count - 1);
                }
            }
            else
            {
                BindError(node);
            }
        }

        /// <summary>
        /// Binds invocation expression.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindInvocationExpression(ISyntaxNode node,
            IList<PythonContext> contexts)
        {
            // skipNode holds a child that is already bound here, so DoBindChildNodes does not bind
            // it again.
            ISyntaxNode skipNode = null;
            // Check base constructor call
            if (node.HasChildren)
            {
                var child = node.ChildList[0];
                // For super, the binder walks outward from the innermost symbol to the first class
                // and binds the super name to that class's base. In class B(A), super() resolves
                // to A. A class without a base, or no class at all, leaves super to normal lookup.
                if (child.Name == "super")
                {
                    // Add base class symbol for super identifier
                    for (var symbol = GetContainingSymbol(contexts); symbol != null;
                        symbol = symbol.ContainingSymbol)
                    {
                        var classSym = symbol as IPythonClassSymbol;
                        if (classSym != null)
                        {
                            if (classSym.BaseType == null)
                                break;
                            AddSymbol(child, classSym.BaseType);
                            skipNode = child;
                            break;
                        }
                    }
                }
            }

            // Bind type arguments
            if (skipNode == null)
            {
                // Only when super was not handled, the type-argument list is bound first and then
                // skipped during the child pass.
                var typeArgs = node.FindNode((int)PythonNodeType.TypeArgumentList);
                if (typeArgs != null)
                {
                    BindNode(typeArgs, contexts);
                }

                skipNode = typeArgs;
            }

            // The remaining children, including the called expression, are bound in the current
            // scopes.
            DoBindChildNodes(node, contexts, skipNode);
            // Bind symbol of the invoked expression
            if (node.HasChildren)
            {
                // The call node takes the callee's symbol without adding a reference, so GetSymbol
                // on the call returns the method or class that was called.
                var sym = GetSymbol(node.ChildList[0]);
                if (sym != null)
                {
                    AddSymbol(node, sym, false);
                }
            }
        }

        /// <summary>
        /// Returns element type for given array type.
        /// </summary>
        protected virtual IPythonTypeSymbol GetElementSymbolType(IPythonTypeSymbol typeSymbol)
        {
            // A null type gives null.
            if (typeSymbol != null)
            {
                // The container types list, dict, tuple and set all give object as their element
                // type.
                if (typeSymbol == PythonObjectTypeSymbol.DictType
                    || typeSymbol == PythonObjectTypeSymbol.ListType
                    || typeSymbol == PythonObjectTypeSymbol.TupleType
                    || typeSymbol == PythonObjectTypeSymbol.SetType)
                {
                    return PythonObjectTypeSymbol.ObjectType;
                }

                // range gives int and a string gives string. Any other type gives null, which
                // callers report as an error.
                if (typeSymbol == PythonObjectTypeSymbol.RangeType)
                    return PythonPrimitiveTypeSymbol.IntType;

                if (typeSymbol == PythonPrimitiveTypeSymbol.StringType)
                    return PythonPrimitiveTypeSymbol.StringType;
            }

            return null;
        }

        /// <summary>
        /// Binds child nodes.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindChildNodes(ISyntaxNode node, IList<PythonContext> contexts)
        {
            BindChildNodes(node, contexts, null);
        }

        /// <summary>
        /// Binds child nodes.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindChildNodes(ISyntaxNode node,
            IList<PythonContext> contexts, ISyntaxNode skipNode)
        {
            // The node is resolved in the outer scopes before its own context is pushed. This is
            // why a class or method name is looked up outside its own body.
            DoBindNode(node, contexts);
            DoBindChildNodes(node, contexts, skipNode);
        }

        /// <summary>
        /// Binds child nodes.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void DoBindChildNodes(ISyntaxNode node, IList<PythonContext> contexts,
            ISyntaxNode skipNode)
        {
            // Leaf nodes push nothing and bind nothing here.
            if (node.HasChildren)
            {
                // Get context
                var context = GetContext(node, contexts);
                if (context != null)
                    contexts.Add(context);
                // Bind child nodes
                try
                {
                    // Children are bound in tree order, so an assignment earlier in the text sets
                    // types before later uses read them.
                    foreach (var childNode in node.ChildList)
                    {
                        // The skip test compares node identity, so only that exact child is
                        // skipped.
                        if (childNode != skipNode)
                            BindNode(childNode, contexts);
                    }
                }
                finally
                {
                    // Restore context
                    if (context != null)
                        contexts.RemoveAt(contexts.Count - 1);
                }
            }
        }

        /// <summary>
        /// Binds a method node.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindMethod(ISyntaxNode node, IList<PythonContext> contexts)
        {
            // A method node with no children is skipped entirely, including its name.
            if (!node.HasChildren)
                return;
            // The name is resolved in the outer scope, then the method context is pushed and the
            // parameters and body are bound inside it.
            BindChildNodes(node, contexts);
        }

        /// <summary>
        /// Binds import node.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindImportNode(ISyntaxNode node, IList<PythonContext> contexts)
        {
            // The import node itself is resolved first.
            DoBindNode(node, contexts);
            var importNode = node;
            // A node without a name is taken to be the from-import form. In that form the import
            // symbol sits on the FromUsingList child.
            if (string.IsNullOrEmpty(node.Name))
            {
                importNode = node.FindNode((int)PythonNodeType.FromUsingList);
                if (importNode != null)
                    DoBindNode(importNode, contexts);
            }

            if (importNode == null)
                return;
            var importSym = GetSymbol(importNode) as IPythonImportSymbol;
            if (importSym != null)
            {
                // A module is loaded only while the import symbol has none yet, so a symbol
                // already holding its module is not loaded again. The module's description is
                // copied onto the import.
                if (importSym.Module == null)
                {
                    importSym.Module = LoadModule(importSym.ModuleName);
                    if (importSym.Module != null)
                        importSym.Description = importSym.Module.Description;
                }

                // When loading fails, the error goes on the outer import node even when the symbol
                // came from its FromUsingList child.
                if (importSym.Module == null)
                    BindError(node);
            }

            // A plain import with no child names stops here.
            if (!importNode.HasChildren)
                return;
            // Fill context
            var context = new PythonModuleContext(this, importSym?.Module);
            contexts.Add(context);
            try
            {
                context.IsLocal = true;
                context.Load();
                DoBindChildNodes(importNode, contexts, null);
            }
            finally
            {
                // The pop is in finally so the stack stays balanced if binding throws.
                contexts.RemoveAt(contexts.Count - 1);
            }
        }

        /// <summary>
        /// Binds a syntax node.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">ISyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual void BindNode(ISyntaxNode node, IList<PythonContext> contexts)
        {
            // Sends each node to its binder. Every binder ends in DoBindNode or DoBindChildNodes,
            // so each node is visited through this switch once per Build.
            switch (node.NodeType)
            {
                case (int)PythonNodeType.AssignmentStatement:
                    BindAssigmentStatement(node, contexts);
                    break;
                case (int)PythonNodeType.ElementAccessExpression:
                case (int)PythonNodeType.SliceExpression:
                    BindElementAccess(node, contexts);
                    break;
                case (int)PythonNodeType.ForInStatement:
                    BindForStatement(node, contexts);
                    break;
                case (int)PythonNodeType.FunctionParameter:
                    BindMethodParameter(node, contexts);
                    break;
                case (int)PythonNodeType.AnonymousFunctionParameter:
                    BindLambdaParameter(node, contexts);
                    break;
                case (int)PythonNodeType.ParenthesizedExpression:
                    BindParenthesizedExpression(node, contexts);
                    break;
                case (int)PythonNodeType.TupleExpression:
                    BindTupleExpression(node, contexts);
                    break;
                case (int)PythonNodeType.MemberAccessExpression:
                    BindMemberAccess(node, contexts);
                    break;
                case (int)PythonNodeType.InvocationExpression:
                    BindInvocationExpression(node, contexts);
                    break;
                case (int)PythonNodeType.PrimaryExpression:
                    // Primary expressions, base types and type specifiers are bound the same way
                    // as the default case.
                    BindChildNodes(node, contexts);
                    break;
                case (int)PythonNodeType.Method:
                    BindMethod(node, contexts);
                    break;
                case (int)PythonNodeType.ClassDeclaration:
                case (int)PythonNodeType.InterfaceDeclaration:
                    BindClass(node, contexts);
                    break;
                case (int)PythonNodeType.BaseType:
                case (int)PythonNodeType.TypeSpecifier:
                    BindChildNodes(node, contexts);
                    break;
                case (int)PythonNodeType.UsingModuleDirective:
                    BindImportNode(node, contexts);
                    break;
                default:
                    BindChildNodes(node, contexts);
                    break;
            }
        }

        /// <summary>
        /// Loads a python module with the given module name.
        /// </summary>
        protected virtual IPythonModuleSymbol LoadModule(string moduleName)
        {
            // Loading uses CodeEnvironment, whose search directories come from GetCodeEnvironment,
            // and may return null.
            return PythonModuleLoader.LoadModule(CodeEnvironment, moduleName);
        }

        /// <summary>
        /// Gets module symbol for the root context.
        /// </summary>
        protected IPythonModuleSymbol GetModuleSymbol(
            IList<PythonContext> contexts)
        {
            // Returns the module of the innermost context that has a symbol: that symbol itself
            // when it is a module, otherwise its containing module. Returns null when no context
            // has a symbol.
            var symbol = GetContainingSymbol(contexts);
            if (symbol == null)
                return null;
            var moduleSymbol = symbol as IPythonModuleSymbol;
            if (moduleSymbol != null)
                return moduleSymbol;
            return symbol.ContainingModule;
        }

        /// <summary>
        /// Gets symbol from the top context.
        /// </summary>
        protected IPythonSymbol GetContainingSymbol(IList<PythonContext> contexts)
        {
            // The search runs innermost first and skips contexts whose Symbol is null.
            for (int i = contexts.Count - 1; i >= 0; i--)
            {
                var context = contexts[i];
                if (context.Symbol != null)
                    return context.Symbol;
            }

            return null;
        }

        /// <summary>
        /// Create context for the specified node if possible.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">SyntaxNode</see> object.</param>
        /// <param name="contexts"><see cref="PythonContext"/>s list.</param>
        protected virtual PythonContext CreateContext(ISyntaxNode node,
            IList<PythonContext> contexts)
        {
            // Only scope-forming node kinds get a context; all others return null. Class and
            // method contexts receive the symbol DoBindNode already put on the node, together with
            // the enclosing symbol.
            switch (node.NodeType)
            {
                case (int)PythonNodeType.Module:
                    // The root module context uses the ModuleSymbol created in Build.
                    return new PythonModuleContext(this, node, ModuleSymbol);
                case (int)PythonNodeType.ClassDeclaration:
                case (int)PythonNodeType.InterfaceDeclaration:
                    return new PythonClassContext(this, node, GetSymbol(node),
                        GetContainingSymbol(contexts));
                case (int)PythonNodeType.SourceElements:
                case (int)PythonNodeType.CompoundStatement:
                case (int)PythonNodeType.SuiteStatement:
                case (int)PythonNodeType.WhileStatement:
                case (int)PythonNodeType.BinaryIfStatement:
                case (int)PythonNodeType.TryStatement:
                case (int)PythonNodeType.ExceptClause:
                case (int)PythonNodeType.FinallyClause:
                    // Statement blocks, try and except parts, and while and if statements each
                    // open a block scope under the enclosing symbol.
                    return new PythonBlockContext(this, node, GetContainingSymbol(contexts));
                case (int)PythonNodeType.ForInStatement:
                    return new PythonForStatementContext(this, node, GetContainingSymbol(contexts));
                case (int)PythonNodeType.Method:
                    return new PythonMethodContext(this, node, GetSymbol(node), GetContainingSymbol(contexts));
                case (int)PythonNodeType.AnonymousFunctionExpression:
                    return new PythonLambdaContext(this, node, GetContainingSymbol(contexts));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets a new context with the specified syntax node.
        /// </summary>
        protected virtual PythonContext GetContext(ISyntaxNode node, IList<PythonContext> contexts)
        {
            // Load fills the context's declarations before any child is bound. The context's
            // symbol is then bound to the node with a reference, for example the root node to
            // ModuleSymbol.
            var context = CreateContext(node, contexts);
            if (context != null)
            {
                context.Load();
                if (context.Symbol != null)
                    AddSymbol(node, context.Symbol);
            }

            return context;
        }

        /// <summary>
        /// Finds nameSpace or unit context.
        /// </summary>
        protected PythonContext FindNamespaceOrUnitContext(IList<PythonContext> contexts)
        {
            // Returns the innermost context whose node is a Module or NamespaceDeclaration,
            // skipping contexts without a node. Returns null if there is none.
            for (int i = contexts.Count - 1; i >= 0; i--)
            {
                var context = contexts[i];
                if (context.Node != null)
                {
                    if (context.Node.NodeType == (int)PythonNodeType.Module
                        || context.Node.NodeType == (int)PythonNodeType.NamespaceDeclaration)
                    {
                        return context;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Binds a symbol with the specified <see cref="ISyntaxNode">Node</see>.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">Node</see> object.</param>
        /// <param name="symbol"><see cref="IPythonSymbol">symbol</see> object.</param>
        protected virtual void AddSymbol(ISyntaxNode node, IPythonSymbol symbol,
            bool addReference = true)
        {
            // Bind in symbols table
            if (symbols.ContainsKey(node))
            {
                // Binding a node again replaces its symbol. A class node bound by DoBindNode and
                // then by GetContext ends with the context's symbol.
                symbols[node] = symbol;
            }
            else
            {
                symbols.Add(node, symbol);
            }

            // No reference is recorded when the caller asks for none or when the symbol is a
            // built-in object or primitive type, so GetReferences never lists uses of those.
            if (!addReference ||
                PythonObjectTypeSymbol.ContainsType(symbol) ||
                PythonPrimitiveTypeSymbol.ContainsType(symbol))
            {
                return;
            }

            // Create symbol reference
            if (!symbolReferences.TryGetValue(symbol, out var refList))
            {
                // The list is created the first time a symbol is referenced.
                refList = new List<SymbolReference>();
                symbolReferences.Add(symbol, refList);
            }

            // At most one reference is kept per node, so binding the same node twice does not
            // duplicate it.
            var reference = FindReference(refList, node);
            if (reference == null)
            {
                reference = CreateSymbolReference(node, symbol);
                refList.Add(reference);
            }
        }

        protected SymbolReference FindReference(
            IList<SymbolReference> references, ISyntaxNode node)
        {
            // A linear scan by node identity; its cost grows with the number of uses of the
            // symbol.
            foreach (var reference in references)
            {
                if (reference.Node == node)
                    return reference;
            }

            return null;
        }

        /// <summary>
        /// Creates symbol reference.
        /// </summary>
        /// <param name="node">A referense <see cref="ISyntaxNode">SyntaxNode</see>
        /// object.</param>
        /// <param name="symbol">A <see cref="IPythonSymbol">IPythonSymbol</see>
        /// object.</param>
        protected SymbolReference CreateSymbolReference(ISyntaxNode node, IPythonSymbol symbol)
        {
            // The node builds the location. The span is the whole node range;
            // SymbolReference.GetNameSpan narrows it to the name.
            var location = node.CreateSymbolLocation(symbol);
            return new SymbolReference
            {
                Location = location,
                Span = node.Range,
                Node = node,
            };
        }

        /// <summary>
        /// Returns true if the specified node is member access expression.
        /// </summary>
        protected bool IsMemberAccessExpression(ISyntaxNode node)
        {
            return node.NodeType == (int)PythonNodeType.MemberAccessExpression;
        }

        /// <summary>
        /// Returns true if we in class constructor (see __init__ and __new__ method names).
        /// </summary>
        protected bool InClassConstructor(IPythonSymbol classSymbol,
            IList<PythonContext> contexts)
        {
            // The walk stops at the nearest method. A function nested inside __init__ therefore
            // gives false, because the nested function is met first.
            for (var symbol = GetContainingSymbol(contexts); symbol != null;
                symbol = symbol.ContainingSymbol)
            {
                if (symbol is IPythonMethodSymbol)
                {
                    // True only when that method is named __init__ or __new__ and sits directly in
                    // the given class.
                    return (symbol.Name == "__init__"
                            || symbol.Name == "__new__")
                        && symbol.ContainingSymbol == classSymbol;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the specified node is assignment statement.
        /// </summary>
        protected bool IsAssignmentStatement(ISyntaxNode node)
        {
            // Requires the node to be an Operand whose parent is an AssignmentStatement.
            return node != null && node.NodeType == (int)PythonNodeType.Operand
                && node.Parent != null && node.Parent.NodeType
                == (int)PythonNodeType.AssignmentStatement;
        }

        /// <summary>
        /// Can this kind of node declare symbol.
        /// </summary>
        /// <param name="node"><see cref="ISyntaxNode">SyntaxNode</see> object.</param>
        protected virtual bool IsDeclarationNode(ISyntaxNode node)
        {
            // Lists the node kinds that introduce names. BindAssigmentStatement uses this to
            // choose which targets receive a type.
            switch (node.NodeType)
            {
                case (int)PythonNodeType.FromUsingList:
                case (int)PythonNodeType.NamespaceDeclaration:
                case (int)PythonNodeType.ClassDeclaration:
                case (int)PythonNodeType.InterfaceDeclaration:
                case (int)PythonNodeType.EnumerationDeclaration:
                case (int)PythonNodeType.VariableDeclarator:
                case (int)PythonNodeType.Method:
                case (int)PythonNodeType.FunctionParameter:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Finds declaration symbol for the specified node.
        /// </summary>
        protected virtual IPythonSymbol FindDeclaration(ISyntaxNode node,
            IList<PythonContext> contexts, ref Point position, ref Point endPos)
        {
            // The reported position is narrowed to the name range, so for a class node it covers
            // only the class name.
            var range = node.GetNameRange();
            position = range.StartPoint;
            endPos = range.EndPoint;
            return FindDeclaration(node, contexts, position);
        }

        /// <summary>
        /// Finds declaration symbol for the specified node and contexts.
        /// </summary>
        protected IPythonSymbol FindDeclaration(ISyntaxNode node,
            IList<PythonContext> contexts, Point position)
        {
            IPythonSymbol sym = null;
            // Searches from the innermost context outward and stops after the first local context.
            // Names after a dot or in a from-import therefore never resolve against outer scopes.
            // Returns null when nothing matches.
            for (var i = contexts.Count - 1; i >= 0; i--)
            {
                var context = contexts[i];
                sym = context.FindDeclaration(node, position);
                if (sym != null)
                    return sym;
                if (context.IsLocal)
                    break;
            }

            return sym;
        }

        /// <summary>
        /// The node is included in module declaration.
        /// </summary>
        protected virtual bool IsModuleNode(ISyntaxNode node)
        {
            // True when the node or any ancestor is a FromUsingList.
            while (node != null)
            {
                if (node.NodeType == (int)PythonNodeType.FromUsingList)
                    return true;
                node = node.Parent;
            }

            return false;
        }

        protected ISyntaxNode FindAssignmentNode(ISyntaxNode node)
        {
            // Returns the nearest AssignmentStatement ancestor, not counting the node itself, or
            // null if there is none.
            var parent = node.Parent;
            while (parent != null)
            {
                if (parent.NodeType == (int)PythonNodeType.AssignmentStatement)
                    break;
                parent = parent.Parent;
            }

            return parent;
        }
    }
}
