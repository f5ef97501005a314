using System.CodeDom.Compiler;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Settings the designer generates form code with.
    /// </summary>
    public static class CodeGenerationUtility
    {
        /// <summary>
        /// Braces on their own lines, four-space indents, members in the order the designer gives.
        /// </summary>
        public static CodeGeneratorOptions GeneratorOptions { get; } = new CodeGeneratorOptions
        {
            BracingStyle = "C",
            IndentString = "    ",
            BlankLinesBetweenMembers = true,
            VerbatimOrder = true,
        };
    }
}
