/*
 * A borderless, read-only multiline box for the controller: `SetText` replaces all text and clears
 * the selection length, while `Add` appends one line plus a newline and moves to the end.
 */
using System;
using Veldevik.Common;
using MitaVo;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public class OutputTextBox : MultilineTextBox, IOutputTextBox
    {
        public OutputTextBox()
        {
            HasBorder = false;
            ReadOnly = true;
            AllowDefaultContextMenu = false;
        }

        public bool HasText => !this.IsEmpty;

        public void SetText(string s)
        {
            Text = s;
            SelectionLength = 0;
        }

        public void Add(string s)
        {
            AppendText(s + Environment.NewLine);
            MoveToEndOfText();
        }
    }
}
