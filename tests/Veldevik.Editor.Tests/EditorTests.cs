using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Generic;
using Veldevik.Syntax.Parsers.Python;
using Xunit;

namespace Veldevik.Editor.Tests
{
    public class EditorTests
    {
        private class TestEdit : SyntaxEdit
        {
            public readonly List<string> Calls = new List<string>();

            public void Key(Keys keys) => OnKeyDown(new KeyEventArgs(keys));

            protected override void PositionChanged(UpdateReason reason, int deltaX, int deltaY)
            {
                Calls.Add($"pos {reason} {Position.Y} {deltaY}");
                base.PositionChanged(reason, deltaX, deltaY);
            }

            protected override void BlockDeleting(Rectangle rect)
            {
                Calls.Add($"block {rect.Top}-{rect.Bottom}");
                base.BlockDeleting(rect);
            }
        }

        [Fact]
        public void TypingUndoRedoAndModified()
        {
            using (var edit = new SyntaxEdit())
            {
                int modifiedChanges = 0;
                edit.ModifiedChanged += (s, e) => modifiedChanges++;
                edit.Text = "ab\r\ncd";
                Assert.False(edit.Modified);
                edit.Position = new Point(1, 0);
                edit.ProcessChar('X');
                edit.Selection.InsertText("\r\n");
                Assert.Equal(new[] { "aX", "b", "cd" }, edit.Lines.ToArray());
                Assert.Equal(new Point(0, 1), edit.Position);
                Assert.True(edit.Modified);

                edit.Source.Undo();
                Assert.Equal("aXb\r\ncd", edit.Text);
                Assert.Equal(new Point(2, 0), edit.Position);
                edit.Source.Undo();
                Assert.Equal("ab\r\ncd", edit.Text);
                Assert.False(edit.Modified); // back at the loaded text
                Assert.False(edit.Source.CanUndo());

                edit.Source.Redo();
                Assert.Equal("aXb\r\ncd", edit.Text);
                Assert.True(edit.Modified);
                edit.ProcessChar('Y'); // a new change drops the redo steps
                Assert.False(edit.Source.CanRedo());
                Assert.Equal(3, modifiedChanges);

                edit.ReadOnly = true;
                edit.ProcessChar('Z');
                Assert.Equal("aXYb\r\ncd", edit.Text);
            }
        }

        [Fact]
        public void SelectionRules()
        {
            using (var edit = new TestEdit())
            {
                edit.Text = "one two\r\nthree";
                edit.Selection.SetSelection(new Point(4, 0), new Point(2, 1));
                Assert.Equal("two\r\nth", edit.Selection.SelectedText);
                Assert.Equal(new Point(4, 0), edit.Selection.Start);

                edit.ProcessChar('-'); // typing replaces the selection
                Assert.Equal("one -ree", edit.Text);
                Assert.True(edit.Selection.IsEmpty);

                edit.Position = new Point(1, 0);
                edit.Selection.SelectWord();
                Assert.Equal("one", edit.Selection.SelectedText);
                edit.Position = new Point(5, 0); // setting the caret keeps the selection; typing replaces it
                edit.ProcessChar('1');
                Assert.Equal("1 -ree", edit.Text);
                Assert.True(edit.Selection.IsEmpty);

                edit.Position = new Point(2, 0);
                edit.Key(Keys.Shift | Keys.Right);
                edit.Key(Keys.Shift | Keys.End); // keys with Shift extend from the first anchor
                Assert.Equal("-ree", edit.Selection.SelectedText);
                edit.Key(Keys.Left); // without Shift the caret goes to the start and the selection clears
                Assert.Equal(new Point(2, 0), edit.Position);
                Assert.True(edit.Selection.IsEmpty);

                edit.Text = "a\r\nb";
                edit.Position = new Point(0, 1);
                edit.Selection.DeleteLeft(); // at a line start joins the lines
                Assert.Equal("ab", edit.Text);
                Assert.Equal(new Point(1, 0), edit.Position);
            }
        }

        [Fact]
        public void LineStylesFollowEditedLines()
        {
            using (var edit = new TestEdit())
            {
                edit.Text = "0\r\n1\r\n2\r\n3\r\n4";
                edit.Source.LineStyles.SetLineStyle(1, 0);
                edit.Source.LineStyles.SetLineStyle(3, 1);
                edit.Position = new Point(1, 0);
                edit.Selection.InsertText("\r\nnew");
                Assert.True(edit.Source.LineStyles.HasLineStyle(2, 0));
                Assert.True(edit.Source.LineStyles.HasLineStyle(4, 1));

                edit.Selection.SetSelection(new Point(0, 2), new Point(0, 4)); // lines 2 and 3 go
                edit.Selection.Delete();
                Assert.False(edit.Source.LineStyles.HasLineStyle(2, 0));
                Assert.True(edit.Source.LineStyles.HasLineStyle(2, 1));
                Assert.Equal(new[] { "pos Break 0 1", "block 2-4", "pos Delete 4 -2" }, edit.Calls);
            }
        }

