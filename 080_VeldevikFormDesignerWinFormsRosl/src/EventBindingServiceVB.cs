/*
 * Binds designer events to handler methods in Visual Basic user code by working on a Roslyn syntax
 * tree of that source. Both entry points follow the same steps: they read the user code, make the
 * type resolution service reference four framework assemblies, parse the code and locate the form
 * class, then use the event delegate's Invoke method as the expected signature.
 * GetCompatibleMethods lists existing Sub or Function members whose parameter types match that
 * signature as text. UseMethod inserts a new empty Private Sub with a Handles clause just above
 * End Class. It changes nothing when the form class is missing or when a member with that name
 * already exists.
 */
namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    using Veldevik.Common;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.VisualBasic;
    using Microsoft.CodeAnalysis.VisualBasic.Syntax;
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

    internal class EventBindingServiceVB : EventBindingServiceRoslyn
    {
        public EventBindingServiceVB(
            IServiceProvider provider,
            InsertTextIntoCodeDelegate insertTextIntoCode,
            Func<Stream> openUserCodeStreamForReading,
            string userCodeFileName,
            string designedClassFullName,
            Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
            : base(
                  provider,
                  insertTextIntoCode,
                  openUserCodeStreamForReading,
                  userCodeFileName,
                  designedClassFullName,
                  showUserCodeFunc)
        {
        }

        /// <summary>
        /// Throws ArgumentNullException for a null descriptor before any code is read, and returns
        /// an empty array when no form class is found.
        /// </summary>
        public override ICollection GetCompatibleMethods(EventDescriptor e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            var code = ReadUserCode();

            // Runs on every call; repeated references are passed to
            // ITypeResolutionService.ReferenceAssembly each time.
            AddReferencedAssemblies(Provider.Resolve<ITypeResolutionService>());

            VisualBasicSyntaxTree tree = CodeSemanticsHelperVB.ParseUserCode(code);
            ClassBlockSyntax formClass = CodeSemanticsHelperVB.FindUserFormClassDefinition(tree);

            // The delegate's Invoke method defines the handler shape; for EventHandler that is a
            // void method taking a sender and an EventArgs.
            MethodInfo expectedSignature = GetDelegateMethodInfo(e.EventType);

            Type expectedReturnType = expectedSignature.ReturnType;

            IEnumerable<Type> expectedParameterTypes =
                expectedSignature.GetParameters().Select(x => x.ParameterType);

            List<string> result = new List<string>();
            if (formClass != null)
            {
                foreach (MethodBlockSyntax node in formClass.Members.OfType<MethodBlockSyntax>())
                {
                    MethodStatementSyntax header = node.SubOrFunctionStatement;

                    // NOTE: Ignore return type due to VB Sub definition can omit return type.
                    // Find all functions with matching signatures OR no return type provided.
                    if (header.AsClause is null ||
                        CompareTypes(expectedReturnType, header.AsClause.Type))
                    {
                        // A parameter with no As clause yields a null type here and is treated as
                        // not matching any expected parameter type.
                        IEnumerable<TypeSyntax> actualTypes =
                            header.ParameterList.Parameters.Select(x => x.AsClause?.Type);

                        // SequenceEqual also requires equal counts, so a method with one parameter
                        // too many or too few never matches; each pair is compared as type-name
                        // text through CompareTypes.
                        if (expectedParameterTypes.SequenceEqual(
                            actualTypes,
                            (t, s) => s != null && CompareTypes(t, s)))
                        {
                            // ValueText gives the identifier without escaping brackets, so a
                            // method declared as [Stop] is reported as Stop.
                            result.Add(header.Identifier.ValueText);
                        }
                    }
                }
            }

            return result.ToArray();
        }

        protected override void UseMethod(object component, EventDescriptor e, string methodName)
        {
            var code = ReadUserCode();

            AddReferencedAssemblies(Provider.Resolve<ITypeResolutionService>());
            VisualBasicSyntaxTree tree = CodeSemanticsHelperVB.ParseUserCode(code);
            var formClass = CodeSemanticsHelperVB.FindUserFormClassDefinition(tree);

            if (formClass == null)
            {
                return;
            }

            // Any Sub or Function with this name counts, whatever its signature; the existing
            // member is left unchanged and no Handles clause is added to it.
            if (DoesFormMethodExist(formClass, methodName))
            {
                return;
            }

            // Yields text such as "Sub Button1_Click(sender As <type>, e As <type>)", with the
            // type names coming from GetTypeName.
            string signature = GetDelegateSignature(e.EventType, methodName);
            // A child control sited as "Button1" with event Click gives " Handles Button1.Click";
            // the root form gives " Handles MyBase.Click".
            string handles = string.Format(" Handles {0}.{1}", GetEventSourceObjectName(component), e.Name);

            // some hardcoded values here, as it would be too much hassle to calculate how exactly the resulting
            // code should look like with proper new lines, indentations etc.
            string handlerIndentation = new string(' ', (formClass.Parent is NamespaceBlockSyntax) ? 8 : 4);
            // The body line gets the handler indentation plus these four spaces and no statements.
            // For a class inside a Namespace block, the result is "\r\n        Private Sub ...
            // Handles Button1.Click\r\n            \r\n        End Sub\r\n".
            string codeIndentation = new string(' ', 4);
            string endSub = "End Sub";

            // Placeholders are {0} signature, {1} Handles clause, {2} handler indentation, {3} End
            // Sub and {4} body indentation; the leading line break leaves a blank line before the
            // new handler.
            var generatedCode = string.Format(
                "\r\n{2}Private {0}{1}\r\n{2}{4}\r\n{2}{3}\r\n",
                signature,
                handles,
                handlerIndentation,
                endSub,
                codeIndentation);

            AddEmptyEventHandlerToClass(code, formClass, generatedCode);
        }

        protected override CodeDomProvider CreateCodeProvider()
            => new Microsoft.VisualBasic.VBCodeProvider();

        private string GetEventSourceObjectName(object component)
        {
            IDesignerHost host = Provider.Resolve<IDesignerHost>();

            // The root component is the designed form itself, which a Handles clause addresses as
            // MyBase.
            if (host.RootComponent == component)
            {
                return "MyBase";
            }

            string result = null;

            result = (component as IComponent)?.Site?.Name;

            // A component without a site or site name cannot be named in a Handles clause, so
            // InvalidOperationException is thrown.
            if (result == null)
            {
                throw new InvalidOperationException();
            }

            return result;
        }

        private void AddEmptyEventHandlerToClass(
            string code,
            ClassBlockSyntax formClass,
            string handlerCode)
        {
            // The mapped span of End Class gives its zero-based start line.
            FileLinePositionSpan lastPosition = formClass.
                SyntaxTree.
                GetMappedLineSpan(formClass.EndClassStatement.Span);

            InsertTextIntoCodeFunc(
                new[]
                {
                    new FormDesignerTextSourceOperations.TextInsertionOperation
                    {
                        // Point is built as (column, line), so the text goes at column 0 of the
                        // End Class line and ends up directly above it.
                        InsertionPoint = new Point(0, lastPosition.StartLinePosition.Line),
                        Text = handlerCode
                    }
                });
        }

        private void AddReferencedAssemblies(ITypeResolutionService trs)
        {
            // Full display names with version and public key token pin the 4.0 builds of these
            // framework assemblies.
            trs.ReferenceAssembly(new AssemblyName(
                "System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));

            trs.ReferenceAssembly(new AssemblyName(
                "System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));

            trs.ReferenceAssembly(new AssemblyName(
                "System, Version = 4.0.0.0, Culture = neutral, PublicKeyToken = b77a5c561934e089"));

            trs.ReferenceAssembly(new AssemblyName(
                "System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
        }

        private bool CompareTypes(Type actual, TypeSyntax parsed)
        {
            // This compares text, not resolved types: the name from GetTypeName must equal the
            // source spelling once leading and trailing trivia are trimmed. A type written with a
            // different spelling does not match.
            return GetTypeName(actual) == parsed.ToFullString().Trim();
        }

        private bool DoesFormMethodExist(ClassBlockSyntax formClass, string methodName)
        {
            // Names are compared ordinally on their unescaped text.
            return formClass.Members.OfType<MethodBlockSyntax>().
                Any(x => x.SubOrFunctionStatement.Identifier.ValueText == methodName);
        }

        private MethodInfo GetDelegateMethodInfo(Type delegateType)
        {
            // The delegate's Invoke method carries the return type and parameters that a handler
            // must match.
            return delegateType.GetMethod("Invoke");
        }

        private string GetDelegateSignature(Type delegateType, string methodName)
        {
            MethodInfo signature = GetDelegateMethodInfo(delegateType);

            // Only void delegates can be written as a Sub; Check.Verify rejects any other return
            // type before text is built.
            Check.Verify(signature.ReturnType == typeof(void));

            var result = new StringBuilder();
            result.AppendFormat("Sub {1}(", GetTypeName(signature.ReturnType), methodName);

            ParameterInfo[] parameters = signature.GetParameters();
            int parameterCount = parameters.Length;

            for (int i = 0; i < parameterCount; ++i)
            {
                ParameterInfo parameter = parameters[i];
                // Each parameter is written in VB style as "name As TypeName", keeping the
                // parameter name from the delegate.
                result.AppendFormat("{0} As {1}", parameter.Name, GetTypeName(parameter.ParameterType));

                // A separator follows every parameter except the last.
                if (i < (parameterCount - 1))
                {
                    result.Append(", ");
                }
            }

            result.Append(")");

            return result.ToString();
        }
    }
}
