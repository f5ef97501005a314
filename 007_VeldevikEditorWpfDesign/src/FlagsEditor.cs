using System;
using Microsoft.Windows.Design.PropertyEditing;
using System.Windows;
using System.Windows.Controls;

namespace Veldevik.Editor.Wpf.Design
{
    /// <summary>
    /// Editor for enumeration with [Flags] attribute, which allows to select multiple items.
    /// Applies to: <see cref="NavigateOptions"/>, <see cref="SelectionOptions"/> and <see cref="SeparatorOptions"/> properties.
    /// </summary>
    public class FlagsEditor : ExtendedPropertyValueEditor
    {
        private FlagsEditorResources res = new FlagsEditorResources();

        public FlagsEditor()
        {
            // Keys must match the x:Key values in FlagsEditorResources.xaml; a missing key leaves
            // the template null.
            this.ExtendedEditorTemplate = this.res["FlagsExtendedEditorTemplate"] as DataTemplate;
            this.InlineEditorTemplate = this.res["FlagsInlineEditorTemplate"] as DataTemplate;
        }
    }
}
