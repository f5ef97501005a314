/*
 * Registers Visual Basic with the designer's language registry and supplies the pieces specific to
 * it. These are a CodeDom provider, an event handler service bound to a designer control, and
 * helpers that find the designed class name and where a header comment ends. The static
 * constructor calls Init, so registration under the ".vb" extension happens the first time the
 * class is used.
 */
namespace Veldevik.FormDesigner.Wpf.Roslyn
{
    using System.CodeDom.Compiler;
    using Microsoft.VisualBasic;

    public class VisualBasicLanguageService : LanguageService
    {
        static VisualBasicLanguageService()
        {
            Init();
        }

        public VisualBasicLanguageService(Language language)
            : base(language)
        {
        }

        public static void Init()
        {
            Language language = new Language("VisualBasic", ".vb");
            LanguageServices.AddService(language, new VisualBasicLanguageService(language));
        }

        public override CodeDomProvider CreateCodeProvider()
        {
            return new VBCodeProvider();
        }

        public override IEventHandlerService CreateEventHanderService(
            FormDesignerControl formDesigner)
        {
            return new EventHandlerServiceVB(formDesigner);
        }

        public override string GetDesignedClassName(string userCodeFileName)
        {
            return CodeSemanticsHelperVB.GetDesignedClassName(userCodeFileName);
        }

        /// <summary>
        /// Returns the offset where the header comment ends, not the code with that comment
        /// removed.
        /// </summary>
        public override int StripHeaderComment(string code)
        {
            return CodeSemanticsHelperVB.GetCodeHeaderCommentEndOffset(code);
        }
    }
}
