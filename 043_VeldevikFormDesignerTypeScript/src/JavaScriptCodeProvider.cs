/*
 * A CodeDOM provider for JavaScript that builds one JavaScriptCodeGenerator per instance. That
 * generator is returned as both the generator and the compiler.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;

namespace Veldevik.FormDesigner.TypeScript
{
    /// <summary>
    /// Code provider that returns a <see cref="JavaScriptCodeGenerator" /> as its
    /// generator and compiler (<see cref="CodeDomProvider" />).
    /// </summary>
    internal class JavaScriptCodeProvider : CodeDomProvider
    {
        /// <summary>
        /// Created once in the constructor, so every CreateGenerator() and CreateCompiler() call on
        /// this provider returns the same object.
        /// </summary>
        private JavaScriptCodeGenerator generator;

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
