/*
 * Supports the designer's event binding for TypeScript user code. It lists the methods of the form
 * class whose signatures match an event delegate, and it appends an empty handler to that class
 * when a new method name is chosen. Both paths read the user code, register framework assemblies
 * with the type resolution service, parse the code and find the class declaration. Type names for
 * signatures and comparisons come from a lazily created CodeDOM provider that subclasses supply
 * through CreateProvider and that Dispose releases.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Compiler;
using Veldevik.Common.TypeScript.Types;
using Veldevik.FormDesigner.WinForms;

namespace Veldevik.FormDesigner.TypeScript
{
    /// <summary>
    /// An event binding service compatible with TypeScript.
    /// </summary>
    internal class EventBindingServiceTypeScript : EventBindingServiceBase, IDisposable
    {
        /// <summary>
        /// Stays null until TypeProvider is first read, and is set back to null by Dispose(true).
        /// </summary>
        private CodeDomProvider typeProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventBindingServiceTypeScript"/> class.
        /// </summary>
        /// <param name="provider">The service provider.</param>
        /// <param name="insertTextIntoCodeFunc">
        /// A delegate that provides a way to call the
        /// <see cref="IFormDesignerDataSource.InsertTextIntoUserCode"/> method.
        /// </param>
        /// <param name="openStreamForReadingFunc">
        /// A delegate that provides a way to call the
        /// <see cref="IFormDesignerDataSource.OpenUserCodeStreamForReading"/> method.
        /// </param>
        /// <param name="userFileName">The user code file name.</param>
        /// <param name="designedClassName">The designed class name.</param>
        /// <param name="showUserCodeFunc">
        /// A function that should return <see langword="true"/>
        /// if the code is intercepted or otherwise processed
        /// without showing any views.
        /// </param>
        public EventBindingServiceTypeScript(
                        IServiceProvider provider,
                        InsertTextIntoCodeDelegate insertTextIntoCodeFunc,
                        Func<Stream> openStreamForReadingFunc,
                        string userFileName,
                        string designedClassName,
                        Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
                        : base(provider, insertTextIntoCodeFunc, openStreamForReadingFunc, userFileName, designedClassName, showUserCodeFunc)
        {
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="EventBindingServiceTypeScript"/> class.
        /// </summary>
        ~EventBindingServiceTypeScript()
        {
            // The finalizer passes false, so the managed provider is left alone because it may
            // already have been finalized.
            Dispose(false);
        }

        /// <summary>
        /// The provider comes from the virtual CreateProvider, so a derived class gets its own
        /// language's type names. After Dispose, the next read creates a fresh provider.
        /// </summary>
        internal CodeDomProvider TypeProvider
        {
            get
            {
                if (typeProvider == null)
                {
                    typeProvider = CreateProvider();
                }
                return typeProvider;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after an explicit dispose stops the finalizer from running
            // Dispose(false) later.
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc/>

        public override ICollection GetCompatibleMethods(EventDescriptor e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));

            // Read the user code.
            var userCode = ReadUserCode();

            // Add references to community controls.
            AddReferencedAssemblies(Provider.Resolve<ITypeResolutionService>());

            // Parse the user code.
            var node = ParseUserCode(UserFileName, userCode);

            // Find the user form class definition.
            var formClass = FindUserFormClassDefinition(node);

            // Find all compatible methods.
            var invokeMethodInfo = GetDelegateMethodInfo(e.EventType);
            // A method is compatible only when its return type matches and its parameters match
            // the delegate's Invoke parameters in both count and order.
            var returnType = invokeMethodInfo.ReturnType;
            var paramTypes = invokeMethodInfo.GetParameters().Select(x => x.ParameterType);
            var list = new List<string>();
            // Members are taken from the last SyntaxList child of the class node. A missing class
            // or a missing list yields an empty result.
            var body = formClass?
                    .Children
                    .LastOrDefault(x => x.Kind == SyntaxKind.SyntaxList);
            if (body != null)
            {
                foreach (var member in body.Children)
                {
                    // For a void delegate, a method with no return annotation or with 'any'
                    // passes. For any other return type, the annotation text must equal the
                    // provider's name for that type.
                    if (member.Kind == SyntaxKind.MethodDeclaration
                            && CompareTypes(returnType, GetReturnOrParamType(member)))
                    {
                        var memberParamTypes = GetParameterTypes(member);
                        // Parameters without a type annotation are kept as null and accept any
                        // parameter type of the delegate.
                        if (paramTypes.SequenceEqual(memberParamTypes, (t, n) => n == null || CompareTypes(t, n)))
                        {
                            // Only names are returned. A method node without an identifier adds an
                            // empty string.
                            list.Add(GetMethodName(member));
                        }
                    }
                }
            }

            return list.ToArray();
        }

        /// <inheritdoc/>
        protected override void UseMethod(object component, EventDescriptor e, string methodName)
        {
            // Repeats the read, parse and find sequence of GetCompatibleMethods, so the insertion
            // point is computed from the current text of the user file.
            var userCode = ReadUserCode();
            AddReferencedAssemblies(Provider.Resolve<ITypeResolutionService>());
            var node = ParseUserCode(UserFileName, userCode);
            var formClass = FindUserFormClassDefinition(node);
            if (formClass == null)
            {
                // With no class declaration there is nowhere to insert, so the request adds
                // nothing.
                return;
            }

            // If any method in the class already has this name, no code is added.
            if (DoesFormMethodExist(formClass, methodName))
            {
                // The method already exists.
                return;
            }

            // For a void delegate with two parameters this gives, for example,
            // 'button1_Click(sender: T1, e: T2)' with no return annotation.
            string delegateSignature = GetDelegateSignature(e.EventType, methodName);
            const string indent = "    ";
            const string tab = "    ";
            const char openBraceChar = '{';
            const char closeBraceChar = '}';
            // Placeholders are {0} signature, {1} indent, {2} '{', {3} '}' and {4} tab. The result
            // is "\r\n    sig\r\n    {\r\n        \r\n    }\r\n": the body line holds only eight
            // spaces, and the text begins and ends with a line break.
            const string handlerTemplate =
                "\r\n{1}{0}\r\n{1}{2}\r\n{1}{4}\r\n{1}{3}\r\n";
            string handlerCode = String.Format(
                handlerTemplate, delegateSignature, indent,
                openBraceChar, closeBraceChar, tab);
            AddEmptyEventHandlerToClass(userCode, formClass, handlerCode);
        }

        /// <summary>
        /// Releases all resources used by the object.
        /// </summary>
        /// <param name="disposing">
        /// Indicates whether the method was called from the <see cref="Dispose()"/> method
        /// (pass <see langword="true"/>), or from a finalizer (pass <see langword="false"/>).
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit path disposes the provider; the finalizer path releases nothing.
            if (disposing)
            {
                if (typeProvider != null)
                {
                    typeProvider.Dispose();
                    typeProvider = null;
                }
            }
        }

        /// <inheritdoc/>
        protected virtual Node ParseUserCode(string fileName, string code)
        {
            return CodeSemanticsHelperTypeScript.ParseUserCode(fileName, code);
        }

        /// <inheritdoc/>
        protected virtual Point GetLineAndCharacterOfPosition(string fileName, int pos)
        {
            return CodeSemanticsHelperTypeScript.GetLineAndCharacterOfPosition(fileName, pos);
        }

        /// <inheritdoc/>
        protected virtual Node FindUserFormClassDefinition(Node node)
        {
            return CodeSemanticsHelperTypeScript.FindUserFormClassDefinition(node);
        }

        /// <inheritdoc/>
        protected virtual CodeDomProvider CreateProvider()
        {
            return new TypeScriptCodeProvider(Provider);
        }

        /// <inheritdoc/>
        protected virtual string GetParameterStr(ParameterInfo parameter)
        {
            // Produces the TypeScript 'name: type' form, for example 'sender: T'. The JavaScript
            // subclass overrides this to emit only the name.
            return string.Format("{0}: {1}",
            parameter.Name,
            GetTypeName(parameter.ParameterType));
        }

        private void AddEmptyEventHandlerToClass(string code, Node formClass, string handlerCode)
        {
            // The handler goes before the class's closing brace token. When that token is not
            // found, the end of the class node is used instead.
            var closeBrace = formClass.FindNode(SyntaxKind.CloseBraceToken, false);
            int position = closeBrace != null
                    ? closeBrace.Start
                    : formClass.End;

            // Always pass 0 for X parameter of the Point in the method below.
            var pt = GetLineAndCharacterOfPosition(UserFileName, position);
            // Only the line (Y) is used. The text is inserted at column 0 of the line holding the
            // closing brace, ahead of whatever that line begins with.
            int insertPosition = pt.Y;
            InsertTextIntoCodeFunc.Invoke(new[]
            {
                new FormDesignerTextSourceOperations.TextInsertionOperation
                {
                    InsertionPoint = new Point(0, insertPosition),
                    Text = handlerCode
                }
            });
        }

        /// <summary>
        /// Registers four framework assemblies with the type resolution service. Both entry points
        /// call it before parsing.
        /// </summary>
        private void AddReferencedAssemblies(ITypeResolutionService trs)
        {
            trs.ReferenceAssembly(new AssemblyName("System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            trs.ReferenceAssembly(new AssemblyName("System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
            trs.ReferenceAssembly(new AssemblyName("System, Version = 4.0.0.0, Culture = neutral, PublicKeyToken = b77a5c561934e089"));
            trs.ReferenceAssembly(new AssemblyName("System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
        }

        /// <summary>
        /// A void type matches a null node or the text 'any'. Otherwise the trimmed node text must
        /// equal the provider's type name. For example, void with 'any' gives true, while a
        /// non-void type with a null node gives false.
        /// </summary>
        private bool CompareTypes(Type actual, Node parsed)
        {
            if (IsVoidType(actual))
            {
                if (parsed == null || parsed.Text == "any")
                {
                    return true;
                }
            }
            return parsed != null && GetTypeName(actual) == parsed.Text.Trim();
        }

        /// <summary>
        /// Scans the same member list as GetCompatibleMethods. Names are compared with an ordinal,
        /// case-sensitive string equality.
        /// </summary>
        private bool DoesFormMethodExist(Node formClass, string methodName)
        {
            var body = formClass.Children.LastOrDefault(x => x.Kind == SyntaxKind.SyntaxList);
            if (body != null)
            {
                foreach (var member in body.Children)
                {
                    if (member.Kind == SyntaxKind.MethodDeclaration
                        && GetMethodName(member) == methodName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private MethodInfo GetDelegateMethodInfo(Type delegateType)
        {
            // Every delegate type declares Invoke, and its parameters and return type define the
            // handler shape.
            return delegateType.GetMethod("Invoke");
        }

        /// <summary>
        /// Builds 'name(p1, p2)' and appends ' : R' only when the return type is not void. For
        /// example, a void delegate with no parameters gives 'OnTick()'. Parameter text comes from
        /// the virtual GetParameterStr, so subclasses change only that format.
        /// </summary>
        private string GetDelegateSignature(Type delegateType, string methodName)
        {
            var info = GetDelegateMethodInfo(delegateType);
            var builder = new StringBuilder();
            builder.AppendFormat("{0}(", methodName);
            var parameters = info.GetParameters();
            int length = parameters.Length;
            for (int i = 0; i < length; ++i)
            {
                var parameter = parameters[i];
                builder.Append(GetParameterStr(parameter));
                if (i < length - 1)
                {
                    builder.Append(", ");
                }
            }
            builder.Append(")");
            if (info.ReturnType != null && !IsVoidType(info.ReturnType))
            {
                builder.AppendFormat(" : {0}", GetTypeName(info.ReturnType));
            }
            return builder.ToString();
        }

        private bool IsVoidType(Type type)
        {
            // Lower-casing the short name lets System.Void, whose Name is 'Void', match.
            return type.Name.ToLower() == "void";
        }

        private string GetMethodName(Node node)
        {
            var nameNode = node.FindNode(SyntaxKind.Identifier, false);
            // An empty string is returned when no identifier is found, and it never equals a
            // non-empty requested name.
            return nameNode != null
                ? nameNode.Text
                : string.Empty;
        }

        private Node GetReturnOrParamType(Node node)
        {
            // An explicit type reference is preferred, then an 'any' keyword. Null means neither
            // was found, and parameter matching treats that as accepting any type.
            var typeNode = node.FindNode(SyntaxKind.TypeReference, false);
            return typeNode != null
                    ? typeNode
                    : node.FindNode(SyntaxKind.AnyKeyword, false);
        }

        private IList<Node> GetParameterTypes(Node method)
        {
            IList<Node> list = new List<Node>();
            // Parameters come from the method's last SyntaxList child. With no such list the
            // method counts as parameterless, and children that are not Parameter nodes are
            // skipped.
            var @params = method.Children
                .LastOrDefault(x => x.Kind == SyntaxKind.SyntaxList);
            if (@params == null)
            {
                return list;
            }
            foreach (var param in @params.Children)
            {
                if (param.Kind == SyntaxKind.Parameter)
                {
                    list.Add(GetReturnOrParamType(param));
                }
            }
            return list;
        }

        private string GetTypeName(Type type)
        {
            // Names follow the active provider's spelling and are compared as plain text against
            // annotations in the user code.
            var refType = new CodeTypeReference(type);
            return TypeProvider.GetTypeOutput(refType);
        }
    }
}
