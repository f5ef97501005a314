using System.IO;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// A text source held in a string; <see cref="FromFile"/> starts it from a file (empty when the file
    /// does not exist yet). Operations apply in order, each against the text the earlier ones left.
    /// </summary>
    public class FormDesignerTextSource : IFormDesignerTextSource
    {
        public FormDesignerTextSource(string text = "")
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; set; }

        public static FormDesignerTextSource FromFile(string fileName)
        {
            return new FormDesignerTextSource(File.Exists(fileName) ? File.ReadAllText(fileName) : string.Empty);
        }

        public void InsertText(FormDesignerTextSourceOperations.TextInsertionOperation[] operations)
        {
            foreach (var operation in operations)
                Text = FormFilesUtility.InsertTextIntoCode(Text, operation.Text, operation.InsertionPoint.Y, operation.InsertionPoint.X);
        }

        public void ReplaceText(FormDesignerTextSourceOperations.TextReplacementOperation[] operations)
        {
            foreach (var operation in operations)
            {
                var region = operation.OldTextRegion;
                Text = FormFilesUtility.ReplaceTextInCode(Text, operation.NewText, region.Top, region.Left, region.Bottom, region.Right);
            }
        }

        public void SaveFile(string fileName)
        {
            File.WriteAllText(fileName, Text);
        }
    }
}
