/*
 * Printing of an editor's text: the lines coloured as on screen, page after page, through a
 * PrintDocument; Print asks for the printer first, ExecutePrintPreviewDialog shows the pages.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Veldevik.Editor
{
    /// <summary>
    /// Printing of an editor's text.
    /// </summary>
    public class Printing
    {
        private readonly SyntaxEdit owner;
        private int nextLine;

        public Printing(SyntaxEdit owner)
        {
            this.owner = owner;
        }

        /// <summary>Whether Print asks for the printer first.</summary>
        public bool ShowPrintDialog { get; set; } = true;

        /// <summary>The document printed (new for each print).</summary>
        public PrintDocument CreateDocument()
        {
            var document = new PrintDocument { DocumentName = string.IsNullOrEmpty(owner.Source.FileName) ? "Untitled" : System.IO.Path.GetFileName(owner.Source.FileName) };
            document.BeginPrint += (s, e) => nextLine = 0;
            document.PrintPage += Document_PrintPage;
            return document;
        }

        public void Print()
        {
            using (var document = CreateDocument())
            {
                if (ShowPrintDialog)
                {
                    using (var dialog = new PrintDialog { Document = document, UseEXDialog = true })
                    {
                        if (dialog.ShowDialog(owner) != DialogResult.OK)
                            return;
                    }
                }

                document.Print();
            }
        }

        public DialogResult ExecutePrintPreviewDialog()
        {
            using (var document = CreateDocument())
            using (var dialog = new PrintPreviewDialog { Document = document })
                return dialog.ShowDialog(owner);
        }

        private void Document_PrintPage(object sender, PrintPageEventArgs e)
        {
            var bounds = e.MarginBounds;
            int height = owner.Painter.FontHeight;
            int y = bounds.Top;
            var state = e.Graphics.Save();
            e.Graphics.SetClip(bounds);
            while (nextLine < owner.Lines.Count && y + height <= bounds.Bottom)
            {
                owner.Painter.PaintLine(e.Graphics, nextLine, bounds.Left, y, bounds.Width, false);
                nextLine++;
                y += height;
            }

            e.Graphics.Restore(state);
            e.HasMorePages = nextLine < owner.Lines.Count;
        }
    }
}
