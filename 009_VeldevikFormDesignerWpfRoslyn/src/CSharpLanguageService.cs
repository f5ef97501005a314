/*
 * Registers C# as a designer language at type initialization and supplies the C#-specific pieces
 * the designer asks for: a CodeDom provider, an event handler service bound to a form designer,
 * and lookups of the designed class name and header-comment end, which are forwarded to
 * CodeSemanticsHelperCSharp.
 */
using Microsoft.CodeAnalysis.CSharp;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Veldevik.FormDesigner.Wpf.Roslyn
{
    public class CSharpLanguageService : LanguageService
    {
        /// <summary>
        /// Runs once, before the type is first used, so the C# registration exists before any
        /// instance or static member is reached.
        /// </summary>
        static CSharpLanguageService()
        {
            Init();
        }

        public CSharpLanguageService(Language language) : base(language)
        {
        }

        public static void Init()
        {
            var language = new Language("CSharp", ".cs");
            LanguageServices.AddService(language, new CSharpLanguageService(language));
        }

        public override CodeDomProvider CreateCodeProvider()
        {
            return new CSharpCodeProvider();
        }

        public override IEventHandlerService CreateEventHanderService(
            FormDesignerControl formDesigner)
        {
            return new EventHandlerServiceCSharp(formDesigner);
        }

        public override string GetDesignedClassName(string userCodeFileName)
        {
            return CodeSemanticsHelperCSharp.GetDesignedClassName(userCodeFileName);
        }

        /// <summary>
        /// Returns the offset where the header comment ends, not the stripped text.
        /// </summary>
        public override int StripHeaderComment(string code)
        {
            return CodeSemanticsHelperCSharp.GetCodeHeaderCommentEndOffset(code);
        }
    }
}