        [Fact]
        public void OutliningHidesCollapsedLines()
        {
            using (var edit = new SyntaxEdit())
            {
                edit.Text = "if a:\r\n  b\r\n  c\r\nd";
                var parser = new SyntaxParser();
                parser.FoldedRanges.Add(new OutlineRange(new Point(0, 0), new Point(3, 2), 0));
                edit.Lexer = parser;
                edit.Outlining.AllowOutlining = true; // takes the parser's ranges
                edit.Outlining.Collapse(0);
                Assert.True(edit.Outlining.IsHidden(2));
                Assert.Equal(3, edit.ScreenToText(new Point(40, edit.Painter.FontHeight + 1)).Y); // row 1 shows line "d"
                edit.MakeVisible(new Point(0, 1)); // showing a hidden line expands its range
                Assert.False(edit.Outlining.IsCollapsed(0));
            }
        }

        [Fact]
        public void LinesColouredByParserStylesWithStateCarried()
        {
            using (var edit = new SyntaxEdit())
            {
                var parser = new Python_SchemeParser();
                edit.Lexer = parser;
                edit.Text = "def f(): # note\r\ns = \"\"\"a\r\nb\"\"\" + x";
                StringItemInfo[] line0 = edit.Source.GetColorData(0);
                string Style(StringItemInfo[] data, int i) => parser.Scheme.Styles[data[i].Data - 1].Name;
                Assert.Equal(StringConsts.ReswordsInternalName, Style(line0, 0));
                Assert.Equal(StringConsts.CommentsInternalName, Style(line0, 11));
                StringItemInfo[] line2 = edit.Source.GetColorData(2);
                Assert.Equal(StringConsts.StringsInternalName, Style(line2, 0)); // still inside """ from line 1
                Assert.NotEqual(StringConsts.StringsInternalName, Style(line2, 7));

                // OnPaint draws "def" in the resword colour.
                using (var form = new Form { ClientSize = new Size(400, 200) })
                {
                    edit.Dock = DockStyle.Fill;
                    form.Controls.Add(edit);
                    form.Show();
                    using (var bmp = new Bitmap(edit.Width, edit.Height))
                    {
                        edit.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                        Color resword = parser.Scheme.Styles[line0[0].Data - 1].ForeColor;
                        Point at = edit.TextToScreen(Point.Empty);
                        bool found = false;
                        for (int x = at.X; x < at.X + 3 * edit.Painter.FontWidth && !found; x++)
                            for (int y = at.Y; y < at.Y + edit.Painter.FontHeight && !found; y++)
                                found = bmp.GetPixel(x, y).ToArgb() == resword.ToArgb();
                        Assert.True(found);
                    }
                }
            }
        }

        [Fact]
        public void CompletionBoxShowsParserListAndCompletes()
        {
            using (var form = new Form { ClientSize = new Size(400, 200) })
            {
                var edit = new SyntaxEdit { Dock = DockStyle.Fill, Lexer = new SyntaxParser() };
                form.Controls.Add(edit);
                form.Show();
                edit.Text = "counter = 1\r\ncolour = 2\r\nco";
                edit.Position = new Point(2, 2);
                var args = new CodeCompletionArgs();
                args.Init(CodeCompletionType.CompleteWord, edit.Position);
                edit.ExecuteCodeCompletion(args); // the parser lists the words of the text

                Assert.True(edit.CodeCompletionBox.IsVisible);
                Assert.Equal(new[] { "colour", "counter" }, edit.CodeCompletionBox.Provider is IListMembers m ? m.Select(x => x.Name) : null);
                edit.CodeCompletionBox.ProcessOwnerKey(Keys.Down);
                edit.CodeCompletionBox.ProcessOwnerKey(Keys.Enter);
                Assert.False(edit.CodeCompletionBox.IsVisible);
                Assert.Equal("counter", edit.Lines[2]);
            }
        }

        [Fact]
        public void PythonParameterTipFollowsTheTypedArgumentsAndWordCompletionTakesTheTypedName()
        {
            using (var form = new Form { ClientSize = new Size(400, 200) })
            {
                var edit = new TestEdit { Dock = DockStyle.Fill, Lexer = new PythonParser() };
                form.Controls.Add(edit);
                form.Show();
                edit.Text = "def add_scaled(total, value, factor):\r\n    return total\r\n";
                edit.Position = new Point(0, 2);
                string Tip() => edit.CodeCompletionHint.IsVisible ? ((IParameterInfo)edit.CodeCompletionHint.Provider).GetColumnText(0, 0) : null;
                foreach (char ch in "x = add_scaled(")
                    edit.ProcessChar(ch);
                Assert.True(WaitFor(() => Tip() == "add_scaled(<b>total</b>, value, factor)", 3000), Tip());
                foreach (char ch in "1, ") // the comma's tip shows although a space follows it
                    edit.ProcessChar(ch);
                Assert.True(WaitFor(() => Tip() == "add_scaled(total, <b>value</b>, factor)", 3000), Tip());
                edit.ProcessChar(')');
                Assert.False(WaitFor(() => edit.CodeCompletionHint.IsVisible, 800));

                edit.Selection.InsertText("\r\n");
                foreach (char ch in "pri")
                    edit.ProcessChar(ch);
                edit.Key(Keys.Control | Keys.Space);
                edit.CodeCompletionBox.ProcessOwnerKey(Keys.Enter);
                Assert.Equal("print", edit.Lines[3]);
            }
        }

        private static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            for (int waited = 0; waited < milliseconds && !condition(); waited += 10)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            return condition();
        }
    }
}
