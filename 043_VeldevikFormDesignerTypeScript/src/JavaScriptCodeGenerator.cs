using System;
using System.CodeDom;
using System.ComponentModel.Design;
using System.Globalization;
using System.Reflection;

namespace Veldevik.FormDesigner.TypeScript
{
    /// <summary>
    /// Provides an implementation of <see cref="System.CodeDom.Compiler.ICodeGenerator" />
    /// for JavaScript language code generation.
    /// </summary>
    public class JavaScriptCodeGenerator : TypeScriptCodeGenerator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JavaScriptCodeGenerator" /> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public JavaScriptCodeGenerator(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        /// <inheritdoc />
        protected override string FileExtension => ".js";

        /// <inheritdoc />
        protected override void GenerateArrayCreateExpression(CodeArrayCreateExpression e)
        {
            // A typed array becomes host.toArray(Type, [...]) because a JavaScript array literal
            // keeps no element type. JavaScriptParser.TryDetectHostArray expects exactly this
            // shape: type first, literal second.
            CodeExpressionCollection init = e.Initializers;

            if (e.CreateType != null)
            {
                Output.Write("host.toArray(");
                OutputType(e.CreateType);
                Output.Write(", ");
            }

            if (init.Count > 0)
            {
                Output.Write("[");
                Indent++;
                OutputExpressionList(init);
                Indent--;
                Output.Write("]");
            }
            else
            {
                // With no initializers the size is passed to the Array constructor; a size of 3
                // yields "new Array(3)".
                Output.Write("new Array(");
                if (e.SizeExpression != null)
                {
                    GenerateExpression(e.SizeExpression);
                }
                else
                {
                    Output.Write(e.Size.ToString(CultureInfo.InvariantCulture));
                }

                Output.Write(")");
            }

            if (e.CreateType != null)
            {
                Output.Write(")");
            }
        }

        /// <inheritdoc/>
        protected override string GetParameterStr(ParameterInfo parameter)
        {
            return parameter.Name;
        }

        /// <inheritdoc />
        protected override void GenerateCastExpression(CodeCastExpression e)
        {
            // We generate a host cast function call here because JavaScript cannot cast anything
            Output.Write("host.cast(");
            // JavaScriptParser.TryDetectHostCast reads the type from the first argument and the
            // value from the second, so this order must stay.
            OutputType(e.TargetType);
            Output.Write(", ");
            GenerateExpression(e.Expression);
            Output.Write(")");
        }

        /// <inheritdoc />
        protected override void OutputTypeNamePair(CodeTypeReference typeRef, string name)
        {
            // The type is dropped and only the name is written, since JavaScript declarations take
            // no annotations.
            OutputIdentifier(name);
        }

        /// <inheritdoc />
        protected override void OutputMemberAccessModifier(MemberAttributes attributes)
        {
            // Only static produces a keyword; every other scope writes nothing.
            switch (attributes & MemberAttributes.ScopeMask)
            {
                case MemberAttributes.Static:
                    Output.Write("static ");
                    break;
            }
        }

        /// <inheritdoc />
        protected override void OutputTypeAttributes(TypeAttributes attributes, bool isStruct, bool isEnum)
        {
            // Struct and all other type attributes are ignored; anything that is not an enum is
            // written as a class.
            if (isEnum)
            {
                Output.Write("enum ");
                return;
            }

            Output.Write("class ");
        }
    }
}
