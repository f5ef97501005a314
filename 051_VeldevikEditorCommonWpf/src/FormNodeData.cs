/*
 * Holds a form's identifier, file name and open mode, set once by the constructor; the private
 * setters stop outside code from changing them.
 */
namespace Veldevik.Editor.Common.Wpf
{
    public class FormNodeData
    {
        public FormNodeData(string formId, string fileName, FormOpenMode openMode)
        {
            this.FormId = formId;
            this.FileName = fileName;
            this.OpenMode = openMode;
        }

        public string FileName { get; private set; }
        public string FormId { get; private set; }
        public FormOpenMode OpenMode { get; private set; }
    }
}
