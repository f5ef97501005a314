using System.IO;
using Veldevik.Common;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// File-based data source: the XAML file and its code-behind ("Window1.xaml" + ".cs"/".vb"), both
    /// rewritten in place.
    /// </summary>
    public class FormDesignerDataSource : IFormDesignerDataSource
    {
        public FormDesignerDataSource(string xamlFileName, string userCodeFileName = null)
        {
            Check.NonNullOrEmpty(xamlFileName, nameof(xamlFileName));
            XamlFileName = xamlFileName;
            UserCodeFileName = userCodeFileName ??
                FormFilesUtility.GetUserCodeFileName(xamlFileName, FormFilesUtility.FindUserCodeFile(xamlFileName));
        }

        public string XamlFileName { get; }

        public string UserCodeFileName { get; }

        public Language UserCodeLanguage => null;

        public Stream OpenXamlStream(StreamAccessMode mode)
        {
            return OpenStream(XamlFileName, mode);
        }

        public Stream OpenUserCodeStreamForReading()
        {
            return OpenStream(UserCodeFileName, StreamAccessMode.Read);
        }

        /// <summary>
        /// Each insertion reads and rewrites the whole file, so positions of later operations refer to the
        /// text after the earlier ones were inserted.
        /// </summary>
        public void InsertTextIntoUserCode(FormDesignerTextSourceOperations.TextInsertionOperation[] operations)
        {
            foreach (var operation in operations)
            {
                Check.NonNullOrEmpty(operation.Text, nameof(operation.Text));
                string userCode = FormFilesUtility.InsertTextIntoCode(File.ReadAllText(UserCodeFileName), operation.Text,
                    operation.InsertionPoint.Y, operation.InsertionPoint.X);

                using (Stream stream = OpenStream(UserCodeFileName, StreamAccessMode.Write))
                using (StreamWriter sw = new StreamWriter(stream))
                    sw.Write(userCode);
            }
        }

        static Stream OpenStream(string fileName, StreamAccessMode mode)
        {
            switch (mode)
            {
                case StreamAccessMode.Read:
                    return File.OpenRead(fileName);
                case StreamAccessMode.Write:
                    return new FileStream(fileName, FileMode.Create, FileAccess.Write);
                default:
                    throw Check.GetEnumValueNotSupportedException(mode);
            }
        }
    }
}
