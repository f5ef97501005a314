// Stand-in for Visual Studio's Microsoft.Windows.Design.PropertyEditing (WPF designer
// extensibility, not on NuGet): the property value editors a design assembly attaches to
// properties, and the button that switches an editor to its extended view.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Microsoft.Windows.Design.PropertyEditing
{
    /// <summary>
    /// A property editor shown inline in the property grid.
    /// </summary>
    public class PropertyValueEditor
    {
        public PropertyValueEditor()
        {
        }

        public PropertyValueEditor(DataTemplate inlineEditorTemplate)
        {
            InlineEditorTemplate = inlineEditorTemplate;
        }

        public DataTemplate InlineEditorTemplate { get; set; }

        /// <summary>
        /// The attribute that attaches the editor type to a property.
        /// </summary>
        public static EditorAttribute CreateEditorAttribute(Type editorType)
        {
            if (editorType == null)
                throw new ArgumentNullException(nameof(editorType));
            if (!typeof(PropertyValueEditor).IsAssignableFrom(editorType))
                throw new ArgumentException("The type is not a property value editor.", nameof(editorType));
            return new EditorAttribute(editorType, typeof(PropertyValueEditor));
        }
    }

    /// <summary>
    /// A property editor with an inline view and an extended view the user switches to.
    /// </summary>
    public class ExtendedPropertyValueEditor : PropertyValueEditor
    {
        public ExtendedPropertyValueEditor()
        {
        }

        public ExtendedPropertyValueEditor(DataTemplate extendedEditorTemplate, DataTemplate inlineEditorTemplate)
            : base(inlineEditorTemplate)
        {
            ExtendedEditorTemplate = extendedEditorTemplate;
        }

        public DataTemplate ExtendedEditorTemplate { get; set; }
    }

    /// <summary>
    /// The button of an inline editor that opens or closes its extended view.
    /// </summary>
    public class EditModeSwitchButton : Button
    {
        public static readonly DependencyProperty TargetEditModeProperty =
            DependencyProperty.Register(nameof(TargetEditMode), typeof(PropertyContainerEditMode), typeof(EditModeSwitchButton),
                new PropertyMetadata(PropertyContainerEditMode.ExtendedPopup));

        public static readonly RoutedCommand SwitchEditModeCommand = new RoutedCommand("SwitchEditMode", typeof(EditModeSwitchButton));

        public EditModeSwitchButton()
        {
            Content = "...";
            Command = SwitchEditModeCommand;
            SetBinding(CommandParameterProperty, new System.Windows.Data.Binding(nameof(TargetEditMode)) { Source = this });
        }

        public PropertyContainerEditMode TargetEditMode
        {
            get => (PropertyContainerEditMode)GetValue(TargetEditModeProperty);
            set => SetValue(TargetEditModeProperty, value);
        }
    }

    public enum PropertyContainerEditMode
    {
        Inline,
        ExtendedPopup,
        ExtendedPinned,
        Dialog,
    }
}
