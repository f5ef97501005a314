/*
 * Collects design-time metadata for the editor's WPF controls. The constructor marks TextEditor as
 * browsable in the toolbox and hides every listed helper control and dialog. It then hands itself
 * to FlagsEditorRegistrationService, which attaches the flags property editor to three TextEditor
 * properties. All entries are in place once construction finishes, so CreateTable can be called
 * straight afterwards.
 */
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;
using System;
using System.Windows;


namespace Veldevik.Editor.Wpf.Design
{
    /// <summary>
    /// Controls attribute table builder.
    /// </summary>
    public class ControlsAttributeTableBuilder : AttributeTableBuilder
    {
        public ControlsAttributeTableBuilder()
        {
            // Only TextEditor is offered in the toolbox; every type below is marked No so it stays
            // out of it.
            AddTypeAttributes(typeof(TextEditor), ToolboxBrowsableAttribute.Yes);

            AddTypeAttributes(typeof(GotoLineDialog), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(TextEditorContentArea), ToolboxBrowsableAttribute.No);

            AddTypeAttributes(typeof(CodeCompletionWindowBase), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(CodeCompletionBox), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(CodeCompletionListItemToolTipControl), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(CodeCompletionListItemToolTip), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(CodeCompletionHint), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(CodeCompletionListBox), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(TextEditorView), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(SearchDialogWindow), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(CodeCompletionHintControl), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(CodeCompletionList), ToolboxBrowsableAttribute.No);
            AddTypeAttributes(typeof(CodeCompletionBoxCategoryFilterUI), ToolboxBrowsableAttribute.No);

            new FlagsEditorRegistrationService(this).Register();
        }

        /// <summary>
        /// Registers a callback instead of adding the attributes at once, so they are attached when
        /// the designer requests metadata for that type; the lambda captures attribs.
        /// </summary>
        private void AddTypeAttributes(Type type, params Attribute[] attribs)
        {
            AddCallback(
                type,
                builder =>
                {
                    builder.AddCustomAttributes(attribs);
                });
        }
    }
}
