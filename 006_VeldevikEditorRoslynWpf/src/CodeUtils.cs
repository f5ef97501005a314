/*
 * Fills and synchronises WPF combo boxes for an editor navigation bar: target frameworks, type
 * declarations and the members of a type, all taken from a Roslyn Document. Each row is a
 * ComboBoxItemData whose Tag keeps the framework or SyntaxNode, so a later selection maps back to
 * that object. Positions travel as System.Drawing.Point, with X the column and Y the zero-based
 * line, and are converted to and from absolute offsets through the document's SourceText. After
 * filling, UpdateClasses and UpdateMethods select the row enclosing the caret by walking up from
 * the node at that position. Language-specific work goes to CSUtils or VBUtils, chosen from the
 * root node's kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Collections;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System.Collections.ObjectModel;
using System.Drawing;
using Microsoft.CodeAnalysis.CSharp;
using Veldevik.Common.Projects.DotNet;

namespace Veldevik.Editor.Roslyn.Wpf
{
    /// <summary>
    /// Utility class with methods for working with <see cref="Document"/> code.
    /// </summary>
    public class CodeUtils
    {
        private const int ImageSize = 16;

        /// <summary>
        /// Row model for the combo boxes: display text, image index, and the Tag that maps a chosen
        /// row back to a TargetFramework or SyntaxNode.
        /// </summary>
        private class ComboBoxItemData
        {
            private string text;
            private int imageIndex;
            private object tag;

            public string Text
            {
                get
                {
                    return text;
                }

                set
                {
                    text = value;
                }
            }

            public int ImageIndex
            {
                get
                {
                    return imageIndex;
                }

                set
                {
                    imageIndex = value;
                }
            }

            public object Tag
            {
                get
                {
                    return tag;
                }

                set
                {
                    tag = value;
                }
            }
        }

        /// <summary>
        /// Fill frameworks <see cref="ComboBox"/>.
        /// </summary>
        /// <param name="comboBox"><see cref="ComboBox"/> to fill.</param>
        /// <param name="frameworks">List of frameworks.</param>
        public static void FillFrameworks(ComboBox comboBox, IList<TargetFramework> frameworks)
        {
            // -1 means no preferred framework has been found yet.
            int select = -1;
            var list = new ObservableCollection<ComboBoxItemData>();
            if (frameworks != null)
            {
                foreach (var framework in frameworks)
                {
                    var item = new ComboBoxItemData();
                    item.Tag = framework;
                    item.Text = framework.DisplayName;
                    int imageIndex = -1;

                    // Framework rows always get -1 as their image index.
                    item.ImageIndex = imageIndex;
                    list.Add(item);
                    // The first framework whose OS is null or contains "windows" becomes the
                    // default, e.g. OS values "android", null, "windows" select index 1; Contains
                    // is case-sensitive, so "Windows" does not match.
                    if (select == -1)
                    {
                        if ((framework.OS == null) || framework.OS.Contains("windows"))
                        {
                            select = list.Count - 1;
                        }
                    }
                }
            }

            comboBox.ItemsSource = list;
            // With no match select stays -1, and the first row is chosen.
            comboBox.SelectedIndex = select > 0 ? select : 0;
        }

        /// <summary>
        /// Fill class <see cref="ComboBox"/> for <paramref name="document"/>.
        /// </summary>
        /// <param name="comboBox">
        /// <see cref="ComboBox"/> to fill.
        /// </param>
        /// <param name="document">
        /// Current <see cref="Document"/> or null for import.
        /// </param>
        /// <param name="position">Current position if <paramref name="document"/> is not null.</param>
        public static void FillClasses(ComboBox comboBox, object document, Point position)
        {
            Document doc = document as Document;
            if (doc != null)
            {
                var list = new ObservableCollection<ComboBoxItemData>();
                IList<SyntaxNode> nodes = new List<SyntaxNode>();
                // If the model or tree can't be obtained, nodes stays empty and the box gets an
                // empty list rather than null.
                bool valid = GetModel(doc, out SemanticModel model, out SyntaxTree tree);
                bool isCSharp = false;

                if (valid)
                {
                    var node = tree.GetRoot();
                    isCSharp = IsCSharpNode(node);
                    if (isCSharp)
                    {
                        // C# lists classes, structs and interfaces; Visual Basic uses the matching
                        // class, structure and interface block kinds.
                        CSUtils.GetNodeList(
                            nodes,
                            node,
                            new SyntaxKind[] { SyntaxKind.ClassDeclaration,
                                SyntaxKind.StructDeclaration,
                                SyntaxKind.InterfaceDeclaration });
                    }
                    else
                    {
                        VBUtils.GetNodeList(
                            nodes,
                            node,
                            new Microsoft.CodeAnalysis.VisualBasic.SyntaxKind[]
                                {
                                    Microsoft.CodeAnalysis.VisualBasic.SyntaxKind.ClassBlock,
                                    Microsoft.CodeAnalysis.VisualBasic.SyntaxKind.StructureBlock,
                                    Microsoft.CodeAnalysis.VisualBasic.SyntaxKind.InterfaceBlock
                                });
                    }
                }

                // Rows are ordered by the same formatted text they display, so the list reads
                // alphabetically.
                foreach (SyntaxNode node in nodes
                    .OrderBy(x => isCSharp ? CSUtils.GetFormattedText(x) : VBUtils.GetFormattedText(x)))
                {
                    var item = new ComboBoxItemData();
                    item.Tag = node;
                    item.Text = isCSharp ? CSUtils.GetFormattedText(node) : VBUtils.GetFormattedText(node);
                    int imageIndex = 0;
                    if (isCSharp)
                    {
                        // Only the image index is used; the validity result is ignored, and
                        // because it is an out parameter the helper's value always replaces the
                        // initial 0.
                        CSUtils.IsValidNode(node, out imageIndex);
                    }
                    else
                    {
                        VBUtils.IsValidNode(node, out imageIndex);
                    }
                    item.ImageIndex = imageIndex;
                    list.Add(item);
                }

                comboBox.ItemsSource = list;
                // Once the rows are in place, the type enclosing the caret is selected.
                UpdateClasses(comboBox, doc, position);
            }
            else
            {
                // A non-Document argument clears the box.
                comboBox.ItemsSource = null;
            }
        }

        /// <summary>
        /// Fill method <see cref="ComboBox"/> for <paramref name="document"/>.
        /// </summary>
        /// <param name="comboBox">
        /// <see cref="ComboBox"/> to fill.
        /// </param>
        /// <param name="document">
        /// Current <see cref="Document"/> or null for import.
        /// </param>
        /// <param name="position">Current position if <paramref name="document"/> is not null.</param>
        /// <param name="classComboBox">
        /// Class combo box or null.
        /// </param>
        public static void FillMethods(ComboBox comboBox, object document, Point position, ComboBox classComboBox)
        {
            Document doc = document as Document;
            if (doc != null)
            {
                var list = new ObservableCollection<ComboBoxItemData>();
                IList<SyntaxNode> nodes = new List<SyntaxNode>();
                bool valid = GetModel(doc, out SemanticModel model, out SyntaxTree tree);
                bool isCSharp = false;

                if (valid)
                {
                    var rootNode = tree.GetRoot();
                    isCSharp = IsCSharpNode(rootNode);
                    // The type containing the caret decides which members are listed.
                    SyntaxNode classNodeSpan =
                        isCSharp ? CSUtils.GetClassNode(GetNode(doc, position))
                        : VBUtils.GetClassNode(GetNode(doc, position));

                    // When the caret is outside every type, the type chosen in the class box is
                    // used instead; if neither supplies one, null is passed on.
                    if (classNodeSpan == null && classComboBox != null && classComboBox.SelectedItem != null)
                    {
                        classNodeSpan = (classComboBox.SelectedItem as ComboBoxItemData).Tag as SyntaxNode;
                    }

                    if (isCSharp)
                    {
                        // C# lists methods, constructors, destructors, fields, properties, events
                        // and enums; Visual Basic lists sub, function, constructor, property and
                        // enum blocks plus field declarations and event statements.
                        CSUtils.GetNodeList(
                            nodes,
                            classNodeSpan,
                            new SyntaxKind[]
                                {
                                    SyntaxKind.MethodDeclaration,
                                    SyntaxKind.ConstructorDeclaration,
                                    SyntaxKind.DestructorDeclaration,
                                    SyntaxKind.FieldDeclaration,
                                    SyntaxKind.PropertyDeclaration,
                                    SyntaxKind.EventDeclaration,
                                    SyntaxKind.EventFieldDeclaration,
                                    SyntaxKind.EnumDeclaration,
                                });
                    }
                    else
                    {
                        VBUtils.GetNodeList(
                            nodes,
                            classNodeSpan,
                            new Microsoft.CodeAnalysis.VisualBasic.SyntaxKind[]
                                {
                                    Microsoft.CodeAnalysis.VisualBasic.SyntaxKind.SubBlock,
                                    Microsoft.CodeAnalysis.VisualBasic.SyntaxKind.FunctionBlock,
                                    Microsoft.CodeAnalysis.VisualBasic.SyntaxKind.ConstructorBlock,
                                    Microsoft.CodeAnalysis.VisualBasic.SyntaxKind.FieldDeclaration,
                                    Microsoft.CodeAnalysis.VisualBasic.SyntaxKind.PropertyBlock,
                                    Microsoft.CodeAnalysis.VisualBasic.SyntaxKind.EventStatement,
                                    Microsoft.CodeAnalysis.VisualBasic.SyntaxKind.EnumBlock,
                                });
                    }
                }

                foreach (SyntaxNode node in nodes
                    .OrderBy(x => isCSharp ? CSUtils.GetFormattedText(x) : VBUtils.GetFormattedText(x)))
                {
                    var item = new ComboBoxItemData();
                    item.Tag = node;
                    item.Text = isCSharp ? CSUtils.GetFormattedText(node) : VBUtils.GetFormattedText(node);
                    int imageIndex = 0;
                    if (isCSharp)
                    {
                        CSUtils.IsValidNode(node, out imageIndex);
                    }
                    else
                    {
                        VBUtils.IsValidNode(node, out imageIndex);
                    }
                    item.ImageIndex = imageIndex;
                    list.Add(item);
                }

                comboBox.ItemsSource = list;
                // UpdateMethods then selects the member enclosing the caret, or greys the box when
                // the caret is in none of them.
                UpdateMethods(comboBox, doc, position);
            }
            else
            {
                comboBox.ItemsSource = null;
            }
        }

        /// <summary>
        /// Navigate classes <see cref="ComboBox"/> for <paramref name="document"/>.
        /// </summary>
        /// <param name="comboBox">
        /// <see cref="ComboBox"/> to fill.
        /// </param>
        /// <param name="document">
        /// Current <see cref="Document"/>.
        /// </param>
        /// <param name="position">Current position if <paramref name="document"/> is not null.</param>
        public static void NavigateClasses(ComboBox comboBox, object document, Point position)
        {
            if (!(document is Document doc))
                return;

            // Only the selection moves; the class list is not rebuilt, so it must still hold nodes
            // from an earlier FillClasses on this document.
            UpdateClasses(comboBox, doc, position);
        }

        /// <summary>
        /// Navigate methods <see cref="ComboBox"/> for <paramref name="document"/>.
        /// </summary>
        /// <param name="comboBox">
        /// <see cref="ComboBox"/> to fill.
        /// </param>
        /// <param name="document">
        /// Current <see cref="Document"/> or null for import.
        /// </param>
        /// <param name="position">Current position if <paramref name="document"/> is not null.</param>
        /// <param name="classComboBox">
        /// Class combo box or null.
        /// </param>
        public static void NavigateMethods(
            ComboBox comboBox,
            object document,
            Point position,
            ComboBox classComboBox)
        {
            if (!(document is Document doc))
                return;

            // Unlike NavigateClasses, the member list is rebuilt, because the caret may have moved
            // into a different type with different members.
            FillMethods(comboBox, doc, position, classComboBox);
        }

        /// <summary>
        /// Select item in <paramref name="comboBox"/>.
        /// </summary>
        /// <param name="comboBox">
        /// <see cref="ComboBox"/>.
        /// </param>
        /// <param name="document">
        /// Current <see cref="Document"/>.
        /// </param>
        /// <param name="position">Output position.</param>
        /// <returns>
        /// true if selected item is found, otherwise false.
        /// </returns>
        public static bool SelectItem(ComboBox comboBox, object document, out Point position)
        {
            position = Point.Empty;
            if (document is Document doc)
            {
                // Get current position
                if (comboBox.SelectedItem is ComboBoxItemData item && item.Tag != null
                    && item.Tag is SyntaxNode node)
                    return GetPositionFromPos(doc, node.SpanStart, out position);
            }

            return false;
        }

        /// <summary>
        /// Gets selected framework from framework <see cref="ComboBox"/>.
        /// </summary>
        /// <param name="comboBox">Frameworks <see cref="ComboBox"/>.</param>
        /// <returns>
        /// Current <see cref="TargetFramework"/> or null.
        /// </returns>
        public static TargetFramework GetSelectedFramework(ComboBox comboBox)
        {
            // Rows whose Tag is not a TargetFramework, such as syntax rows, give null.
            if (!(comboBox.SelectedItem is ComboBoxItemData item))
                return null;
            return item.Tag as TargetFramework;
        }

        /// <summary>
        /// Gets selected position from framework <see cref="ComboBox"/>.
        /// </summary>
        /// <param name="comboBox">Tag <see cref="ComboBox"/>.</param>
        /// <param name="document">Current <see cref="Document"/>.</param>
        /// <returns>
        /// Output position.
        /// </returns>
        public static Point GetSelectedPosition(ComboBox comboBox, object document)
        {
            ComboBoxItemData selected = comboBox.SelectedItem as ComboBoxItemData;
            var node = selected != null ? selected.Tag as SyntaxNode : null;

            if (node != null)
            {
                Point point = Point.Empty;
                // A non-Document argument becomes null, GetPositionFromPos then fails, and the
                // method falls back to Point.Empty.
                if (GetPositionFromPos(document as Document, node.SpanStart, out point))
                {
                    return point;
                }
            }

            return Point.Empty;
        }

        /// <summary>
        /// Gets position from <paramref name="node"/>.
        /// </summary>
        /// <param name="node">Syntax <paramref name="node"/>.</param>
        /// <param name="document">Current <see cref="Document"/>.</param>
        /// <param name="point">Output position.</param>
        /// <returns>
        /// true if success, otherwise false.
        /// </returns>
        public static bool GetPosition(object node, object document, out Point point)
        {
            point = Point.Empty;
            // Fails for anything that isn't a SyntaxNode or when the document's text is
            // unavailable, leaving point as Point.Empty.
            if (node is SyntaxNode &&
                (GetPositionFromPos(document as Document, (node as SyntaxNode).SpanStart, out point)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Formats text of item.
        /// </summary>
        /// <param name="item">Syntax node.</param>
        /// <returns>
        /// Formatted string or null.
        /// </returns>
        public static string FormatText(object item)
        {
            // Non-node items give null.
            if (item is SyntaxNode node)
            {
                return IsCSharpNode(node) ? CSUtils.GetFormattedText(node) : VBUtils.GetFormattedText(node);
            }

            return null;
        }

        private static bool IsCSharpNode(SyntaxNode node)
        {
            // The C# Kind() extension yields None for nodes of another language, so anything else
            // is handled as Visual Basic.
            return node.Kind() != Microsoft.CodeAnalysis.CSharp.SyntaxKind.None;
        }

        /// <summary>
        /// Starts at the node under the caret and climbs through its parents; the first ancestor
        /// that is some row's Tag is selected, so with nested types the innermost listed one wins.
        /// Tags are compared by reference, so a row matches only if it holds the very node object
        /// found from the position.
        /// </summary>
        private static void UpdateClasses(ComboBox control, Document document, Point position)
        {
            if (document != null)
            {
                int index = -1;
                for (var current = GetNode(document, position); current != null; current = current.Parent)
                {
                    for (int n = 0; n < control.Items.Count; n++)
                    {
                        if (((ComboBoxItemData)control.Items[n]).Tag == current)
                        {
                            index = n;
                            break;
                        }
                    }

                    if (index >= 0)
                    {
                        break;
                    }
                }

                // A match shows in the normal window text colour; otherwise the first row is
                // selected and the text greyed to show the caret lies outside every listed entry,
                // and an empty box just turns grey.
                if (index >= 0)
                {
                    control.SelectedIndex = index;
                    control.Foreground = System.Windows.SystemColors.WindowTextBrush;
                }
                else
                {
                    if (control.Items.Count > 0)
                    {
                        control.SelectedIndex = 0;
                    }

                    control.Foreground = System.Windows.Media.Brushes.Gray;
                }
            }
        }

        /// <summary>
        /// Same parent walk as UpdateClasses, applied to member rows, so a caret inside a method
        /// body selects that method's row.
        /// </summary>
        private static void UpdateMethods(ComboBox control, Document document, Point position)
        {
            if (document != null)
            {
                int index = -1;
                for (var current = GetNode(document, position); current != null; current = current.Parent)
                {
                    for (int n = 0; n < control.Items.Count; n++)
                    {
                        if (((ComboBoxItemData)control.Items[n]).Tag == current)
                        {
                            index = n;
                            break;
                        }
                    }

                    if (index >= 0)
                    {
                        break;
                    }
                }

                if (index >= 0)
                {
                    control.SelectedIndex = index;
                    control.Foreground = System.Windows.SystemColors.WindowTextBrush;
                }
                else
                {
                    if (control.Items.Count > 0)
                    {
                        control.SelectedIndex = 0;
                    }

                    control.Foreground = System.Windows.Media.Brushes.Gray;
                }
            }
        }

        /// <summary>
        /// Result blocks on both tasks; a null document or a missing model or tree returns false
        /// and is traced.
        /// </summary>
        private static bool GetModel(Document document, out SemanticModel model, out SyntaxTree tree)
        {
            bool valid = false;
            model = null;
            tree = null;
            if (document != null)
            {
                model = document.GetSemanticModelAsync().Result;
                tree = document.GetSyntaxTreeAsync().Result;
                valid = model != null && tree != null;
            }

            if (!valid)
            {
                System.Diagnostics.Trace.TraceError("Failed try to get semantic model and syntax tree");
            }

            return valid;
        }

        /// <summary>
        /// Converts the caret Point to an offset, rejects offsets outside the root's span, and uses
        /// FindNode with a zero-width span to get the node covering that offset, which starts the
        /// parent walks. Returns null when the model, text or offset is unavailable.
        /// </summary>
        private static SyntaxNode GetNode(Document document, Point position)
        {
            bool valid = GetModel(document, out SemanticModel model, out SyntaxTree tree);
            if (!valid)
                return null;

            var root = tree.GetRoot();

            int pos = GetPosFromPosition(document, position);
            if (pos < 0 || pos > root.Span.End)
                return null;

            TextSpan span = new TextSpan(pos, 0);

            var node = root.FindNode(span);

            return node;
        }

        private static SourceText GetDocumentText(Document document)
        {
            // TryGetText succeeds only when the text is already available without loading it, so
            // until then every Point and offset conversion fails.
            if (document == null || !document.TryGetText(out SourceText text))
            {
                return null;
            }

            return text;
        }

        private static int GetPosFromPosition(Document document, Point position)
        {
            SourceText src = GetDocumentText(document);

            if (src != null && position.Y >= 0 && position.Y < src.Lines.Count)
            {
                int pos = src.Lines.GetPosition(new LinePosition(position.Y, position.X));
                if (pos >= 0 && pos <= src.Length)
                {
                    return pos;
                }
            }

            return -1;
        }

        private static bool GetPositionFromPos(Document document, int pos, out Point point)
        {
            point = Point.Empty;
            SourceText src = GetDocumentText(document);

            if (src == null)
            {
                return false;
            }

            // The offset is turned back into line and character; Point takes the character first,
            // so X is the column and Y the line.
            var position = src.Lines.GetLinePosition(pos);
            point = new Point(position.Character, position.Line);

            return true;
        }

        /// <summary>
        /// Adds the node when its kind is in types and then always recurses into every child, so
        /// nested matches, such as a class inside a class, are collected too in document order; a
        /// null root adds nothing.
        /// </summary>
        private static void GetNodeList(IList<SyntaxNode> list, SyntaxNode root, SyntaxKind[] types)
        {
            if (root != null)
            {
                foreach (SyntaxKind type in types)
                {
                    if (root.IsKind(type))
                    {
                        list.Add(root);
                        // Leaving the loop stops a node from being added twice when types repeats
                        // a kind.
                        break;
                    }
                }

                foreach (SyntaxNode child in root.ChildNodes())
                {
                    GetNodeList(list, child, types);
                }
            }
        }
    }
}
