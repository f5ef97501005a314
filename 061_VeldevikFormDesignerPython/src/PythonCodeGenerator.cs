using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Veldevik.FormDesigner.Python
{
    /// <summary>
    /// Provides an implementation of <see cref="ICodeGenerator" /> for Python code generation, in the shapes
    /// <see cref="PythonParser" /> reads back: fields created by "self.x = Type()" assignments, events attached with
    /// "self.x.Event += self.handler", casts "clr.Convert(value, Type)", typed arrays "Array[Type]([...])".
    /// </summary>
    internal class PythonCodeGenerator : CodeGenerator, ICodeCompiler
    {
        private static readonly string[] Keywords =
        {
            "False", "None", "True", "and", "as", "assert", "async", "await", "break", "class", "continue", "def", "del",
            "elif", "else", "except", "finally", "for", "from", "global", "if", "import", "in", "is", "lambda",
            "nonlocal", "not", "or", "pass", "raise", "return", "try", "while", "with", "yield", "print", "exec"
        };

        private readonly IServiceProvider serviceProvider;

        public PythonCodeGenerator(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <inheritdoc />
        protected override string NullToken => "None";

        /// <inheritdoc />
        protected override string CreateEscapedIdentifier(string value) => Keywords.Contains(value) ? value + "_" : value;

        /// <inheritdoc />
        protected override string CreateValidIdentifier(string value) => CreateEscapedIdentifier(value);

        /// <inheritdoc />
        protected override bool IsValidIdentifier(string value)
        {
            if (string.IsNullOrEmpty(value) || Keywords.Contains(value) || !(char.IsLetter(value[0]) || value[0] == '_'))
                return false;
            return value.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        /// <inheritdoc />
        protected override bool Supports(GeneratorSupport support)
        {
            const GeneratorSupport supported = GeneratorSupport.ArraysOfArrays | GeneratorSupport.EntryPointMethod |
                GeneratorSupport.MultidimensionalArrays | GeneratorSupport.TryCatchStatements | GeneratorSupport.PublicStaticMembers |
                GeneratorSupport.NestedTypes | GeneratorSupport.ComplexExpressions | GeneratorSupport.GenericTypeReference;
            return (support & supported) == support;
        }

        /// <inheritdoc />
        protected override string GetTypeOutput(CodeTypeReference typeRef)
        {
            if (typeRef.ArrayElementType != null && typeRef.ArrayRank > 0)
                return "Array[" + GetTypeOutput(typeRef.ArrayElementType) + "]";

            var name = typeRef.BaseType.Replace('+', '.');
            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);
            if (typeRef.TypeArguments.Count > 0)
                name += "[" + string.Join(", ", typeRef.TypeArguments.Cast<CodeTypeReference>().Select(GetTypeOutput)) + "]";
            return name;
        }

        /// <inheritdoc />
        protected override void OutputType(CodeTypeReference typeRef) => Output.Write(GetTypeOutput(typeRef));

        /// <inheritdoc />
        protected override void OutputTypeNamePair(CodeTypeReference typeRef, string name) => OutputIdentifier(name);

        /// <inheritdoc />
        protected override string QuoteSnippetString(string value)
        {
            var b = new StringBuilder("\"");
            foreach (var c in value)
            {
                switch (c)
                {
                    case '"': b.Append("\\\""); break;
                    case '\\': b.Append("\\\\"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\t': b.Append("\\t"); break;
                    case '\0': b.Append("\\0"); break;
                    default: b.Append(c); break;
                }
            }

            return b.Append('"').ToString();
        }

        /// <inheritdoc />
        protected override void GeneratePrimitiveExpression(CodePrimitiveExpression e)
        {
            if (e.Value == null)
                Output.Write("None");
            else if (e.Value is bool b)
                Output.Write(b ? "True" : "False");
            else if (e.Value is char c)
                Output.Write(QuoteSnippetString(c.ToString()));
            else if (e.Value is IFormattable f && !(e.Value is string))
                Output.Write(f.ToString(null, CultureInfo.InvariantCulture));
            else
                base.GeneratePrimitiveExpression(e);
        }

        /// <inheritdoc />
        protected override void OutputOperator(CodeBinaryOperatorType op)
        {
            switch (op)
            {
                case CodeBinaryOperatorType.BooleanAnd: Output.Write("and"); break;
                case CodeBinaryOperatorType.BooleanOr: Output.Write("or"); break;
                case CodeBinaryOperatorType.IdentityEquality: Output.Write("is"); break;
                case CodeBinaryOperatorType.IdentityInequality: Output.Write("is not"); break;
                case CodeBinaryOperatorType.Assign: Output.Write("="); break;
                default: base.OutputOperator(op); break;
            }
        }

        /// <inheritdoc />
        protected override void GenerateCompileUnitStart(CodeCompileUnit e)
        {
            base.GenerateCompileUnitStart(e);
            Output.WriteLine("# <auto-generated>");
            Output.WriteLine("#     This code was generated by a tool.");
            Output.WriteLine("# </auto-generated>");
            Output.WriteLine();
        }

        /// <inheritdoc />
        protected override void GenerateNamespaceStart(CodeNamespace e)
        {
            // Python modules have no namespace statement; the imports open the module.
        }

        /// <inheritdoc />
        protected override void GenerateNamespaceEnd(CodeNamespace e)
        {
        }

        /// <inheritdoc />
        protected override void GenerateNamespaceImport(CodeNamespaceImport e)
        {
            Output.Write("import ");
            Output.WriteLine(e.Namespace);
        }

        /// <inheritdoc />
        protected override void GenerateTypeStart(CodeTypeDeclaration e)
        {
            Output.Write("class ");
            OutputIdentifier(e.Name);
            if (e.BaseTypes.Count > 0)
            {
                Output.Write("(");
                Output.Write(string.Join(", ", e.BaseTypes.Cast<CodeTypeReference>().Select(GetTypeOutput)));
                Output.Write(")");
            }

            Output.WriteLine(":");
            Indent++;
            if (e.Members.Count == 0)
                Output.WriteLine("pass");
        }

        /// <inheritdoc />
        protected override void GenerateTypeEnd(CodeTypeDeclaration e)
        {
            Indent--;
            Output.WriteLine();
        }

        /// <inheritdoc />
        protected override void GenerateField(CodeMemberField e)
        {
            // Instance fields are created by their first assignment to self; a static field is a class attribute.
            if ((e.Attributes & MemberAttributes.ScopeMask) != MemberAttributes.Static)
                return;

            OutputIdentifier(e.Name);
            Output.Write(" = ");
            if (e.InitExpression != null)
                GenerateExpression(e.InitExpression);
            else
                Output.Write("None");
            Output.WriteLine();
        }

        /// <inheritdoc />
        protected override void GenerateMethod(CodeMemberMethod e, CodeTypeDeclaration c)
        {
            var isStatic = (e.Attributes & MemberAttributes.ScopeMask) == MemberAttributes.Static;
            if (isStatic)
                Output.WriteLine("@staticmethod");
            Output.Write("def ");
            OutputIdentifier(e.Name);
            OutputParameterList(e.Parameters, !isStatic);
            OutputBody(e.Statements);
        }

        /// <inheritdoc />
        protected override void GenerateEntryPointMethod(CodeEntryPointMethod e, CodeTypeDeclaration c)
        {
            Output.WriteLine("@staticmethod");
            Output.Write("def Main()");
            OutputBody(e.Statements);
        }

        /// <inheritdoc />
        protected override void GenerateConstructor(CodeConstructor e, CodeTypeDeclaration c)
        {
            Output.Write("def __init__");
            OutputParameterList(e.Parameters, true);
            Output.WriteLine(":");
            Indent++;
            var baseCall = c.BaseTypes.Count > 0 && !(e.UserData["skipBaseCall"] is true);
            if (baseCall)
            {
                Output.Write("super(");
                OutputIdentifier(c.Name);
                Output.Write(", self).__init__(");
                OutputExpressionList(e.BaseConstructorArgs);
                Output.WriteLine(")");
            }

            GenerateStatements(e.Statements);
            if (!baseCall && e.Statements.Count == 0)
                Output.WriteLine("pass");
            Indent--;
            Output.WriteLine();
        }

        /// <inheritdoc />
        protected override void GenerateTypeConstructor(CodeTypeConstructor e)
        {
            GenerateStatements(e.Statements);
        }

        /// <inheritdoc />
        protected override void GenerateProperty(CodeMemberProperty e, CodeTypeDeclaration c)
        {
            if (e.HasGet)
            {
                Output.WriteLine("@property");
                Output.Write("def ");
                OutputIdentifier(e.Name);
                Output.Write("(self)");
                OutputBody(e.GetStatements);
            }

            if (e.HasSet)
            {
                Output.Write("@");
                OutputIdentifier(e.Name);
                Output.WriteLine(".setter");
                Output.Write("def ");
                OutputIdentifier(e.Name);
                Output.Write("(self, value)");
                OutputBody(e.SetStatements);
            }
        }

        /// <inheritdoc />
        protected override void GenerateEvent(CodeMemberEvent e, CodeTypeDeclaration c)
        {
            // Events are declared by the .NET base class; a script class declares none.
        }

        /// <inheritdoc />
        protected override void GenerateSnippetMember(CodeSnippetTypeMember e) => Output.Write(e.Text);

        /// <inheritdoc />
        protected override void GenerateArgumentReferenceExpression(CodeArgumentReferenceExpression e) => OutputIdentifier(e.ParameterName);

        /// <inheritdoc />
        protected override void GenerateArrayCreateExpression(CodeArrayCreateExpression e)
        {
            // "Array[T]([a, b])": PythonParser.TryDetectArrayExpression turns this call back into a typed array.
            if (e.CreateType != null)
            {
                Output.Write("Array[");
                OutputType(e.CreateType.ArrayElementType ?? e.CreateType);
                Output.Write("](");
            }

            Output.Write("[");
            if (e.Initializers.Count > 0)
                OutputExpressionList(e.Initializers);
            else if (e.SizeExpression != null || e.Size > 0)
            {
                Output.Write("None] * ");
                if (e.SizeExpression != null)
                    GenerateExpression(e.SizeExpression);
                else
                    Output.Write(e.Size.ToString(CultureInfo.InvariantCulture));
                Output.Write("[");
                Output.Write("0");
            }

            Output.Write("]");
            if (e.CreateType != null)
                Output.Write(")");
        }

        /// <inheritdoc />
        protected override void GenerateArrayIndexerExpression(CodeArrayIndexerExpression e) => GenerateIndexer(e.TargetObject, e.Indices);

        /// <inheritdoc />
        protected override void GenerateIndexerExpression(CodeIndexerExpression e) => GenerateIndexer(e.TargetObject, e.Indices);

        /// <inheritdoc />
        protected override void GenerateBaseReferenceExpression(CodeBaseReferenceExpression e) => Output.Write("super()");

        /// <inheritdoc />
        protected override void GenerateThisReferenceExpression(CodeThisReferenceExpression e) => Output.Write("self");

        /// <inheritdoc />
        protected override void GenerateCastExpression(CodeCastExpression e)
        {
            // "clr.Convert(value, Type)": PythonParser.TryDetectCastExpression reads it as a cast.
            Output.Write("clr.Convert(");
            GenerateExpression(e.Expression);
            Output.Write(", ");
            OutputType(e.TargetType);
            Output.Write(")");
        }

        /// <inheritdoc />
        protected override void GenerateDelegateCreateExpression(CodeDelegateCreateExpression e) => OutputMember(e.TargetObject, e.MethodName);

        /// <inheritdoc />
        protected override void GenerateDelegateInvokeExpression(CodeDelegateInvokeExpression e)
        {
            if (e.TargetObject != null)
                GenerateExpression(e.TargetObject);
            Output.Write("(");
            OutputExpressionList(e.Parameters);
            Output.Write(")");
        }

        /// <inheritdoc />
        protected override void GenerateEventReferenceExpression(CodeEventReferenceExpression e) => OutputMember(e.TargetObject, e.EventName);

        /// <inheritdoc />
        protected override void GenerateFieldReferenceExpression(CodeFieldReferenceExpression e) => OutputMember(e.TargetObject, e.FieldName);

        /// <inheritdoc />
        protected override void GeneratePropertyReferenceExpression(CodePropertyReferenceExpression e) => OutputMember(e.TargetObject, e.PropertyName);

        /// <inheritdoc />
        protected override void GenerateMethodReferenceExpression(CodeMethodReferenceExpression e) => OutputMember(e.TargetObject, e.MethodName);

        /// <inheritdoc />
        protected override void GenerateMethodInvokeExpression(CodeMethodInvokeExpression e)
        {
            GenerateMethodReferenceExpression(e.Method);
            Output.Write("(");
            OutputExpressionList(e.Parameters);
            Output.Write(")");
        }

        /// <inheritdoc />
        protected override void GenerateObjectCreateExpression(CodeObjectCreateExpression e)
        {
            OutputType(e.CreateType);
            Output.Write("(");
            OutputExpressionList(e.Parameters);
            Output.Write(")");
        }

        /// <inheritdoc />
        protected override void GeneratePropertySetValueReferenceExpression(CodePropertySetValueReferenceExpression e) => Output.Write("value");

        /// <inheritdoc />
        protected override void GenerateSnippetExpression(CodeSnippetExpression e) => Output.Write(e.Value);

        /// <inheritdoc />
        protected override void GenerateVariableReferenceExpression(CodeVariableReferenceExpression e) => OutputIdentifier(e.VariableName);

        /// <inheritdoc />
        protected override void GenerateTypeOfExpression(CodeTypeOfExpression e)
        {
            Output.Write("clr.GetClrType(");
            OutputType(e.Type);
            Output.Write(")");
        }

        /// <inheritdoc />
        protected override void GenerateTypeReferenceExpression(CodeTypeReferenceExpression e) => OutputType(e.Type);

        /// <inheritdoc />
        protected override void GenerateExpressionStatement(CodeExpressionStatement e)
        {
            GenerateExpression(e.Expression);
            Output.WriteLine();
        }

        /// <inheritdoc />
        protected override void GenerateAssignStatement(CodeAssignStatement e)
        {
            GenerateExpression(e.Left);
            Output.Write(" = ");
            GenerateExpression(e.Right);
            Output.WriteLine();
        }

        /// <inheritdoc />
        protected override void GenerateAttachEventStatement(CodeAttachEventStatement e) => OutputEventStatement(e.Event, e.Listener, " += ");

        /// <inheritdoc />
        protected override void GenerateRemoveEventStatement(CodeRemoveEventStatement e) => OutputEventStatement(e.Event, e.Listener, " -= ");

        /// <inheritdoc />
        protected override void GenerateCommentStatement(CodeCommentStatement e)
        {
            if (e.Comment != null)
                GenerateComment(e.Comment);
        }

        /// <inheritdoc />
        protected override void GenerateComment(CodeComment e)
        {
            foreach (var line in (e.Text ?? string.Empty).Split('\n'))
            {
                Output.Write("# ");
                Output.WriteLine(line.TrimEnd('\r'));
            }
        }

        /// <inheritdoc />
        protected override void GenerateConditionStatement(CodeConditionStatement e)
        {
            Output.Write("if ");
            GenerateExpression(e.Condition);
            OutputBody(e.TrueStatements);
            if (e.FalseStatements.Count > 0)
            {
                Output.Write("else");
                OutputBody(e.FalseStatements);
            }
        }

        /// <inheritdoc />
        protected override void GenerateIterationStatement(CodeIterationStatement e)
        {
            if (e.InitStatement != null)
                GenerateStatement(e.InitStatement);
            Output.Write("while ");
            if (e.TestExpression != null)
                GenerateExpression(e.TestExpression);
            else
                Output.Write("True");
            var body = new CodeStatementCollection(e.Statements);
            if (e.IncrementStatement != null)
                body.Add(e.IncrementStatement);
            OutputBody(body);
        }

        /// <inheritdoc />
        protected override void GenerateMethodReturnStatement(CodeMethodReturnStatement e)
        {
            Output.Write("return");
            if (e.Expression != null)
            {
                Output.Write(" ");
                GenerateExpression(e.Expression);
            }

            Output.WriteLine();
        }

        /// <inheritdoc />
        protected override void GenerateThrowExceptionStatement(CodeThrowExceptionStatement e)
        {
            Output.Write("raise");
            if (e.ToThrow != null)
            {
                Output.Write(" ");
                GenerateExpression(e.ToThrow);
            }

            Output.WriteLine();
        }

        /// <inheritdoc />
        protected override void GenerateTryCatchFinallyStatement(CodeTryCatchFinallyStatement e)
        {
            Output.Write("try");
            OutputBody(e.TryStatements);
            foreach (CodeCatchClause clause in e.CatchClauses)
            {
                Output.Write("except ");
                OutputType(clause.CatchExceptionType ?? new CodeTypeReference(typeof(Exception)));
                if (!string.IsNullOrEmpty(clause.LocalName))
                {
                    Output.Write(" as ");
                    OutputIdentifier(clause.LocalName);
                }

                OutputBody(clause.Statements);
            }

            if (e.FinallyStatements.Count > 0)
            {
                Output.Write("finally");
                OutputBody(e.FinallyStatements);
            }
        }

        /// <inheritdoc />
        protected override void GenerateVariableDeclarationStatement(CodeVariableDeclarationStatement e)
        {
            OutputIdentifier(e.Name);
            Output.Write(" = ");
            if (e.InitExpression != null)
                GenerateExpression(e.InitExpression);
            else
                Output.Write("None");
            Output.WriteLine();
        }

        /// <inheritdoc />
        protected override void GenerateGotoStatement(CodeGotoStatement e) => throw new NotSupportedException("goto");

        /// <inheritdoc />
        protected override void GenerateLabeledStatement(CodeLabeledStatement e)
        {
            if (e.Statement != null)
                GenerateStatement(e.Statement);
        }

        /// <inheritdoc />
        protected override void GenerateLinePragmaStart(CodeLinePragma e)
        {
        }

        /// <inheritdoc />
        protected override void GenerateLinePragmaEnd(CodeLinePragma e)
        {
        }

        /// <inheritdoc />
        protected override void GenerateAttributeDeclarationsStart(CodeAttributeDeclarationCollection attributes)
        {
        }

        /// <inheritdoc />
        protected override void GenerateAttributeDeclarationsEnd(CodeAttributeDeclarationCollection attributes)
        {
        }

        /// <inheritdoc />
        protected override void OutputAttributeDeclarations(CodeAttributeDeclarationCollection attributes)
        {
            // Attributes have no Python form; they are not written.
        }

        private void OutputParameterList(CodeParameterDeclarationExpressionCollection parameters, bool withSelf)
        {
            Output.Write("(");
            var names = parameters.Cast<CodeParameterDeclarationExpression>().Select(x => CreateEscapedIdentifier(x.Name));
            if (withSelf)
                names = new[] { "self" }.Concat(names);
            Output.Write(string.Join(", ", names));
            Output.Write(")");
        }

        private void OutputBody(CodeStatementCollection statements)
        {
            Output.WriteLine(":");
            Indent++;
            if (statements.Count == 0)
                Output.WriteLine("pass");
            else
                GenerateStatements(statements);
            Indent--;
        }

        private void OutputMember(CodeExpression target, string name)
        {
            if (target != null)
            {
                GenerateExpression(target);
                Output.Write(".");
            }

            OutputIdentifier(name);
        }

        private void GenerateIndexer(CodeExpression target, CodeExpressionCollection indices)
        {
            GenerateExpression(target);
            foreach (CodeExpression index in indices)
            {
                Output.Write("[");
                GenerateExpression(index);
                Output.Write("]");
            }
        }

        /// <summary>
        /// "target.Event += self.handler", the shape PythonParser reads as an event binding.
        /// </summary>
        private void OutputEventStatement(CodeEventReferenceExpression e, CodeExpression listener, string op)
        {
            GenerateEventReferenceExpression(e);
            Output.Write(op);
            switch (listener)
            {
                case CodeDelegateCreateExpression d:
                    OutputMember(d.TargetObject, d.MethodName);
                    break;
                case CodeObjectCreateExpression o when o.Parameters.Count == 1:
                    GenerateExpression(o.Parameters[0]);
                    break;
                default:
                    GenerateExpression(listener);
                    break;
            }

            Output.WriteLine();
        }

        CompilerResults ICodeCompiler.CompileAssemblyFromDom(CompilerParameters options, CodeCompileUnit compilationUnit) => CompileResources(options);

        CompilerResults ICodeCompiler.CompileAssemblyFromDomBatch(CompilerParameters options, CodeCompileUnit[] compilationUnits) => CompileResources(options);

        CompilerResults ICodeCompiler.CompileAssemblyFromFile(CompilerParameters options, string fileName) => CompileResources(options);

        CompilerResults ICodeCompiler.CompileAssemblyFromFileBatch(CompilerParameters options, string[] fileNames) => CompileResources(options);

        CompilerResults ICodeCompiler.CompileAssemblyFromSource(CompilerParameters options, string source) => CompileResources(options);

        CompilerResults ICodeCompiler.CompileAssemblyFromSourceBatch(CompilerParameters options, string[] sources) => CompileResources(options);

        /// <summary>
        /// Python code runs in the script engine, not in a .NET assembly: the assembly asked for holds the
        /// embedded resources (the designer's resources assembly) and no code.
        /// </summary>
        private static CompilerResults CompileResources(CompilerParameters options)
        {
            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
                return provider.CompileAssemblyFromSource(options, string.Empty);
        }
    }
}
