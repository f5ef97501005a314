using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Veldevik.FormDesigner.TypeScript
{
    /// <summary>
    /// Provides an implementation of <see cref="ICodeGenerator" /> for TypeScript language code generation,
    /// in the shapes <see cref="TypeScriptParser" /> reads back: fields "name: Type", events attached with
    /// "target.Event.connect((sender, e) =&gt; this.handler(sender, e))", casts "(value as Type)", typed arrays
    /// "[...] as Array&lt;Type&gt;".
    /// </summary>
    public class TypeScriptCodeGenerator : CodeGenerator, ICodeCompiler
    {
        private static readonly string[] Keywords =
        {
            "break", "case", "catch", "class", "const", "continue", "debugger", "default", "delete", "do", "else",
            "enum", "export", "extends", "false", "finally", "for", "function", "if", "import", "in", "instanceof",
            "new", "null", "return", "super", "switch", "this", "throw", "true", "try", "typeof", "var", "void",
            "while", "with", "let", "static", "yield", "await"
        };

        private readonly IServiceProvider serviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeScriptCodeGenerator" /> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public TypeScriptCodeGenerator(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Gets the extension of the files this generator writes.
        /// </summary>
        protected virtual string FileExtension => ".ts";

        /// <inheritdoc />
        protected override string NullToken => "null";

        private bool WritesTypes => FileExtension == ".ts";

        // A class is exported from a named namespace only: "export" at the top of a script makes it a module.
        private bool inNamespace;

        /// <summary>
        /// Gets the text of a parameter of a delegate signature, "name: Type".
        /// </summary>
        protected virtual string GetParameterStr(ParameterInfo parameter)
        {
            return string.Format("{0}: {1}", parameter.Name, GetTypeOutput(new CodeTypeReference(parameter.ParameterType)));
        }

        /// <inheritdoc />
        protected override string CreateEscapedIdentifier(string value) => Keywords.Contains(value) ? "_" + value : value;

        /// <inheritdoc />
        protected override string CreateValidIdentifier(string value) => CreateEscapedIdentifier(value);

        /// <inheritdoc />
        protected override bool IsValidIdentifier(string value)
        {
            if (string.IsNullOrEmpty(value) || Keywords.Contains(value) || !(char.IsLetter(value[0]) || value[0] == '_' || value[0] == '$'))
                return false;
            return value.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '$');
        }

        /// <inheritdoc />
        protected override bool Supports(GeneratorSupport support)
        {
            const GeneratorSupport supported = GeneratorSupport.ArraysOfArrays | GeneratorSupport.EntryPointMethod |
                GeneratorSupport.MultidimensionalArrays | GeneratorSupport.StaticConstructors | GeneratorSupport.TryCatchStatements |
                GeneratorSupport.DeclareEnums | GeneratorSupport.DeclareEvents | GeneratorSupport.DeclareInterfaces |
                GeneratorSupport.AssemblyAttributes | GeneratorSupport.PublicStaticMembers | GeneratorSupport.NestedTypes |
                GeneratorSupport.ComplexExpressions | GeneratorSupport.GenericTypeReference | GeneratorSupport.GenericTypeDeclaration;
            return (support & supported) == support;
        }

        /// <inheritdoc />
        protected override string GetTypeOutput(CodeTypeReference typeRef)
        {
            if (typeRef.ArrayElementType != null && typeRef.ArrayRank > 0)
                return "Array<" + GetTypeOutput(typeRef.ArrayElementType) + ">";

            var name = typeRef.BaseType.Replace('+', '.');
            if (name == "System.Void" || name == "void")
                return "void";

            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);

            if (typeRef.TypeArguments.Count > 0)
                name += "<" + string.Join(", ", typeRef.TypeArguments.Cast<CodeTypeReference>().Select(GetTypeOutput)) + ">";

            return name;
        }

        /// <inheritdoc />
        protected override void OutputType(CodeTypeReference typeRef) => Output.Write(GetTypeOutput(typeRef));

        /// <inheritdoc />
        protected override void OutputTypeNamePair(CodeTypeReference typeRef, string name)
        {
            OutputIdentifier(name);
            Output.Write(": ");
            OutputType(typeRef);
        }

        /// <inheritdoc />
        protected override void OutputMemberAccessModifier(MemberAttributes attributes)
        {
            switch (attributes & MemberAttributes.AccessMask)
            {
                case MemberAttributes.Private:
                    Output.Write("private ");
                    break;
                case MemberAttributes.Family:
                case MemberAttributes.FamilyAndAssembly:
                case MemberAttributes.FamilyOrAssembly:
                    Output.Write("protected ");
                    break;
                case MemberAttributes.Public:
                    Output.Write("public ");
                    break;
            }

            if ((attributes & MemberAttributes.ScopeMask) == MemberAttributes.Static)
                Output.Write("static ");
        }

        /// <inheritdoc />
        protected override void OutputTypeAttributes(TypeAttributes attributes, bool isStruct, bool isEnum)
        {
            if (isEnum)
            {
                Output.Write("enum ");
                return;
            }

            if ((attributes & TypeAttributes.Interface) != 0)
            {
                Output.Write("interface ");
                return;
            }

            if ((attributes & TypeAttributes.Abstract) != 0)
                Output.Write("abstract ");

            Output.Write("class ");
        }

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
            if (e.Value is char c)
                Output.Write(QuoteSnippetString(c.ToString()));
            else if (e.Value is bool b)
                Output.Write(b ? "true" : "false");
            else if (e.Value is IFormattable f && !(e.Value is string))
                Output.Write(f.ToString(null, CultureInfo.InvariantCulture));
            else
                base.GeneratePrimitiveExpression(e);
        }

        /// <inheritdoc />
        protected override void GenerateCompileUnitStart(CodeCompileUnit e)
        {
            base.GenerateCompileUnitStart(e);
            // The host's .NET types are declared in clr.d.ts; the symbol loader reads them only through this reference.
            Output.WriteLine("/// <reference path=\"clr.d.ts\" />");
            Output.WriteLine("// <auto-generated>");
            Output.WriteLine("//     This code was generated by a tool.");
            Output.WriteLine("// </auto-generated>");
            Output.WriteLine();
        }

        /// <inheritdoc />
        protected override void GenerateNamespaceStart(CodeNamespace e)
        {
            inNamespace = !string.IsNullOrEmpty(e.Name);
            if (string.IsNullOrEmpty(e.Name))
                return;

            Output.Write("namespace ");
            Output.Write(e.Name);
            Output.WriteLine(" {");
            Indent++;
        }

        /// <inheritdoc />
        protected override void GenerateNamespaceEnd(CodeNamespace e)
        {
            if (string.IsNullOrEmpty(e.Name))
                return;

            Indent--;
            Output.WriteLine("}");
        }

        /// <inheritdoc />
        protected override void GenerateNamespaceImport(CodeNamespaceImport e)
        {
            // Host types are reached by their full names; an import writes nothing.
        }

        /// <inheritdoc />
        protected override void GenerateTypeStart(CodeTypeDeclaration e)
        {
            if (IsCurrentDelegate)
                return;

            if (inNamespace && (e.TypeAttributes & TypeAttributes.VisibilityMask) == TypeAttributes.Public && !e.IsEnum)
                Output.Write("export ");
            OutputTypeAttributes(e.TypeAttributes, e.IsStruct, e.IsEnum);
            OutputIdentifier(e.Name);

            var baseTypes = e.BaseTypes.Cast<CodeTypeReference>().ToArray();
            if (e.IsClass && baseTypes.Length > 0)
            {
                Output.Write(" extends ");
                OutputType(baseTypes[0]);
                if (baseTypes.Length > 1)
                {
                    Output.Write(" implements ");
                    Output.Write(string.Join(", ", baseTypes.Skip(1).Select(GetTypeOutput)));
                }
            }
            else if (e.IsInterface && baseTypes.Length > 0)
            {
                Output.Write(" extends ");
                Output.Write(string.Join(", ", baseTypes.Select(GetTypeOutput)));
            }

            Output.WriteLine(" {");
            Indent++;
        }

        /// <inheritdoc />
        protected override void GenerateTypeEnd(CodeTypeDeclaration e)
        {
            if (IsCurrentDelegate)
                return;

            Indent--;
            Output.WriteLine("}");
        }

        /// <inheritdoc />
        protected override void GenerateField(CodeMemberField e)
        {
            if (IsCurrentEnum)
            {
                OutputIdentifier(e.Name);
                if (e.InitExpression != null)
                {
                    Output.Write(" = ");
                    GenerateExpression(e.InitExpression);
                }

                Output.WriteLine(",");
                return;
            }

            OutputMemberAccessModifier(e.Attributes);
            OutputTypeNamePair(e.Type, e.Name);
            if (e.InitExpression != null)
            {
                Output.Write(" = ");
                GenerateExpression(e.InitExpression);
            }

            Output.WriteLine(";");
        }

        /// <inheritdoc />
        protected override void GenerateMethod(CodeMemberMethod e, CodeTypeDeclaration c)
        {
            if (!IsCurrentInterface)
                OutputMemberAccessModifier(e.Attributes);
            OutputIdentifier(e.Name);
            Output.Write("(");
            OutputParameters(e.Parameters);
            Output.Write(")");
            OutputReturnType(e.ReturnType);
            OutputBody(IsCurrentInterface || (e.Attributes & MemberAttributes.ScopeMask) == MemberAttributes.Abstract ? null : e.Statements);
        }

        /// <inheritdoc />
        protected override void GenerateEntryPointMethod(CodeEntryPointMethod e, CodeTypeDeclaration c)
        {
            Output.Write("public static Main()");
            OutputReturnType(new CodeTypeReference(typeof(void)));
            OutputBody(e.Statements);
        }

        /// <inheritdoc />
        protected override void GenerateConstructor(CodeConstructor e, CodeTypeDeclaration c)
        {
            OutputMemberAccessModifier(e.Attributes & ~MemberAttributes.ScopeMask | MemberAttributes.Final);
            Output.Write("constructor(");
            OutputParameters(e.Parameters);
            Output.WriteLine(") {");
            Indent++;
            if (c.IsClass && c.BaseTypes.Count > 0 && !(e.UserData["skipBaseCall"] is true))
            {
                Output.Write("super(");
                OutputExpressionList(e.BaseConstructorArgs);
                Output.WriteLine(");");
            }

            GenerateStatements(e.Statements);
            Indent--;
            Output.WriteLine("}");
        }

        /// <inheritdoc />
        protected override void GenerateTypeConstructor(CodeTypeConstructor e)
        {
            Output.WriteLine("static {");
            Indent++;
            GenerateStatements(e.Statements);
            Indent--;
            Output.WriteLine("}");
        }

        /// <inheritdoc />
        protected override void GenerateProperty(CodeMemberProperty e, CodeTypeDeclaration c)
        {
            if (e.HasGet)
            {
                OutputMemberAccessModifier(e.Attributes);
                Output.Write("get ");
                OutputIdentifier(e.Name);
                Output.Write("()");
                OutputReturnType(e.Type);
                OutputBody(IsCurrentInterface ? null : e.GetStatements);
            }

            if (e.HasSet)
            {
                OutputMemberAccessModifier(e.Attributes);
                Output.Write("set ");
                OutputIdentifier(e.Name);
                Output.Write("(");
                OutputTypeNamePair(e.Type, "value");
                Output.Write(")");
                OutputBody(IsCurrentInterface ? null : e.SetStatements);
            }
        }

        /// <inheritdoc />
        protected override void GenerateEvent(CodeMemberEvent e, CodeTypeDeclaration c)
        {
            OutputMemberAccessModifier(e.Attributes);
            OutputTypeNamePair(e.Type, e.Name);
            Output.WriteLine(";");
        }

        /// <inheritdoc />
        protected override void GenerateSnippetMember(CodeSnippetTypeMember e) => Output.Write(e.Text);

        /// <inheritdoc />
        protected override void GenerateArgumentReferenceExpression(CodeArgumentReferenceExpression e) => OutputIdentifier(e.ParameterName);

        /// <inheritdoc />
        protected override void GenerateArrayCreateExpression(CodeArrayCreateExpression e)
        {
            // "[a, b] as Array<T>": TypeScriptParser.TryDetectHostArray turns this cast back into a typed array.
            Output.Write("[");
            if (e.Initializers.Count > 0)
                OutputExpressionList(e.Initializers);
            Output.Write("]");
            if (e.CreateType != null)
            {
                Output.Write(" as Array<");
                OutputType(e.CreateType.ArrayElementType ?? e.CreateType);
                Output.Write(">");
            }
        }

        /// <inheritdoc />
        protected override void GenerateArrayIndexerExpression(CodeArrayIndexerExpression e) => GenerateIndexer(e.TargetObject, e.Indices);

        /// <inheritdoc />
        protected override void GenerateIndexerExpression(CodeIndexerExpression e) => GenerateIndexer(e.TargetObject, e.Indices);

        /// <inheritdoc />
        protected override void GenerateBaseReferenceExpression(CodeBaseReferenceExpression e) => Output.Write("super");

        /// <inheritdoc />
        protected override void GenerateThisReferenceExpression(CodeThisReferenceExpression e) => Output.Write("this");

        /// <inheritdoc />
        protected override void GenerateCastExpression(CodeCastExpression e)
        {
            // host.toByte/host.toObject are the host's conversions TypeScriptParser reads as casts.
            switch (e.TargetType.BaseType)
            {
                case "System.Byte":
                case "byte":
                    Output.Write("host.toByte(");
                    GenerateExpression(e.Expression);
                    Output.Write(")");
                    return;
                case "System.Object":
                case "object":
                    Output.Write("host.toObject(");
                    GenerateExpression(e.Expression);
                    Output.Write(")");
                    return;
            }

            Output.Write("(");
            GenerateExpression(e.Expression);
            Output.Write(" as ");
            OutputType(e.TargetType);
            Output.Write(")");
        }

        /// <inheritdoc />
        protected override void GenerateDelegateCreateExpression(CodeDelegateCreateExpression e)
        {
            OutputHandler(e.TargetObject, e.MethodName);
        }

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
            Output.Write("new ");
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
            Output.Write("typeof ");
            OutputType(e.Type);
        }

        /// <inheritdoc />
        protected override void GenerateExpressionStatement(CodeExpressionStatement e)
        {
            GenerateExpression(e.Expression);
            Output.WriteLine(";");
        }

        /// <inheritdoc />
        protected override void GenerateAssignStatement(CodeAssignStatement e)
        {
            GenerateExpression(e.Left);
            Output.Write(" = ");
            GenerateExpression(e.Right);
            if (!generatingForLoop)
                Output.WriteLine(";");
        }

        /// <inheritdoc />
        protected override void GenerateAttachEventStatement(CodeAttachEventStatement e) => OutputEventConnection(e.Event, e.Listener, "connect");

        /// <inheritdoc />
        protected override void GenerateRemoveEventStatement(CodeRemoveEventStatement e) => OutputEventConnection(e.Event, e.Listener, "disconnect");

        /// <inheritdoc />
        protected override void GenerateCommentStatement(CodeCommentStatement e)
        {
            if (e.Comment == null)
                return;
            GenerateComment(e.Comment);
        }

        /// <inheritdoc />
        protected override void GenerateComment(CodeComment e)
        {
            foreach (var line in (e.Text ?? string.Empty).Split('\n'))
            {
                Output.Write(e.DocComment ? "/// " : "// ");
                Output.WriteLine(line.TrimEnd('\r'));
            }
        }

        /// <inheritdoc />
        protected override void GenerateConditionStatement(CodeConditionStatement e)
        {
            Output.Write("if (");
            GenerateExpression(e.Condition);
            Output.WriteLine(") {");
            Indent++;
            GenerateStatements(e.TrueStatements);
            Indent--;
            if (e.FalseStatements.Count > 0)
            {
                Output.WriteLine("} else {");
                Indent++;
                GenerateStatements(e.FalseStatements);
                Indent--;
            }

            Output.WriteLine("}");
        }

        private bool generatingForLoop;

        /// <inheritdoc />
        protected override void GenerateIterationStatement(CodeIterationStatement e)
        {
            generatingForLoop = true;
            Output.Write("for (");
            if (e.InitStatement != null)
                GenerateStatement(e.InitStatement);
            Output.Write("; ");
            if (e.TestExpression != null)
                GenerateExpression(e.TestExpression);
            Output.Write("; ");
            if (e.IncrementStatement != null)
                GenerateStatement(e.IncrementStatement);
            generatingForLoop = false;
            Output.WriteLine(") {");
            Indent++;
            GenerateStatements(e.Statements);
            Indent--;
            Output.WriteLine("}");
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

            Output.WriteLine(";");
        }

        /// <inheritdoc />
        protected override void GenerateThrowExceptionStatement(CodeThrowExceptionStatement e)
        {
            Output.Write("throw");
            if (e.ToThrow != null)
            {
                Output.Write(" ");
                GenerateExpression(e.ToThrow);
            }

            Output.WriteLine(";");
        }

        /// <inheritdoc />
        protected override void GenerateTryCatchFinallyStatement(CodeTryCatchFinallyStatement e)
        {
            Output.WriteLine("try {");
            Indent++;
            GenerateStatements(e.TryStatements);
            Indent--;
            foreach (CodeCatchClause clause in e.CatchClauses)
            {
                Output.Write("} catch (");
                OutputIdentifier(string.IsNullOrEmpty(clause.LocalName) ? "e" : clause.LocalName);
                Output.WriteLine(") {");
                Indent++;
                GenerateStatements(clause.Statements);
                Indent--;
            }

            if (e.FinallyStatements.Count > 0)
            {
                Output.WriteLine("} finally {");
                Indent++;
                GenerateStatements(e.FinallyStatements);
                Indent--;
            }

            Output.WriteLine("}");
        }

        /// <inheritdoc />
        protected override void GenerateVariableDeclarationStatement(CodeVariableDeclarationStatement e)
        {
            Output.Write("var ");
            OutputTypeNamePair(e.Type, e.Name);
            if (e.InitExpression != null)
            {
                Output.Write(" = ");
                GenerateExpression(e.InitExpression);
            }

            if (!generatingForLoop)
                Output.WriteLine(";");
        }

        /// <inheritdoc />
        protected override void GenerateGotoStatement(CodeGotoStatement e) => throw new NotSupportedException("goto");

        /// <inheritdoc />
        protected override void GenerateLabeledStatement(CodeLabeledStatement e)
        {
            Output.WriteLine(e.Label + ":");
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
            // Attributes have no TypeScript form; they are not written.
        }

        private void OutputReturnType(CodeTypeReference returnType)
        {
            if (!WritesTypes)
                return;

            Output.Write(": ");
            OutputType(returnType ?? new CodeTypeReference(typeof(void)));
        }

        private void OutputBody(CodeStatementCollection statements)
        {
            if (statements == null)
            {
                Output.WriteLine(";");
                return;
            }

            Output.WriteLine(" {");
            Indent++;
            GenerateStatements(statements);
            Indent--;
            Output.WriteLine("}");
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
        /// "target.Event.connect((sender, e) => this.handler(sender, e))", the shape TypeScriptParser reads as an
        /// attached event handler.
        /// </summary>
        private void OutputEventConnection(CodeEventReferenceExpression e, CodeExpression listener, string method)
        {
            GenerateEventReferenceExpression(e);
            Output.Write(".");
            Output.Write(method);
            Output.Write("(");
            switch (listener)
            {
                case CodeDelegateCreateExpression d:
                    OutputHandler(d.TargetObject, d.MethodName);
                    break;
                case CodeObjectCreateExpression o when o.Parameters.Count == 1 && o.Parameters[0] is CodeMethodReferenceExpression m:
                    OutputHandler(m.TargetObject, m.MethodName);
                    break;
                default:
                    GenerateExpression(listener);
                    break;
            }

            Output.WriteLine(");");
        }

        private void OutputHandler(CodeExpression target, string methodName)
        {
            Output.Write("(sender, e) => ");
            OutputMember(target, methodName);
            Output.Write("(sender, e)");
        }

        CompilerResults ICodeCompiler.CompileAssemblyFromDom(CompilerParameters options, CodeCompileUnit compilationUnit) => CompileResources(options);

        CompilerResults ICodeCompiler.CompileAssemblyFromDomBatch(CompilerParameters options, CodeCompileUnit[] compilationUnits) => CompileResources(options);

        CompilerResults ICodeCompiler.CompileAssemblyFromFile(CompilerParameters options, string fileName) => CompileResources(options);

        CompilerResults ICodeCompiler.CompileAssemblyFromFileBatch(CompilerParameters options, string[] fileNames) => CompileResources(options);

        CompilerResults ICodeCompiler.CompileAssemblyFromSource(CompilerParameters options, string source) => CompileResources(options);

        CompilerResults ICodeCompiler.CompileAssemblyFromSourceBatch(CompilerParameters options, string[] sources) => CompileResources(options);

        /// <summary>
        /// Script code runs in the script engine, not in a .NET assembly: the assembly asked for holds the
        /// embedded resources (the designer's resources assembly) and no code.
        /// </summary>
        private static CompilerResults CompileResources(CompilerParameters options)
        {
            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
                return provider.CompileAssemblyFromSource(options, string.Empty);
        }
    }
}
