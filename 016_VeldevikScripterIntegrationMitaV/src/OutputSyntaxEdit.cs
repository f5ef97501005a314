/*
 * Provides the output panel as a read-only, word-wrapping, borderless syntax editor whose
 * IOutputTextBox members map onto the editor's Lines and Selection. Text is added as line entries,
 * and Add also moves to the end of the text after appending.
 */
using Veldevik.Common;
using Veldevik.Editor;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using MitaVo;
using System;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// Represents SyntaxEditor control which is output panel for the script.
    /// </summary>
    public class OutputSyntaxEdit : SyntaxEdit, IOutputTextBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OutputSyntaxEdit"/> object.
        /// </summary>
        public OutputSyntaxEdit()
        {
            // Output is display-only: read-only, wrapped, borderless and without the default
            // context menu.
            HasBorder = false;
            ReadOnly = true;
            AllowDefaultContextMenu = false;
            WordWrap = true;
            // The visual theme depends on the platform: System on Windows, Xamarin elsewhere.
            if (Consts.IsWindows)
                VisualThemeType = VisualThemeType.System;
            else
                VisualThemeType = VisualThemeType.Xamarin;
        }

        /// <inheritdoc/>
        public bool HasText => Lines.Count > 0;

        /// <inheritdoc/>
        public int SelectionLength
        {
            get
            {
                return Selection.SelectionLength;
            }
            set
            {
                Selection.SelectionLength = value;
            }
        }

        /// <inheritdoc/>
        public string? SelectedText => Selection.SelectedText;

        /// <inheritdoc/>
        public void AppendText(string text)
        {
            // Each call adds one entry to Lines rather than extending the last line.
            Lines.Add(text);
        }

        /// <inheritdoc/>
        public void SetText(string s)
        {
            // Replaces the whole content; the selection length is then reset to zero.
            Text = s;
            SelectionLength = 0;
        }

        /// <inheritdoc/>
        public void Add(string s)
        {
            // The text gets a newline appended before it is added as a line, and the view then
            // moves to the end of the text.
            AppendText(s + Environment.NewLine);
            MoveToEndOfText();
        }

        /// <inheritdoc/>
        public void Clear()
        {
            // Removes every line; HasText then reports false because it checks the line count.
            Lines.Clear();
        }

        /// <inheritdoc/>
        public void MoveToEndOfText()
        {
            MoveFileEnd();
        }
    }
}
