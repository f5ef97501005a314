/*
 * Wraps one PythonCodeGenerator, built from the given service provider at construction, in a
 * CodeDomProvider so that the designer's compiler and generator requests both return that same
 * shared instance.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using Veldevik.FormDesigner.WinForms;

namespace Veldevik.FormDesigner.Python
{
    internal class PythonCodeProvider : CodeDomProvider
    {
        private PythonCodeGenerator generator;

        public PythonCodeProvider(IServiceProvider serviceProvider)
        {
            generator = new PythonCodeGenerator(serviceProvider);
        }

        public override ICodeGenerator CreateGenerator(TextWriter output)
        {
            return base.CreateGenerator(output);
        }

        public override ICodeCompiler CreateCompiler()
        {
            // The generator object also serves as the compiler, so callers of either factory share
            // its state.
            return generator;
        }

        public override ICodeGenerator CreateGenerator()
        {
            return generator;
        }
    }
}
