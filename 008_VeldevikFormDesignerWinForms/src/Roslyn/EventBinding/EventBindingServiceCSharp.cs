using System;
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
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    /// <summary>
    /// Event binding for C# code-behind: reads the user file, finds the form class with Roslyn and adds empty
    /// "private void name(sender, e)" handlers before the class's closing brace; the designer code attaches them.
    /// </summary>
    internal class EventBindingServiceCSharp : EventBindingServiceRoslyn
    {
        public EventBindingServiceCSharp(
            IServiceProvider provider,
            InsertTextIntoCodeDelegate insertTextIntoCode,
            Func<Stream> openUserCodeStreamForReading,
            string userCodeFileName,
            string designedClassFullName,
            Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
            : base(provider, insertTextIntoCode, openUserCodeStreamForReading, userCodeFileName, designedClassFullName, showUserCodeFunc)
        {
        }

        /// <summary>
        /// Methods of the form class whose return and parameter types, written as the C# provider writes them
        /// ("object", "System.EventArgs"), match the delegate's Invoke in order.
        /// </summary>
        public override ICollection GetCompatibleMethods(EventDescriptor e)
        {
            if (e is null)
                throw new ArgumentNullException(nameof(e));

            var formClass = CodeSemanticsHelperCSharp.FindUserFormClassDefinition(CodeSemanticsHelperCSharp.ParseUserCode(ReadUserCode()));
            var signature = e.EventType.GetMethod("Invoke");
            var parameterTypes = signature.GetParameters().Select(x => x.ParameterType);

            var result = new List<string>();
            if (formClass != null)
            {
                foreach (var method in formClass.Members.OfType<MethodDeclarationSyntax>())
                {
                    if (CompareTypes(signature.ReturnType, method.ReturnType) &&
                        parameterTypes.SequenceEqual(method.ParameterList.Parameters.Select(x => x.Type), CompareTypes))
                        result.Add(method.Identifier.ValueText);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Adds an empty handler only when the form class exists and has no member with that name.
        /// </summary>
        protected override void UseMethod(object component, EventDescriptor e, string methodName)
        {
            var tree = CodeSemanticsHelperCSharp.ParseUserCode(ReadUserCode());
            var formClass = CodeSemanticsHelperCSharp.FindUserFormClassDefinition(tree);
            if (formClass == null || InsertTextIntoCodeFunc == null)
                return;

            if (formClass.Members.OfType<MethodDeclarationSyntax>().Any(x => x.Identifier.ValueText == methodName))
                return;

            var signature = e.EventType.GetMethod("Invoke");
            Check.Verify(signature.ReturnType == typeof(void));
            var parameters = string.Join(", ", signature.GetParameters().Select(x => GetTypeName(x.ParameterType) + " " + x.Name));

            // The class's closing brace keeps its line; the handler goes on the lines before it, indented one
            // level deeper than the brace.
            var closeBrace = formClass.CloseBraceToken.GetLocation().GetLineSpan().StartLinePosition;
            var indentation = new string(' ', closeBrace.Character + 4);
            var code = string.Format("\r\n{0}private void {1}({2})\r\n{0}{{\r\n{0}}}\r\n", indentation, methodName, parameters);

            InsertTextIntoCodeFunc(new[]
            {
                new FormDesignerTextSourceOperations.TextInsertionOperation
                {
                    InsertionPoint = new Point(0, closeBrace.Line),
                    Text = code,
                },
            });
        }

        protected override CodeDomProvider CreateCodeProvider() => new Microsoft.CSharp.CSharpCodeProvider();

        /// <summary>
        /// Plain text comparison with the provider's rendering of the type.
        /// </summary>
        private bool CompareTypes(Type actual, TypeSyntax parsed)
        {
            return parsed != null && GetTypeName(actual) == parsed.ToString().Trim();
        }
    }
}
