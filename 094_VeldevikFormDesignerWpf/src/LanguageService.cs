using System.CodeDom.Compiler;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// Base for per-language support of the WPF designer; every member is a no-op or returns an empty or
    /// null default, so a derived service overrides only what its language needs.
    /// </summary>
    public class LanguageService
    {
        public LanguageService(Language language)
        {
            Language = language;
        }

        public Language Language { get; set; }

        public virtual CodeDomProvider CreateCodeProvider()
        {
            return null;
        }

        /// <summary>
        /// Creates the service that adds event handlers to the code-behind of the designed XAML.
        /// </summary>
        public virtual IEventHandlerService CreateEventHanderService(FormDesignerControl formDesigner)
        {
            return null;
        }

        /// <summary>
        /// Full name of the class the code-behind file declares; empty when there is none.
        /// </summary>
        public virtual string GetDesignedClassName(string userCodeFileName)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the offset where the code's header comment ends; 0 means nothing to strip.
        /// </summary>
        public virtual int StripHeaderComment(string code)
        {
            return 0;
        }
    }
}
