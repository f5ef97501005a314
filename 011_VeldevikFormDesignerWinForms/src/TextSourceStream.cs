using System.IO;
using System.Text;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// A write stream into a text source: what is written replaces the source's text (read as UTF-8)
    /// when the stream is flushed or closed.
    /// </summary>
    public class TextSourceStream : MemoryStream
    {
        private readonly IFormDesignerTextSource source;

        public TextSourceStream(IFormDesignerTextSource source)
        {
            this.source = source;
        }

        public override void Flush()
        {
            base.Flush();
            var text = Encoding.UTF8.GetString(GetBuffer(), 0, (int)Length);
            source.Text = text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && CanWrite)
                Flush();
            base.Dispose(disposing);
        }
    }
}
