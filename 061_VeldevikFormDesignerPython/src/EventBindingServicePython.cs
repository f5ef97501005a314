/*
 * Supports the form designer's event binding for Python forms, and each request rereads the user's
 * code file, parses it and finds the form class. GetCompatibleMethods lists the class methods
 * whose signatures line up with an event delegate's Invoke method. UseMethod appends an empty
 * handler after the class unless a method of that name already exists. Handler text is built from
 * the delegate's parameters and inserted through the delegate passed to the constructor. A CodeDom
 * provider renders .NET type names for comparison with parsed names; it is created on first use
 * and released by Dispose.
 */
using System;
using System.Collections;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Veldevik.Common.Python;
using Veldevik.FormDesigner.WinForms;
using Veldevik.Syntax;
using Veldevik.Syntax.Parsers.Python;

namespace Veldevik.FormDesigner.Python
{
    internal class EventBindingServicePython : EventBindingServiceBase, IDisposable
    {
        /// <summary>
        /// Created lazily by TypeProvider and disposed and cleared by Dispose(true), so null means
        /// not yet created or already released.
        /// </summary>
        private CodeDomProvider typeProvider;

        public EventBindingServicePython(
            IServiceProvider provider,
            InsertTextIntoCodeDelegate insertTextIntoCodeFunc,
            Func<Stream> openStreamForReadingFunc,
            string userFileName,
            string designedClassName,
            Func<NavigateToUserMethodRequestedEventArgs, bool>
                showUserCodeFunc)
            : base(
                  provider,
                  insertTextIntoCodeFunc,
                  openStreamForReadingFunc,
                  userFileName,
                  designedClassName,
                  showUserCodeFunc)
        {
        }

        ~EventBindingServicePython()
        {
            Dispose(false); // do not dispose of managed objects
        }

        /// <summary>
        /// Builds the provider through the overridable CreateProvider on first access, and after
        /// Dispose the next access creates a new one.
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

        public void Dispose()
        {
            Dispose(true); // dispose of managed objects
            GC.SuppressFinalize(this);
        }

        public override ICollection GetCompatibleMethods(EventDescriptor e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // The code is reread and reparsed on each call, so results follow the file's current
            // text.
            var userCode = ReadUserCode();
            // Registers the framework assemblies with the type resolution service before any types
            // are compared.
            AddReferencedAssemblies(Provider.Resolve<ITypeResolutionService>());

            var tree = ParseUserCode(UserFileName, userCode);
            var formClass = FindUserFormClassDefinition(tree.Root);
            // A delegate's signature is taken from its Invoke method; for EventHandler that gives
            // a void return and (object, EventArgs).
            var delegateMethodInfo = GetDelegateMethodInfo(e.EventType);
            var delegateReturnType = delegateMethodInfo.ReturnType;
            var delegateParameterTypes =
                delegateMethodInfo.GetParameters().Select(x => x.ParameterType);

            var result = new List<string>();

            // A missing or empty class yields an empty array rather than null.
            if (formClass != null && formClass.HasChildren)
            {
                foreach (ISyntaxNode child in formClass.ChildList)
                {
                    if (child.NodeType == (int)PythonNodeType.Method)
                    {
                        if (CompareTypes(delegateReturnType, GetReturnOrParamType(child)))
                        {
                            var methodParameterTypes = GetParameterTypes(child);
                            // SequenceEqual needs equal lengths, so a method must declare as many
                            // parameters besides self as Invoke has, and each pair must pass
                            // CompareTypes.
                            if (delegateParameterTypes.SequenceEqual(
                                methodParameterTypes,
                                CompareTypes))
                            {
                                result.Add(GetMethodName(child));
                            }
                        }
                    }
                }
            }

            return result.ToArray();
        }

        protected override void UseMethod(object component, EventDescriptor e, string methodName)
        {
            var userCode = ReadUserCode();
            AddReferencedAssemblies(Provider.Resolve<ITypeResolutionService>());

            var tree = ParseUserCode(UserFileName, userCode);
            var formClass = FindUserFormClassDefinition(tree.Root);
            if (formClass == null)
            {
                return;
            }

            // An existing method with that name is left alone, so binding the same name twice adds
            // no second handler.
            if (DoesFormMethodExist(formClass, methodName))
            {
                return;
            }

            var signature = GetDelegateSignature(e.EventType, methodName);

            // One indent level places the def in the class body and a second places pass in the
            // method body. For EventHandler and button1_Click the text is CRLF, four spaces, def
            // button1_Click(self, sender, e):, a blank line, then eight spaces and pass.
            var classTabs = new string(' ', 4);
            var methodTabs = new string(' ', 4);
            string handlerCode = $"\r\n{classTabs}{signature}\r\n\r\n{classTabs}{methodTabs}pass\r\n";

            AddEmptyEventHandlerToClass(userCode, formClass, handlerCode);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the managed provider is released, and the finalizer path passes false and
            // touches nothing.
            if (disposing)
            {
                if (typeProvider != null)
                {
                    typeProvider.Dispose();
                    typeProvider = null;
                }
            }
        }

