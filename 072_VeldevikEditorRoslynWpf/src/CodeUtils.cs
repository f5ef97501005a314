/*
 * Fills and synchronises two WPF combo boxes from a Roslyn document, one listing type declarations
 * and one listing the members of a type, and converts between editor positions and syntax nodes.
 * FillClasses and FillMethods collect nodes of chosen kinds through CSUtils or VBUtils, sort them
 * by formatted text and wrap each one in a ComboBoxItemData whose Tag holds the node. They then
 * call UpdateClasses or UpdateMethods, which select the entry enclosing the caret. SelectItem,
 * GetSelectedPosition and GetPosition work the other way, turning a node's start offset into a
 * point. Every point uses X as the zero-based character and Y as the zero-based line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Editor.Roslyn.Wpf;
using SyntaxKind = Microsoft.CodeAnalysis.CSharp.SyntaxKind;
using VBSyntaxKind = Microsoft.CodeAnalysis.VisualBasic.SyntaxKind;

namespace Veldevik.Editor.Roslyn.Wpf
{
    /// <summary>
    /// Provides support for code explorer, code string functionality.
    /// </summary>
    public class CodeUtils
    {
        /// <summary>
        /// One combo box entry: the display text, an image index obtained from IsValidNode, and the
        /// SyntaxNode in Tag. UpdateClasses, UpdateMethods and the position methods all read that
        /// node back.
        /// </summary>
        class ComboBoxItemData
        {
            private string text;
            private int imageIndex;
            private object tag;

            public string Text
            {
                get { return text; }
                set { text = value; }
            }

            public int ImageIndex
            {
                get { return imageIndex; }
                set { imageIndex = value; }
            }

            public object Tag
            {
                get { return tag; }
                set { tag = value; }
            }
        }

        private const int ImageSize = 16;
        
        /// <summary>
        /// Fills classes.
        /// </summary>
        public static void FillClasses(ComboBox comboBox, object document,
            System.Drawing.Point position)
        {
            // Any object that is not a Roslyn Document clears the list instead.
            Microsoft.CodeAnalysis.Document doc = document as Microsoft.CodeAnalysis.Document;
            if (doc != null)
            {
                ObservableCollection<ComboBoxItemData> items =
                    new ObservableCollection<ComboBoxItemData>();
                IList<SyntaxNode> nodeList = new List<SyntaxNode>();
                SemanticModel smodel;
                SyntaxTree tree;
                if (GetModel(doc, out smodel, out tree))
                {
                    SyntaxNode root = tree.GetRoot(CancellationToken.None);
                    // The language is decided once, from the root, and applies to every node
                    // collected below it.
                    bool isCSharp = IsCSharpNode(root);
                    if (isCSharp)
                    {
                        CSUtils.GetNodeList(nodeList, root, new SyntaxKind[]
                            {
                                SyntaxKind.ClassDeclaration,
                                SyntaxKind.StructDeclaration,
                                SyntaxKind.InterfaceDeclaration,
                            });
                    }
                    else
                    {
                        VBUtils.GetNodeList(nodeList, root, new Microsoft.CodeAnalysis.VisualBasic.SyntaxKind[]
                            {
                                VBSyntaxKind.ClassBlock,
                                VBSyntaxKind.StructureBlock,
                                VBSyntaxKind.InterfaceBlock,
                            });
                    }
                    // Entries are sorted by the same formatted text that is displayed, so they
                    // appear in name order rather than source order; OrderBy keeps source order
                    // among equal texts.
                    IOrderedEnumerable<SyntaxNode> orderedList = nodeList.OrderBy(x =>
                        {
                            return isCSharp ? CSUtils.GetFormattedText(x) : VBUtils.GetFormattedText(x);
                        });
                    foreach (SyntaxNode item in orderedList)
                    {
                        ComboBoxItemData itemData = new ComboBoxItemData();
                        itemData.Tag = item;
                        itemData.Text = isCSharp ? CSUtils.GetFormattedText(item) : VBUtils.GetFormattedText(item);
                        int imageIndex = 0;
                        if(isCSharp)
                        {
                            // Called only to obtain the image index, since the nodes were already
                            // chosen by kind.
                            CSUtils.IsValidNode(item, out imageIndex);
                        }
                        else
                        {
                            VBUtils.IsValidNode(item, out imageIndex);
                        }
                        itemData.ImageIndex = imageIndex;
                        items.Add(itemData);
                    }
                }
                // The items source is replaced even when the model fails to load, in which case
                // the list is empty. The caret-based selection runs only after the items are in
                // place, because it searches them.
                comboBox.ItemsSource = items;
                UpdateClasses(comboBox, doc, position);
            }
            else
                comboBox.ItemsSource = null;
        }
        
        /// <summary>
        /// Fills methods.
        /// </summary>
        public static void FillMethods(ComboBox comboBox, object document,
            System.Drawing.Point position, ComboBox classComboBox)
        {
            Microsoft.CodeAnalysis.Document doc = document as Microsoft.CodeAnalysis.Document;
            if (doc != null)
            {
                ObservableCollection<ComboBoxItemData> items =
                    new ObservableCollection<ComboBoxItemData>();
                IList<SyntaxNode> nodeList = new List<SyntaxNode>();
                SemanticModel smodel;
                SyntaxTree tree;
                if (GetModel(doc, out smodel, out tree))
                {
                    SyntaxNode root = tree.GetRoot(CancellationToken.None);
                    bool isCSharp = IsCSharpNode(root);
                    // The owning type comes from the node at the caret. When the caret is outside
                    // every type, the entry selected in classComboBox supplies it instead.
                    SyntaxNode classNode = isCSharp ? CSUtils.GetClassNode(
                        GetNode(doc, position)) : VBUtils.GetClassNode(
                        GetNode(doc, position));
                    if (classNode == null && classComboBox != null && classComboBox.SelectedItem != null)
                        classNode = (classComboBox.SelectedItem as ComboBoxItemData).Tag as SyntaxNode;
                    if (isCSharp)
                    {
                        // C# members listed: methods, constructors, destructors, fields,
                        // properties, both event forms and nested enums.
                        CSUtils.GetNodeList(nodeList, classNode, new SyntaxKind[]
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
                        // In Visual Basic, Sub and Function blocks are listed separately, and
                        // events appear as EventStatement nodes.
                        VBUtils.GetNodeList(nodeList, classNode, new VBSyntaxKind[]
                            {
                                VBSyntaxKind.SubBlock,
                                VBSyntaxKind.FunctionBlock,
                                VBSyntaxKind.ConstructorBlock,
                                VBSyntaxKind.FieldDeclaration,
                                VBSyntaxKind.PropertyBlock,
                                VBSyntaxKind.EventStatement,
                                VBSyntaxKind.EnumBlock,
                            });
                    }
                    IOrderedEnumerable<SyntaxNode> orderedList = nodeList.OrderBy(x =>
                        {
                            return isCSharp ? CSUtils.GetFormattedText(x) : VBUtils.GetFormattedText(x);
                        });
                    foreach (SyntaxNode item in orderedList)
                    {
                        ComboBoxItemData itemData = new ComboBoxItemData();
                        itemData.Tag = item;
                        itemData.Text = isCSharp ? CSUtils.GetFormattedText(item) : VBUtils.GetFormattedText(item);
                        int imageIndex = 0;
                        if(isCSharp)
                        {
                            CSUtils.IsValidNode(item, out imageIndex);
                        }
                        else
                        {
                            VBUtils.IsValidNode(item, out imageIndex);
                        }
                        itemData.ImageIndex = imageIndex;
                        items.Add(itemData);
                    }
                }
                comboBox.ItemsSource = items;
                // Selects the member enclosing the caret, or the first entry in grey text when
                // there is none.
                UpdateMethods(comboBox, doc, position);
            }
            else
                comboBox.ItemsSource = null;
        }

        /// <summary>
        /// Navigates among classed on change.
        /// </summary>
        public static void NavigateClasses(ComboBox comboBox, object document,
            System.Drawing.Point position)
        {
            Microsoft.CodeAnalysis.Document doc = document as Microsoft.CodeAnalysis.Document;
            if (doc == null)
                return;
            // Only moves the selection; the class list is not rebuilt.
            UpdateClasses(comboBox, doc, position);
        }

        /// <summary>
        /// Navigates among methods on change.
        /// </summary>
        public static void NavigateMethods(ComboBox comboBox, object document,
            System.Drawing.Point position, ComboBox classComboBox)
        {
            Microsoft.CodeAnalysis.Document doc = document as Microsoft.CodeAnalysis.Document;
            if (doc == null)
                return;
            // Rebuilds the member list rather than only reselecting, because moving the caret can
            // change the owning type and so the set of members.
            FillMethods(comboBox, doc, position, classComboBox);
        }

        /// <summary>
        /// Selects current item in combo box.
        /// </summary>
        public static bool SelectItem(ComboBox comboBox, object document,
            out System.Drawing.Point position)
        {
            // position stays Empty whenever false is returned.
            position = System.Drawing.Point.Empty;
            Microsoft.CodeAnalysis.Document doc = document as Microsoft.CodeAnalysis.Document;
            if (doc != null)
            {
                ComboBoxItemData data = comboBox.SelectedItem as ComboBoxItemData;
                if (data != null && data.Tag != null && data.Tag is SyntaxNode)
                {
                    SyntaxNode node = (SyntaxNode)data.Tag;
                    // SpanStart excludes leading trivia, so the point lands on the node's first
                    // token rather than on comments or blank lines above it.
                    return GetPositionFromPos(doc, node.SpanStart, out position);
                }
            }
            return false;
        }

        /// <summary>
        /// Gets position of currently selected item in comboBox.
        /// </summary>
        public static System.Drawing.Point GetSelectedPosition(ComboBox comboBox,
            object document)
        {
            ComboBoxItemData data = comboBox.SelectedItem as ComboBoxItemData;
            SyntaxNode node = data != null ? data.Tag as SyntaxNode : null;
            if (node != null)
            {
                System.Drawing.Point pt = System.Drawing.Point.Empty;
                if(GetPositionFromPos(document as Microsoft.CodeAnalysis.Document,
                    node.SpanStart, out pt))
                    return pt;
            }
            return System.Drawing.Point.Empty;
        }

        /// <summary>
        /// Gets position of node in document.
        /// </summary>
        public static bool GetPosition(object node, object document,
            out System.Drawing.Point point)
        {
            point = System.Drawing.Point.Empty;
            // Succeeds only when node is a SyntaxNode and the document's text can be read.
            if (node is SyntaxNode && GetPositionFromPos(document as Microsoft.CodeAnalysis.Document,
                (node as Microsoft.CodeAnalysis.SyntaxNode).SpanStart, out point))
                return true;
            return false;
        }

        /// <summary>
        /// Formats node name.
        /// </summary>
        public static string FormatText(object item)
        {
            // Anything that is not a SyntaxNode gives null.
            SyntaxNode node = item as SyntaxNode;
            if (node != null)
            {
                bool isCSharp = IsCSharpNode(node);
                return isCSharp ? CSUtils.GetFormattedText(node) :
                    VBUtils.GetFormattedText(node);
            }
            return null;
        }
        
        private static bool IsCSharpNode(SyntaxNode node)
        {
            // CSharpExtensions.Kind returns SyntaxKind.None for a node of any other language, so
            // this works as the language test.
            return Microsoft.CodeAnalysis.CSharp.CSharpExtensions.Kind(node) != SyntaxKind.None;
        }

        /// <summary>
        /// Starts at the node found at the caret and walks up through Parent. For each ancestor it
        /// scans the entries for one whose Tag is that same node instance, and the first ancestor
        /// found wins, so the innermost enclosing type is chosen. Example: with the caret in a
        /// method of class B nested in A, the walk reaches B before A, so B is selected. Matching
        /// by reference only succeeds while the entries and the caret node come from the same
        /// syntax tree.
        /// </summary>
        private static void UpdateClasses(ComboBox control, Microsoft.CodeAnalysis.Document document,
            System.Drawing.Point position)
        {
            if (document != null)
            {
                int index = -1;
                SyntaxNode cnode = GetNode(document, position);
                while (cnode != null)
                {
                    for (int i = 0; i < control.Items.Count; i++)
                    {
                        if (((ComboBoxItemData)control.Items[i]).Tag == cnode)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index >= 0)
                        break;
                    cnode = cnode.Parent;
                }
                // A match is shown in the normal window text brush. With no match, the first entry
                // (if any) is selected and the text turns grey, showing that the caret is not
                // inside any listed item.
                if (index >= 0)
                {
                    control.SelectedIndex = index;
                    control.Foreground = SystemColors.WindowTextBrush;
                }
                else
                {
                    if (control.Items.Count > 0)
                        control.SelectedIndex = 0;
                    // Disabled color
                    control.Foreground = Brushes.Gray;
                }
            }
        }

        /// <summary>
        /// Same climb as UpdateClasses, applied to members; for example, a caret inside a method
        /// body climbs from the statement to its declaration.
        /// </summary>
        private static void UpdateMethods(ComboBox control, Microsoft.CodeAnalysis.Document document,
            System.Drawing.Point position)
        {
            if (document != null)
            {
                int index = -1;
                SyntaxNode mnode = GetNode(document, position);
                while (mnode != null)
                {
                    for (int i = 0; i < control.Items.Count; i++)
                    {
                        if (((ComboBoxItemData)control.Items[i]).Tag == mnode)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index >= 0)
                        break;
                    mnode = mnode.Parent;
                }
                if (index >= 0)
                {
                    control.SelectedIndex = index;
                    control.Foreground = SystemColors.WindowTextBrush;
                }
                else
                {
                    if (control.Items.Count > 0)
                        control.SelectedIndex = 0;
                    // Disabled color
                    control.Foreground = Brushes.Gray;
                }
            }
        }

        private static bool GetModel(Microsoft.CodeAnalysis.Document document,
            out SemanticModel model, out SyntaxTree tree)
        {
            bool result = false;
            model = null;
            tree = null;
            if (document != null)
            {
                model = document.GetSemanticModelAsync(CancellationToken.None).Result;
                tree = document.GetSyntaxTreeAsync(CancellationToken.None).Result;
                result = model != null && tree != null;
            }
            if (!result)
                Trace.TraceError("Failed try to get semantic model and syntax tree");
            return result;
        }

        /// <summary>
        /// Returns null when the model fails, when the point cannot be mapped, or when the offset
        /// lies past the root's end. A zero-length span at the offset makes FindNode return the
        /// nearest node enclosing the token at that offset, without looking into trivia.
        /// </summary>
        private static SyntaxNode GetNode(Microsoft.CodeAnalysis.Document document,
            System.Drawing.Point position)
        {
            SemanticModel smodel;
            SyntaxTree tree;
            if (!GetModel(document, out smodel, out tree))
                return null;
            SyntaxNode root = tree.GetRoot(CancellationToken.None);
            int pos = GetPosFromPosition(document, position);
            if (pos < 0 || pos > root.Span.End)
                return null;
            TextSpan span = new TextSpan(pos, 0);
            SyntaxNode node = root.FindNode(span, false, false);
            return node;
        }

        private static SourceText GetDocumentText(Microsoft.CodeAnalysis.Document document)
        {
            SourceText text;
            // TryGetText succeeds only when the text is already available without loading, so a
            // document whose text is not loaded yields no positions.
            if (document == null || !document.TryGetText(out text))
                return null;
            return text;
        }

        /// <summary>
        /// Example: Point(X=4, Y=2) maps to the start offset of the third line plus 4. A line
        /// outside the document, or an offset beyond the text length, gives -1.
        /// </summary>
        private static int GetPosFromPosition(Microsoft.CodeAnalysis.Document document,
            System.Drawing.Point position)
        {
            SourceText text = GetDocumentText(document);
            if (text != null)
            {
                if (position.Y >= 0 && position.Y < text.Lines.Count)
                {
                    int pos = text.Lines.GetPosition(new LinePosition(position.Y, position.X));
                    if (pos >= 0 && pos <= text.Length)
                        return pos;
                }
            }
            return -1;
        }

        private static bool GetPositionFromPos(Microsoft.CodeAnalysis.Document document,
            int pos, out System.Drawing.Point point)
        {
            point = System.Drawing.Point.Empty;
            SourceText text = GetDocumentText(document);
            if(text == null)
                return false;
            // Inverse of GetPosFromPosition: an offset at character 4 of the third line gives
            // Point(4, 2).
            LinePosition pt = text.Lines.GetLinePosition(pos);
            point = new System.Drawing.Point(pt.Character, pt.Line);
            return true;
        }

        private static void GetNodeList(IList<SyntaxNode> list, SyntaxNode root,
            Microsoft.CodeAnalysis.CSharp.SyntaxKind[] types)
        {
            if (root != null)
            {
                foreach (Microsoft.CodeAnalysis.CSharp.SyntaxKind kn in types)
                {
                    if (root.IsKind(kn))
                    {
                        list.Add(root);
                        break;
                    }
                }
                foreach (SyntaxNode c in root.ChildNodes())
                    GetNodeList(list, c, types);
            }
        }
    }
}
