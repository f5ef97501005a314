using System;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using Veldevik.FormDesigner.WinForms;

namespace Veldevik.FormDesigner.TypeScript
{
    /// <summary>
    /// An event binding service compatible with JavaScript.
    /// </summary>
    internal class EventBindingServiceJavaScript : EventBindingServiceTypeScript
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventBindingServiceJavaScript"/> class.
        /// </summary>
        /// <param name="provider">The service provider.</param>
        /// <param name="insertTextIntoCodeFunc">
        /// A delegate that provides a way to call the
        /// <see cref="IFormDesignerDataSource.InsertTextIntoUserCode"/> method.
        /// </param>
        /// <param name="openStreamForReadingFunc">
        /// A delegate that provides a way to call the
        /// <see cref="IFormDesignerDataSource.OpenUserCodeStreamForReading"/> method.
        /// </param>
        /// <param name="userFileName">The user code file name.</param>
        /// <param name="designedClassName">The designed class name.</param>
        /// <param name="showUserCodeFunc">
        /// A function that should return <see langword="true"/>
        /// if the code is intercepted or otherwise processed
        /// without showing any views.
        /// </param>
        public EventBindingServiceJavaScript(
                        IServiceProvider provider,
                        InsertTextIntoCodeDelegate insertTextIntoCodeFunc,
                        Func<Stream> openStreamForReadingFunc,
                        string userFileName,
                        string designedClassName,
                        Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
            : base(provider, insertTextIntoCodeFunc, openStreamForReadingFunc, userFileName, designedClassName, showUserCodeFunc)
        {
        }

        /// <inheritdoc/>
        protected override string GetParameterStr(ParameterInfo parameter)
        {
            // JavaScript parameters carry no type annotation, so only the name is written. For
            // example, the signature becomes "button1_Click(sender, e)" instead of the
            // name-colon-type form the TypeScript base writes.
            return parameter.Name;
        }

        /// <inheritdoc/>
        protected override CodeDomProvider CreateProvider()
        {
            // Type names in generated handler signatures come from the JavaScript generator. The
            // TypeProvider property in the base creates this provider on first use, and Dispose
            // releases it.
            return new JavaScriptCodeProvider(Provider);
        }
    }
}
