using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// Prints the editor's text (a monospaced flow document, one paragraph a line).
    /// </summary>
    public class Printing
    {
        private readonly TextEditor owner;

        public Printing(TextEditor owner)
        {
            this.owner = owner;
        }

        public FlowDocument CreateDocument()
        {
            var document = new FlowDocument { FontFamily = owner.FontFamily, FontSize = owner.FontSize, PagePadding = new Thickness(48) };
            for (int i = 0; i < owner.Lines.Count; i++)
                document.Blocks.Add(new Paragraph(new Run(owner.Lines[i])) { Margin = new Thickness(0) });
            return document;
        }

        /// <summary>Asks for a printer and prints.</summary>
        public void Print()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
                return;
            var document = CreateDocument();
            document.PageWidth = dialog.PrintableAreaWidth;
            document.PageHeight = dialog.PrintableAreaHeight;
            document.ColumnWidth = dialog.PrintableAreaWidth;
            dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, owner.Source.FileName);
        }

        /// <summary>Shows the document paged in a window owned by the window of <paramref name="parent"/>.</summary>
        public void ExecutePrintPreviewDialog(DependencyObject parent)
        {
            var window = new Window
            {
                Title = "Print Preview",
                Width = 800,
                Height = 900,
                Owner = parent != null ? Window.GetWindow(parent) : null,
                Content = new FlowDocumentReader { Document = CreateDocument(), ViewingMode = FlowDocumentReaderViewingMode.Page },
            };
            window.ShowDialog();
        }
    }
}
