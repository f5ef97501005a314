/*
 * Emits JavaScript from CodeDOM by overriding TypeScriptCodeGenerator. Type annotations and access
 * modifiers are dropped, while casts and typed arrays become host.cast and host.toArray calls that
 * keep the type in the text, so JavaScriptParser can read it back. Output files get the .js
 * extension.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Reflection;

using Veldevik.Common.TypeScript.Types;

namespace Veldevik.FormDesigner.TypeScript
{
    public class JavaScriptCodeGenerator : TypeScriptCodeGenerator
    {
        public JavaScriptCodeGenerator(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        protected override string FileExtension
        {
            get
            {
                return ".js";
            }
        }

        /// <summary>
        /// Arrays with an element type are written as host.toArray(T, [...]) so the parser can
        /// recover that type. Arrays without one stay plain literals. With no initializers, the
        /// size goes to the Array constructor, e.g. Size 3 gives host.toArray(T, new Array(3)).
        /// </summary>
        protected override void GenerateArrayCreateExpression(CodeArrayCreateExpression e)
        {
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
                Output.Write("new Array(");

                if (e.SizeExpression != null)
                {
                    // A size expression takes precedence over the numeric Size; with neither set,
                    // Size is 0 and new Array(0) is written.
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
                // Closes the host.toArray( call opened above; both checks read the same
                // CreateType, so the parentheses always pair.
                Output.Write(")");
            }
        }

        protected override string GetParameterStr(ParameterInfo parameter)
        {
            return parameter.Name;
        }

        protected override void GenerateCastExpression(CodeCastExpression e)
        {
            // Written as host.cast(T, x) for a cast of x to T; TryDetectHostCast turns this back
            // into a cast when the code is parsed.
            Output.Write("host.cast(");
            OutputType(e.TargetType);
            Output.Write(", ");
            GenerateExpression(e.Expression);
            Output.Write(")");
        }

        protected override void OutputTypeNamePair(CodeTypeReference typeRef, string name)
        {
            // The type reference is ignored, so wherever the base generator writes a typed name,
            // only the identifier appears.
            OutputIdentifier(name);
        }

        protected override void OutputMemberAccessModifier(MemberAttributes attributes)
        {
            // Access levels such as public or private are never written, and only a Static scope
            // emits the keyword: Public|Static gives static, while Public|Final gives nothing.
            if ((attributes & MemberAttributes.ScopeMask) == MemberAttributes.Static)
            {
                Output.Write("static ");
            }
        }

        protected override void OutputTypeAttributes(
            TypeAttributes attributes, bool isStruct, bool isEnum)
        {
            // Structs and ordinary types are both written as class, and no other type attributes
            // are output.
            if (isEnum)
            {
                Output.Write("enum ");
            }
            else
            {
                Output.Write("class ");
            }
        }
    }
}
