/*
 * Attaches FlagsEditor as the property value editor for the three TextEditor flag properties. It
 * writes into the builder passed in, so Register must run while that builder is still collecting
 * entries.
 */
using System;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.PropertyEditing;

namespace Veldevik.Editor.Wpf.Design
{
    internal class FlagsEditorRegistrationService
    {
        private readonly AttributeTableBuilder builder;

        public FlagsEditorRegistrationService(AttributeTableBuilder builder)
        {
            this.builder = builder;
        }

        public void Register()
        {
            Register(typeof(TextEditor), nameof(TextEditor.NavigateOptions));
            Register(typeof(TextEditor), nameof(TextEditor.SelectionOptions));
            Register(typeof(TextEditor), nameof(TextEditor.SeparatorOptions));
        }

        /// <summary>
        /// CreateEditorAttribute wraps the editor type in an attribute, and that attribute is tied
        /// to a single property name of the given type.
        /// </summary>
        private void Register(Type type, string propertyName)
        {
            builder.AddCustomAttributes(
                type,
                propertyName,
                PropertyValueEditor.CreateEditorAttribute(typeof(FlagsEditor)));
        }
    }
}
