using System.IO;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// Where the WPF designer reads and writes the XAML of a form and reads and edits its code-behind.
    /// </summary>
    public interface IFormDesignerDataSource
    {
        string XamlFileName { get; }

        string UserCodeFileName { get; }

        /// <summary>
        /// Null means the language is detected from <see cref="UserCodeFileName"/>.
        /// </summary>
        Language UserCodeLanguage { get; }

        Stream OpenXamlStream(StreamAccessMode mode);

        Stream OpenUserCodeStreamForReading();

        void InsertTextIntoUserCode(FormDesignerTextSourceOperations.TextInsertionOperation[] operations);
    }
}
