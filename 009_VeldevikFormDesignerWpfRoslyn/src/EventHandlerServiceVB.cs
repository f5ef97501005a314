/*
 * Adds an empty Visual Basic event handler Sub to the user's form class. CreateEventHandler reads
 * and parses the user code and finds the form class. It stops if a method with the requested name
 * already exists, builds a Sub signature from the event's delegate type and hands the indented
 * text to the designer's text source. The text is inserted just before End Class, and the line
 * used is reported back through the out parameter.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using Microsoft.CodeAnalysis.Text;
using System.Reflection;
using Microsoft.VisualBasic;
using System.CodeDom;
using System.Text;
using Veldevik.Common;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;

namespace Veldevik.FormDesigner.Wpf.Roslyn
{
    /// <summary>
    /// Implements Visual Basic version of IEventHandlerService using Microsoft .NET Compiler Platform
    /// (aka Roslyn).
    /// </summary>
    internal class EventHandlerServiceVB : EventHandlerServiceBase
    {
        public EventHandlerServiceVB(FormDesignerControl formDesigner): base(formDesigner)
        {
        }

        protected override void CreateEventHandler(DesignItemProperty eventProperty, string methodName,
            out int? methodStartLineNumber)
        {
            // Set first so every early return leaves the caller with null, meaning nothing was
            // inserted.
            methodStartLineNumber = null;
            var userCode = ReadUserCode();

            var tree = CodeSemanticsHelperVB.ParseUserCode(userCode);
            var form = CodeSemanticsHelperVB.FindUserFormClassDefinition(tree);
            if (form == null)
                return;

            if (DoesFormMethodExist(form, methodName))
                return;

            var delegateSignature = GetDelegateSignature(eventProperty.ReturnType, methodName);
            string handlerName = eventProperty.DesignItem.Name;
            // Indents one level more when the class sits directly inside a Namespace block: 8
            // spaces instead of 4.
            string margin = new string(' ', form.Parent is NamespaceBlockSyntax ? 8 : 4);
            string innerMargin = new string(' ', 4);
            const string endOfMethod = "End Sub";
            var eventHandler = $@"
{margin}Private {delegateSignature}
{margin}{innerMargin}
{margin}{endOfMethod}
";
            methodStartLineNumber = AddEmptyEventHandlerToClass(userCode, form, eventHandler);
        }

        private bool DoesFormMethodExist(ClassBlockSyntax formClass, string methodName)
        {
            // Any method of that name counts, whatever its parameters, and names are compared with
            // exact, case-sensitive equality.
            return formClass.Members.OfType<MethodBlockSyntax>()
                .Any(x => x.SubOrFunctionStatement.Identifier.ValueText == methodName);
        }

        private string GetTypeName(Type type)
        {
            // VBCodeProvider yields Visual Basic type spellings, for example System.Int32 becomes
            // Integer.
            using (var provider = new VBCodeProvider())
            {
                CodeTypeReference typeRef = new CodeTypeReference(type);
                return provider.GetTypeOutput(typeRef);
            }
        }

        private string GetDelegateSignature(Type delegateType, string methodName)
        {
            MethodInfo delegateInfo = GetDelegateMethodInfo(delegateType);
            Check.Verify(delegateInfo.ReturnType == typeof(void));
            StringBuilder sb = new StringBuilder();
            // Only the method name is used, so the result begins with "Sub Name(".
            sb.AppendFormat("Sub {1}(", GetTypeName(delegateInfo.ReturnType), methodName);
            var pars = delegateInfo.GetParameters();
            int parametersSize = pars.Length;
            // Separators go only between parameters, so a delegate with no parameters gives "Sub
            // Name()". With (object sender, RoutedEventArgs e) and Button1_Click it gives "Sub
            // Button1_Click(sender As Object, e As System.Windows.RoutedEventArgs)".
            for (int i = 0; i < parametersSize; ++i)
            {
                var par = pars[i];
                sb.AppendFormat("{0} As {1}", par.Name, GetTypeName(par.ParameterType));
                if (i < parametersSize - 1)
                    sb.Append(", ");
            }
            sb.Append(")");
            return sb.ToString();
        }

        private int AddEmptyEventHandlerToClass(
            string code, ClassBlockSyntax formClass, string handlerCode)
        {
            // The End Class position is taken from the freshly parsed tree, so it matches the code
            // text read for this call.
            var span = formClass.SyntaxTree.GetMappedLineSpan(formClass.EndClassStatement.Span);

            formDesigner.Source.InsertTextIntoUserCode(new[]
            {
                new FormDesignerTextSourceOperations.TextInsertionOperation
                {
                    // Inserting at column 0 of the End Class line places the handler text before
                    // End Class; the template's leading newline leaves a blank line at that spot.
                    InsertionPoint = new System.Drawing.Point(
                        0 /* character */, span.StartLinePosition.Line /* line */),
                    Text = handlerCode
                }
            });

            // Zero-based line where End Class stood before the insertion, which is where the
            // inserted text begins.
            return span.StartLinePosition.Line;
        }
    }
}
