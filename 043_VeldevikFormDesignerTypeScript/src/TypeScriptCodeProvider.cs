/*
 * Supplies CodeDom with one TypeScriptCodeGenerator, built from the service provider at
 * construction and returned both as the code generator and as the compiler.
 */
namespace Veldevik.FormDesigner.TypeScript
{
    using System;
    using System.CodeDom.Compiler;
    using System.IO;

    internal class TypeScriptCodeProvider : CodeDomProvider
    {
        TypeScriptCodeGenerator generator = null!;

        public TypeScriptCodeProvider(IServiceProvider serviceProvider)
        {
            generator = new TypeScriptCodeGenerator(serviceProvider);
        }

        public override ICodeGenerator CreateGenerator(TextWriter output)
        {
            return base.CreateGenerator(output);
        }

        public override ICodeCompiler CreateCompiler()
        {
            return generator;
        }

        public override ICodeGenerator CreateGenerator()
        {
            return generator;
        }
    }
}
