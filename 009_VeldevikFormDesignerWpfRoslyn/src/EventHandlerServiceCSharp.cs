using System;
using System.CodeDom;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Veldevik.Common;

namespace Veldevik.FormDesigner.Wpf.Roslyn
{
    /// <summary>
    /// Implements C# version of IEventHandlerService using Microsoft .NET Compiler Platform (aka Roslyn):
    /// an empty "private void name(object sender, RoutedEventArgs e)" goes before the closing brace of the
    /// code-behind class.
    /// </summary>
    internal class EventHandlerServiceCSharp : EventHandlerServiceBase
    {
        public EventHandlerServiceCSharp(FormDesignerControl formDesigner) : base(formDesigner)
        {
        }

        protected override void CreateEventHandler(DesignItemProperty eventProperty, string methodName,
            out int? methodStartLineNumber)
        {
            // This stays null when nothing is inserted: either no form class was found or the method already
            // exists.
            methodStartLineNumber = null;
            var userCode = ReadUserCode();

            var tree = CodeSemanticsHelperCSharp.ParseUserCode(userCode);
            var form = CodeSemanticsHelperCSharp.FindUserFormClassDefinition(tree);
            if (form == null)
                return;

            // Matching is by name only, so an existing method with a different signature also prevents
            // insertion.
            if (DoesFormMethodExist(form, methodName))
                return;

            var delegateSignature = GetDelegateSignature(eventProperty.ReturnType, methodName);
            // Members are indented one level deeper than the class's closing brace.
            var closeBrace = form.CloseBraceToken.GetLocation().GetLineSpan().StartLinePosition;
            string margin = new string(' ', closeBrace.Character + 4);
            string innerMargin = new string(' ', 4);
            var eventHandler = $@"
{margin}private {delegateSignature}
{margin}{{
{margin}{innerMargin}
{margin}}}
";
            methodStartLineNumber = AddEmptyEventHandlerToClass(closeBrace.Line, eventHandler);
        }

        private bool DoesFormMethodExist(ClassDeclarationSyntax formClass, string methodName)
        {
            return formClass.Members.OfType<MethodDeclarationSyntax>()
                .Any(x => x.Identifier.ValueText == methodName);
        }

        private string GetTypeName(Type type)
        {
            // CSharpCodeProvider produces the C# spelling of the type, such as "object" for System.Object.
            using (var provider = new CSharpCodeProvider())
            {
                CodeTypeReference typeRef = new CodeTypeReference(type);
                return provider.GetTypeOutput(typeRef);
            }
        }

        private string GetDelegateSignature(Type delegateType, string methodName)
        {
            MethodInfo delegateInfo = GetDelegateMethodInfo(delegateType);
            // Only void handlers are generated, so the delegate must return void.
            Check.Verify(delegateInfo.ReturnType == typeof(void));
            // The result has the form "void name(T a, U b)".
            var parameters = delegateInfo.GetParameters().Select(x => GetTypeName(x.ParameterType) + " " + x.Name);
            return new StringBuilder().AppendFormat("void {0}({1})", methodName, string.Join(", ", parameters)).ToString();
        }

        /// <summary>
        /// Inserts at column 0 of the closing brace's line, which places the handler just above; the returned
        /// line then holds the handler's blank first line.
        /// </summary>
        private int AddEmptyEventHandlerToClass(int closeBraceLine, string handlerCode)
        {
            formDesigner.Source.InsertTextIntoUserCode(new[]
            {
                new FormDesignerTextSourceOperations.TextInsertionOperation
                {
                    InsertionPoint = new System.Drawing.Point(
                        0 /* character */, closeBraceLine /* line */),
                    Text = handlerCode
                }
            });

            return closeBraceLine;
        }
    }
}