        protected virtual ISyntaxTree ParseUserCode(string fileName, string code)
        {
            // Parses with no code environment and keeps only the resulting tree.
            return CodeSemanticsHelperPython.ParseCode(
                fileName,
                code,
                null).SyntaxTree;
        }

        protected virtual ISyntaxNode FindUserFormClassDefinition(ISyntaxNode node)
        {
            return CodeSemanticsHelperPython.FindUserFormClassDefinition(node);
        }

        protected virtual CodeDomProvider CreateProvider()
        {
            return new PythonCodeProvider(Provider);
        }

        protected virtual string GetParameterStr(ParameterInfo parameter)
        {
            // A Python parameter is written as its bare name, for example sender.
            return $"{parameter.Name}";
        }

        private void AddEmptyEventHandlerToClass(string code, ISyntaxNode formClass, string handlerCode)
        {
            // Text goes in at column 0 of the line after the class's last line, so an end Y of 20
            // gives the point (0, 21); the leading CRLF in the handler text separates it from what
            // precedes.
            var classEndLine = formClass.Range.EndPoint.Y + 1;

            this.InsertTextIntoCodeFunc(new FormDesignerTextSourceOperations.TextInsertionOperation[]
            {
                new FormDesignerTextSourceOperations.TextInsertionOperation()
                {
                    InsertionPoint = new System.Drawing.Point(0, classEndLine),
                    Text = handlerCode,
                },
            });
        }

        private void AddReferencedAssemblies(ITypeResolutionService trs)
        {
            trs.ReferenceAssembly(new AssemblyName("System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            trs.ReferenceAssembly(new AssemblyName("System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
            trs.ReferenceAssembly(new AssemblyName("System, Version = 4.0.0.0, Culture = neutral, PublicKeyToken = b77a5c561934e089"));
            trs.ReferenceAssembly(new AssemblyName("System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
        }

        private bool CompareTypes(Type actual, ISyntaxNode parsed)
        {
            // A void delegate return matches a method with no parsed return type.
            if (IsVoidType(actual) && parsed == null)
            {
                return true;
            }

            // Any null parsed type is accepted; otherwise the provider's rendering of the .NET
            // type must equal the trimmed node name.
            return parsed == null || GetTypeName(actual) == parsed.Name.Trim();
        }

        private bool DoesFormMethodExist(ISyntaxNode formClass, string methodName)
        {
            // Looks only at direct method children of the class and compares names with
            // case-sensitive string equality.
            if (formClass.HasChildren)
            {
                foreach (ISyntaxNode child in formClass.ChildList)
                {
                    if (child.NodeType == (int)PythonNodeType.Method)
                    {
                        if (GetMethodName(child) == methodName)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private MethodInfo GetDelegateMethodInfo(Type delegateType)
        {
            // Every delegate type declares Invoke, and its parameters and return type are the
            // delegate's signature.
            return delegateType.GetMethod("Invoke");
        }

        private string GetDelegateSignature(Type delegateType, string methodName)
        {
            MethodInfo method = GetDelegateMethodInfo(delegateType);
            var sb = new StringBuilder();
            sb.AppendFormat("def {0}(", methodName);

            ParameterInfo[] parameters = method.GetParameters();
            int paramCount = parameters.Length;
            // self always comes first and is followed by a comma only when Invoke has parameters,
            // so a parameterless delegate gives def name(self):.
            sb.Append("self");
            if (paramCount > 0)
            {
                sb.Append(", ");
            }

            for (int i = 0; i < paramCount; i++)
            {
                ParameterInfo parameter = parameters[i];
                sb.Append(GetParameterStr(parameter));
                // Separators go between parameters only, with none after the last one.
                if (i < paramCount - 1)
                {
                    sb.Append(", ");
                }
            }

            sb.Append("):");
            return sb.ToString();
        }

        private bool IsVoidType(Type type)
        {
            // System.Void has the Name Void, so the lowercase comparison matches it.
            return type.Name.ToLower() == "void";
        }

        private string GetMethodName(ISyntaxNode node)
        {
            return node.GetName();
        }

        private ISyntaxNode GetReturnOrParamType(ISyntaxNode node)
        {
            return null;
        }

        private IList<ISyntaxNode> GetParameterTypes(ISyntaxNode method)
        {
            var result = new List<ISyntaxNode>();
            ISyntaxNode paramList = method.FindParamList();

            // No parameter list, or an empty one, gives an empty list.
            if (paramList == null || !paramList.HasChildren)
            {
                return result;
            }

            foreach (var parameter in paramList.ChildList)
            {
                // The self receiver is skipped so that the list lines up with the delegate's
                // Invoke parameters.
                if (parameter.Name == "self")
                {
                    continue;
                }

                ISyntaxNode type = GetReturnOrParamType(parameter);
                result.Add(type);
            }

            return result;
        }

        private string GetTypeName(Type type)
        {
            // GetTypeOutput renders the reference the way the provider's language writes type
            // names, which is what CompareTypes checks parsed names against.
            CodeTypeReference typeReference = new CodeTypeReference(type);
            return TypeProvider.GetTypeOutput(typeReference);
        }
    }
}
