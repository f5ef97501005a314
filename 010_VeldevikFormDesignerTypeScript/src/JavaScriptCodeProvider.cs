/*
 * Exposes one JavaScriptCodeGenerator, created with the service provider at construction, as both
 * the generator and the compiler of a CodeDomProvider, so every caller of a provider instance
 * shares that generator.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;

namespace Veldevik.FormDesigner.TypeScript
{
    class JavaScriptCodeProvider : CodeDomProvider
    {
        // Fields
        private JavaScriptCodeGenerator generator;

        // Methods
        public JavaScriptCodeProvider(IServiceProvider serviceProvider)
        {
            generator = new JavaScriptCodeGenerator(serviceProvider);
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
