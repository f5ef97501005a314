/*
 * Specializes the TypeScript event-binding service for JavaScript forms. Every constructor
 * argument passes straight to the base, generated handler code comes from a JavaScriptCodeProvider
 * built on the service provider, and handler parameters are written without types.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;

using Veldevik.FormDesigner.WinForms;

namespace Veldevik.FormDesigner.TypeScript
{
    class EventBindingServiceJavaScript : EventBindingServiceTypeScript
    {
        public EventBindingServiceJavaScript(
            IServiceProvider provider,
            InsertTextIntoCodeDelegate insertTextIntoCodeFunc,
            Func<Stream> openStreamForReadingFunc,
            string userFileName,
            string designedClassName,
            Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
            : base(provider, insertTextIntoCodeFunc, openStreamForReadingFunc,
                  userFileName, designedClassName, showUserCodeFunc)
        {
        }

        protected override CodeDomProvider CreateProvider()
        {
            return new JavaScriptCodeProvider(Provider);
        }

        /// <summary>
        /// JavaScript has no parameter type annotations, so only the name is written, e.g. sender
        /// instead of a typed pair.
        /// </summary>
        protected override string GetParameterStr(ParameterInfo parameter)
        {
            return parameter.Name;
        }
    }
}
