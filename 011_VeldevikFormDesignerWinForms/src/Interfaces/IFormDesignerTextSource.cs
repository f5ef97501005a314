namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// The text of one form file as an editor holds it: read and written by the designer, saved on request.
    /// </summary>
    public interface IFormDesignerTextSource
    {
        string Text { get; set; }

        void InsertText(FormDesignerTextSourceOperations.TextInsertionOperation[] operations);

        void ReplaceText(FormDesignerTextSourceOperations.TextReplacementOperation[] operations);

        void SaveFile(string fileName);
    }
}
