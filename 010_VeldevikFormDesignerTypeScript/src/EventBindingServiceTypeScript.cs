/*
 * Binds form designer events to handler methods written in TypeScript user code. The class reads
 * the user file, parses it into a syntax tree, finds the form class, and then either matches
 * existing methods against an event delegate's Invoke signature or generates a new handler stub.
 * GetCompatibleMethods and UseMethod run the same steps in the same order: read the code, register
 * the framework assemblies with the type resolution service, parse, and locate the class. Type
 * names used for comparing and for writing signatures come from a lazily created CodeDomProvider,
 * which Dispose releases. A new handler is never written directly; it is handed as a text
 * insertion operation to the delegate given at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.ComponentModel.Design;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Drawing;
using Veldevik.Common.TypeScript;
using Veldevik.FormDesigner.WinForms;
using Veldevik.FormDesigner.WinForms.Services;
using Veldevik.FormDesigner.WinForms.FormDesignerTextSourceOperations;
using Veldevik.Common.TypeScript.Utilities;
using Veldevik.Common.TypeScript.Types;

namespace Veldevik.FormDesigner.TypeScript
{
    internal class EventBindingServiceTypeScript : EventBindingServiceBase, IDisposable
    {
        /// <summary>
        /// Null until TypeProvider first needs it, and null again after Dispose(true).
        /// </summary>
        private CodeDomProvider typeProvider;

        public EventBindingServiceTypeScript(IServiceProvider provider, InsertTextIntoCodeDelegate insertTextIntoCodeFunc, Func<Stream> openStreamForReadingFunc, string userFileName, string designedClassName, Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
            : base(provider, insertTextIntoCodeFunc, openStreamForReadingFunc, userFileName, designedClassName, showUserCodeFunc)
        {
        }

        /// <summary>
        /// Dispose(false) releases nothing, so the finalizer never touches the provider.
        /// </summary>
        ~EventBindingServiceTypeScript()
        {
            Dispose(false);
        }

        /// <summary>
        /// Creates the provider on demand. An access after Dispose creates a fresh provider.
        /// </summary>
        internal CodeDomProvider TypeProvider
        {
            get
            {
                if (typeProvider == null)
                    typeProvider = CreateProvider();
                return typeProvider;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Walks the form class's members and keeps each method whose return type and parameter
        /// list match the delegate's Invoke. For example, an unannotated method m(sender, e) with
        /// no return type matches EventHandler: its return node is null, which void accepts, and
        /// both parameter types are null, which match any type. Returns an empty array when no form
        /// class or member list is found.
        /// </summary>
        public override ICollection GetCompatibleMethods(EventDescriptor e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));

            var code = ReadUserCode();
            AddReferencedAssemblies(Provider.Resolve<ITypeResolutionService>());
            var root = ParseUserCode(UserFileName, code);
            var userType = FindUserFormClassDefinition(root);

            var eventMethodInfo = GetDelegateMethodInfo(e.EventType);
            var eventReturnType = eventMethodInfo.ReturnType;
            var eventParamTypes = eventMethodInfo.GetParameters().Select(x => x.ParameterType);

            var result = new List<string>();

            // The last SyntaxList child of the class node is taken as its member list.
            var list = userType?.Children.LastOrDefault(x => x.Kind == SyntaxKind.SyntaxList);
            if (list != null)
                foreach (var member in list.Children)
                {
                    if (member.Kind == SyntaxKind.MethodDeclaration
                        && CompareTypes(eventReturnType, GetReturnOrParamType(member)))
                    {
                        var memberParamTypes = GetParameterTypes(member);
                        // SequenceEqual needs the same count and order. Untyped parameters are
                        // kept as null by GetParameterTypes and accept any event parameter type.
                        var paramTypesMatch = eventParamTypes.SequenceEqual(memberParamTypes, (t, n) => n == null || CompareTypes(t, n));
                        if (paramTypesMatch)
                            result.Add(GetMethodName(member));
                    }
                }
            return result.ToArray();
        }

        /// <summary>
        /// Does nothing when the form class is missing or a method with that name already exists.
        /// Otherwise it builds a stub from the delegate signature and inserts it into the class.
        /// </summary>
        protected override void UseMethod(object component, EventDescriptor e, string methodName)
        {
            var code = ReadUserCode();
            AddReferencedAssemblies(Provider.Resolve<ITypeResolutionService>());
            var root = ParseUserCode(UserFileName, code);
            var userType = FindUserFormClassDefinition(root);
            
            if (userType == null)
                return;

            if (DoesFormMethodExist(userType, methodName))
                return;

            var methodSignature = GetDelegateSignature(e.EventType, methodName);
            var indent = new string(' ', 4);
            var indent2 = new string(' ', 4);
            var op = "{";
            var cl = "}";

            // The stub is a CRLF, the signature and the opening brace at four spaces, an empty
            // body line at eight spaces, the closing brace, and a final CRLF.
            var empMethod = $"\r\n{indent}{methodSignature}\r\n{indent}{op}\r\n{indent}{indent2}\r\n{indent}{cl}\r\n";

            AddEmptyEventHandlerToClass(code, userType, empMethod);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && typeProvider != null)
            {
                typeProvider.Dispose();
                typeProvider = null;
            }
        }

        /// <summary>
        /// The overridable hooks below, down to CreateProvider, delegate parsing, position lookup,
        /// class lookup and provider creation.
        /// </summary>
        protected virtual Node ParseUserCode(string fileName, string code)
        {
            return CodeSemanticsHelperTypeScript.ParseUserCode(fileName, code);
        }

        protected virtual Point GetLineAndCharacterOfPosition(string fileName, int pos)
        {
            return CodeSemanticsHelperTypeScript.GetLineAndCharacterOfPosition(fileName, pos);
        }

        protected virtual Node FindUserFormClassDefinition(Node node)
        {
            return CodeSemanticsHelperTypeScript.FindUserFormClassDefinition(node);
        }

        protected virtual CodeDomProvider CreateProvider()
        {
            return new TypeScriptCodeProvider(this.Provider);
        }

        /// <summary>
        /// Writes a TypeScript-style annotation, for example "sender: T", where T is the provider's
        /// name for the parameter type.
        /// </summary>
        protected virtual string GetParameterStr(ParameterInfo parameter)
        {
            return $"{parameter.Name}: {GetTypeName(parameter.ParameterType)}";
        }

        /// <summary>
        /// The insertion point is column 0 of the line that holds the class's closing brace, or the
        /// line at the class's End offset when no brace node is found. Text inserted there lands
        /// before the brace, inside the class.
        /// </summary>
        private void AddEmptyEventHandlerToClass(string code, Node formClass, string handlerCode)
        {
            var member = formClass.FindNode(SyntaxKind.CloseBraceToken, false);
            var offset = member != null ? member.Start : formClass.End;
            var point = GetLineAndCharacterOfPosition(UserFileName, offset);
            var line = point.Y;
            var operation = new TextInsertionOperation
            {
                InsertionPoint = new Point(0, line),
                Text = handlerCode
            };
            InsertTextIntoCodeFunc(new[] { operation });
        }

        /// <summary>
        /// Runs before every parse, so these framework types can be resolved when the code is
        /// parsed and matched.
        /// </summary>
        private void AddReferencedAssemblies(ITypeResolutionService trs)
        {
            trs.ReferenceAssembly(new AssemblyName("System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            trs.ReferenceAssembly(new AssemblyName("System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
            trs.ReferenceAssembly(new AssemblyName("System, Version = 4.0.0.0, Culture = neutral, PublicKeyToken = b77a5c561934e089"));
            trs.ReferenceAssembly(new AssemblyName("System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
        }

        /// <summary>
        /// A void event type accepts a missing annotation or "any". Every other case needs a parsed
        /// node whose trimmed text equals the provider's output for the type.
        /// </summary>
        private bool CompareTypes(Type actual, Node parsed)
        {
            if (IsVoidType(actual))
                if (parsed == null || parsed.Text == "any")
                    return true;
            return parsed != null && GetTypeName(actual) == parsed.Text.Trim();
        }

        /// <summary>
        /// Matches on name alone. An existing method with that name blocks the stub even if its
        /// signature is incompatible.
        /// </summary>
        private bool DoesFormMethodExist(Node formClass, string methodName)
        {
            var list = formClass.Children.LastOrDefault(x => x.Kind == SyntaxKind.SyntaxList);
            if (list != null)
                foreach (var member in list.Children)
                {
                    if (member.Kind == SyntaxKind.MethodDeclaration && GetMethodName(member) == methodName)
                        return true;
                }
            return false;
        }

        private MethodInfo GetDelegateMethodInfo(Type delegateType)
        {
            var methodInfo = delegateType.GetMethod("Invoke");
            return methodInfo;
        }

        /// <summary>
        /// Builds "name(p1: T1, p2: T2)" with ", " between parameters. " : R" is appended only for
        /// non-void returns, so a void delegate with no parameters gives "name()".
        /// </summary>
        private string GetDelegateSignature(Type delegateType, string methodName)
        {
            var methodInfo = GetDelegateMethodInfo(delegateType);
            var sb = new StringBuilder();
            sb.AppendFormat("{0}(", methodName);
            var paramz = methodInfo.GetParameters();
            var length = paramz.Length;
            for (var i = 0; i < length; i++)
            {
                var param = paramz[i];
                sb.Append(GetParameterStr(param));
                if (i < length - 1)
                    sb.Append(", ");
            }
            sb.Append(")");
            if (methodInfo.ReturnType != null && !IsVoidType(methodInfo.ReturnType))
                sb.AppendFormat(" : {0}", GetTypeName(methodInfo.ReturnType));
            return sb.ToString();
        }

        /// <summary>
        /// Compares the type's short Name without regard to case, so System.Void is treated as
        /// void.
        /// </summary>
        private bool IsVoidType(Type type)
        {
            return type.Name.ToLower() == "void";
        }

        /// <summary>
        /// Uses the first Identifier found in the node. When there is none, the empty string comes
        /// back and cannot equal a non-empty method name.
        /// </summary>
        private string GetMethodName(Node node)
        {
            var identifier = node.FindNode(SyntaxKind.Identifier, false);
            return identifier?.Text ?? string.Empty;
        }

        /// <summary>
        /// Prefers an explicit type reference and falls back to the any keyword. A null result
        /// means the node carries no annotation.
        /// </summary>
        private Node GetReturnOrParamType(Node node)
        {
            var type = node.FindNode(SyntaxKind.TypeReference, false);
            if (type != null)
                return type;
            return node.FindNode(SyntaxKind.AnyKeyword, false);
        }

        /// <summary>
        /// Keeps declaration order so SequenceEqual can compare position by position. Entries are
        /// null for untyped parameters.
        /// </summary>
        private IList<Node> GetParameterTypes(Node method)
        {
            var params1 = new List<Node>();
            var list = method.Children.LastOrDefault(x => x.Kind == SyntaxKind.SyntaxList);
            if (list == null)
                return params1;
            foreach (var param in list.Children)
            {
                if (param.Kind == SyntaxKind.Parameter)
                    params1.Add(GetReturnOrParamType(param));
            }
            return params1;
        }

        /// <summary>
        /// Goes through CodeTypeReference so the compared names are the same text the provider
        /// produces for the generated signatures.
        /// </summary>
        private string GetTypeName(Type type)
        {
            var codeTypeRef = new CodeTypeReference(type);
            return TypeProvider.GetTypeOutput(codeTypeRef);
        }
    }
}
