using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    /// <summary>
    /// Event binding over C# or VB user code read with Roslyn; type names in handler signatures are written by the
    /// language's CodeDOM provider.
    /// </summary>
    internal abstract class EventBindingServiceRoslyn : EventBindingServiceBase, IDisposable
    {
        private CodeDomProvider codeProvider;

        protected EventBindingServiceRoslyn(
            IServiceProvider provider,
            InsertTextIntoCodeDelegate insertTextIntoCodeFunc,
            Func<Stream> openStreamForReadingFunc,
            string userFileName,
            string designedClassName,
            Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
            : base(provider, insertTextIntoCodeFunc, openStreamForReadingFunc, userFileName, designedClassName, showUserCodeFunc)
        {
        }

        protected CodeDomProvider CodeProvider => codeProvider ?? (codeProvider = CreateCodeProvider());

        public void Dispose()
        {
            codeProvider?.Dispose();
            codeProvider = null;
        }

        protected abstract CodeDomProvider CreateCodeProvider();

        /// <summary>
        /// The type as the language writes it, e.g. "System.EventArgs" or "object".
        /// </summary>
        protected string GetTypeName(Type type)
        {
            return CodeProvider.GetTypeOutput(new CodeTypeReference(type));
        }
    }
}
