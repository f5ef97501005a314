/*
 * Fills and synchronises two navigation combo boxes from a parsed Python syntax tree, and formats
 * and classifies syntax nodes. FillClasses lists a synthetic global entry plus the root's classes,
 * functions and lambdas, then selects the entry that encloses a caret position. FillMethods lists
 * the members of the class-list entry that spans that position, or of the root when no entry does,
 * and selects the matching member. Each combo item keeps its syntax node in Tag, and
 * GetSelectedPosition and GetNodeByPosition read it back. The node type constants must equal the
 * parser's node type numbers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Veldevik.Syntax;

using Point = System.Drawing.Point;

namespace Veldevik.Editor.IronPython.Wpf
{
    public class CodeUtils
    {
        private static readonly int NameSpaceImage = 2;

        private const int DotImage = 0;
        private const int ClassImage = 3;
        private const int ConstImage = 4;
        private const int FieldImage = 8;
        private const int InterfaceImage = 9;
        private const int MethodImage = 10;
        private const int StructImage = 12;

        /// <summary>
        /// Node type numbers compared against ISyntaxNode.NodeType. Nodes whose numbers do not
        /// agree fall through every switch.
        /// </summary>
        private const int FloatNode = 1;
        private const int IntNode = 3;
        private const int GlobalNode = 5;
        private const int ClassNode = 6;
        private const int LambdaNode = 7;
        private const int ClassFuncListNode = 8;
        private const int FuncVarListNode = 9;
        private const int LocalDefNode = 10;
        private const int DefNode = 11;
        private const int ParamNameNode = 13;
        private const int ParamListNode = 14;
        private const int ClassVarListNode = 29;
        private const int IndentBlockNode = 43;
        private const int VarListNode = 56;

        /// <summary>
        /// Name of the synthetic first class-list entry. GetNodeByPosition skips entries with this
        /// name, so the global entry never counts as enclosing a position.
        /// </summary>
        private static readonly string GlobalScope = "global";

        //
        // Combobox items storage
        //
        private class ComboBoxItemData
        {
            public string Text { get; set; }

            public int ImageIndex { get; set; }

            /// <summary>
            /// The syntax node behind the entry. Selection code compares it by reference.
            /// </summary>
            public object Tag { get; set; }
        }

        /// <summary>
        /// Starts from the list entry whose line range spans the position and walks up through
        /// parents until one equals an item's Tag. Without a match it selects the first item and
        /// sets the foreground to grey.
        /// </summary>
        private static void UpdateMethods(
            ComboBox control,
            ISyntaxParser parser,
            Point position)
        {
            ISyntaxNode node = GetNodeByPosition(control, position);
            int selectedIndex = -1;

            while (node != null)
            {
                for (int i = 0; i < control.Items.Count; i++)
                {
                    // Tags are compared by reference, so only the exact node objects placed in the
                    // list can match.
                    if (((ComboBoxItemData)control.Items[i]).Tag == node)
                    {
                        selectedIndex = i;
                        break;
                    }
                }

                if (selectedIndex >= 0)
                    break;

                node = node.Parent;
            }

            if (selectedIndex >= 0)
            {
                control.SelectedIndex = selectedIndex;
                control.Foreground = SystemColors.WindowTextBrush;
            }
            else
            {
                if (control.Items.Count > 0)
                    control.SelectedIndex = 0;
                control.Foreground = Brushes.Gray;
            }
        }

        private static ISyntaxNode GetNode(ISyntaxParser parser, Point position)
        {
            return parser.GetNodeAt(position);
        }

        /// <summary>
        /// Adds each direct LocalDefNode child of the VarListNode that FindNode returns for the
        /// given node. Other children are ignored, and nothing is added when FindNode returns null.
        /// </summary>
        private static void GetLocalVars(IList<ISyntaxNode> list, ISyntaxNode node)
        {
            ISyntaxNode n = node.FindNode(VarListNode);
            if (n != null)
            {
                if (n.HasChildren)
                {
                    foreach (ISyntaxNode nv in n.ChildList)
                    {
                        if (nv.NodeType == LocalDefNode)
                            list.Add(nv);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the entries of the method list. For a function node the search first moves into
        /// its indented body, so the list shows what is defined inside the function. Classes,
        /// lambdas, functions and local definitions are taken directly, and a class variable list
        /// contributes its local definitions.
        /// </summary>
        private static void GetNodeList(IList<ISyntaxNode> list, ISyntaxNode root)
        {
            if (root.NodeType == DefNode)
                root = root.FindNode(IndentBlockNode);

            // A function without an indented body yields null here and adds nothing.
            if (root != null)
            {
                if (root.HasChildren)
                {
                    foreach (ISyntaxNode node in root.ChildList)
                    {
                        switch (node.NodeType)
                        {
                            case ClassNode:
                            case LambdaNode:
                            case DefNode:
                                list.Add(node);
                                break;

                            case LocalDefNode:
                                list.Add(node);
                                break;

                            case ClassVarListNode:
                                GetLocalVars(list, node);
                                break;

                            case ClassFuncListNode:
                                // Impossible
                                break;

                            case FuncVarListNode:
                                // Impossible
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the root's direct children are examined, so nested classes and functions never
        /// reach the class list.
        /// </summary>
        private static void GetClassList(IList<ISyntaxNode> list, ISyntaxNode root)
        {
            if (root.HasChildren)
            {
                foreach (var node in root.ChildList)
                {
                    switch (node.NodeType)
                    {
                        case ClassNode:
                        case LambdaNode:
                        case DefNode:
                            list.Add(node);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike UpdateMethods, this starts from the node the parser reports at the position and
        /// walks up its parents until one is in the list. If none is, it selects index 0, the
        /// global entry.
        /// </summary>
        private static void UpdateClasses(
            ComboBox control,
            ISyntaxParser parser,
            Point position)
        {
            int selectedIndex = -1;

            ISyntaxNode node = GetNode(parser, position);

            while (node != null)
            {
                for (int i = 0; i < control.Items.Count; i++)
                {
                    if (((ComboBoxItemData)control.Items[i]).Tag == node)
                    {
                        selectedIndex = i;
                        break;
                    }
                }

                if (selectedIndex >= 0)
                    break;

                node = node.Parent;
            }

            if (selectedIndex >= 0)
            {
                control.SelectedIndex = selectedIndex;
                control.Foreground = SystemColors.WindowTextBrush;
            }
            else
            {
                if (control.Items.Count > 0)
                    control.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The items are rebuilt on every call. The global entry always sits at index 0, which is
        /// the fallback selection.
        /// </summary>
        public static void FillClasses(ComboBox comboBox, ISyntaxParser parser, Point position)
        {
            ObservableCollection<ComboBoxItemData> data = new ObservableCollection<ComboBoxItemData>();

            if (parser != null)
            {
                ISyntaxTree tree = parser.SyntaxTree;

                if (tree != null && tree.Root != null)
                {
                    IList<ISyntaxNode> list = new List<ISyntaxNode>();
                    list.Add((ISyntaxNode)new SyntaxNode(
                        Point.Empty, GlobalScope, GlobalNode));

                    GetClassList(list, tree.Root);

                    // Every collected node is cast to SyntaxNode, so the tree must supply
                    // SyntaxNode instances or the loop throws InvalidCastException.
                    foreach (SyntaxNode node in list)
                    {
                        ComboBoxItemData item = new ComboBoxItemData();

                        item.Tag = node;
                        item.Text = node.Name;
                        int image;
                        // The validity result is discarded and only the image index is kept. That
                        // index stays -1 for kinds IsValidNode does not know.
                        IsValidNode(node.NodeType, out image);
                        item.ImageIndex = image;
                        data.Add(item);
                    }

                    // ItemsSource is assigned before UpdateClasses because that method reads the
                    // entries through the Items collection.
                    comboBox.ItemsSource = data;

                    UpdateClasses(comboBox, parser, position);
                }
                else
                    comboBox.ItemsSource = null;
            }
            else
                comboBox.ItemsSource = null;
        }

        /// <summary>
        /// The member list depends on the class entry around the position, so classCombo must
        /// already be filled. When no entry encloses the position, the root's members are listed.
        /// </summary>
        public static void FillMethods(ComboBox comboBox, ISyntaxParser parser, Point position, ComboBox classCombo)
        {
            ObservableCollection<ComboBoxItemData> data = new ObservableCollection<ComboBoxItemData>();

            if (parser != null)
            {
                IList<ISyntaxNode> list = new List<ISyntaxNode>();
                ISyntaxTree tree = parser.SyntaxTree;

                if (tree != null && tree.Root != null)
                {
                    ISyntaxNode node = GetNodeByPosition(classCombo, position);
                    if (node != null)
                    {
                        GetNodeList(list, node);
                    }
                    else
                    {
                        GetNodeList(list, parser.SyntaxTree.Root);
                    }

                    foreach (SyntaxNode n in list)
                    {
                        ComboBoxItemData item = new ComboBoxItemData();

                        item.Tag = n;
                        item.Text = n.Name;
                        int image;
                        // Local definitions are not in IsValidNode's switch, so their entries get
                        // image index -1.
                        IsValidNode(n.NodeType, out image);
                        item.ImageIndex = image;
                        data.Add(item);
                    }

                    comboBox.ItemsSource = data;

                    UpdateMethods(comboBox, parser, position);
                }
                else
                    comboBox.ItemsSource = null;
            }
            else
                comboBox.ItemsSource = null;
        }

        public static ISyntaxNode GetNodeByPosition(ComboBox classComboBox, Point position)
        {
            ISyntaxNode result = null;

            foreach (ComboBoxItemData item in classComboBox.Items)
            {
                ISyntaxNode node = item?.Tag as ISyntaxNode;

                if (node != null && node.Name != GlobalScope)
                {
                    if (position.Y >= node.Position.Y)
                    {
                        if (position.Y <= node.Range.EndPoint.Y)
                            result = node;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only reselects among the existing entries. The entries themselves come from the last
        /// FillClasses call.
        /// </summary>
        public static void NavigateClasses(ComboBox comboBox, ISyntaxParser parser, Point position)
        {
            if (parser != null)
                UpdateClasses(comboBox, parser, position);
        }

        /// <summary>
        /// Rebuilds the method list instead of just reselecting, because its content depends on
        /// which class encloses the position.
        /// </summary>
        public static void NavigateMethods(
            ComboBox comboBox,
            ISyntaxParser parser,
            Point position,
            ComboBox classComboBox)
        {
            FillMethods(comboBox, parser, position, classComboBox);
        }

        /// <summary>
        /// Returns false and Point.Empty for anything that is not a syntax node, including null.
        /// </summary>
        public static bool GetPosition(object node, out Point point)
        {
            point = Point.Empty;

            if (node is ISyntaxNode)
            {
                point = ((ISyntaxNode)node).Position;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns Point.Empty when nothing is selected or the selected entry's tag is not a
        /// SyntaxNode.
        /// </summary>
        public static Point GetSelectedPosition(ComboBox comboBox)
        {
            ComboBoxItemData item = comboBox.SelectedItem as ComboBoxItemData;
            object tag = item?.Tag;
            SyntaxNode n = tag as SyntaxNode;

            if (n != null)
                return n.Position;

            return Point.Empty;
        }

        /// <summary>
        /// Uses only the first ParamListNode child and joins its ParamNameNode names with commas.
        /// Names a and b give (a, b), and a node without a parameter list gives ().
        /// </summary>
        private static string GetParamText(ISyntaxNode node)
        {
            string result = string.Empty;
            ISyntaxNode pnode = null;

            if (node.HasChildren)
            {
                foreach (ISyntaxNode cnode in node.ChildList)
                {
                    if (cnode.NodeType == ParamListNode)
                    {
                        pnode = cnode;
                        break;
                    }
                }
            }

            if (pnode != null && pnode.HasChildren)
            {
                foreach (ISyntaxNode cnode in pnode.ChildList)
                {
                    if (cnode.NodeType == ParamNameNode)
                    {
                        string ptext = cnode.Name;
                        result = result != string.Empty ?
                            result + ", " + ptext :
                            ptext;
                    }
                }
            }

            return "(" + result + ")";
        }

        private static bool IsParamNode(int nodeType)
        {
            return nodeType == DefNode;
        }

        /// <summary>
        /// A class gets a dotted path built from all its named ancestors, so class B nested in
        /// class A reads A.B; ancestors with empty names are skipped. A function gets its parameter
        /// text appended, and since that text is never empty, a function without parameters reads
        /// name(). Other kinds return the bare name, and null returns an empty string.
        /// </summary>
        public static string GetFormattedText(ISyntaxNode node)
        {
            string result = string.Empty;

            if (node != null)
            {
                if (node.NodeType == ClassNode)
                {
                    result = node.Name;
                    ISyntaxNode parent = node.Parent;
                    while (parent != null)
                    {
                        string ptext = parent.Name;
                        result = ptext != string.Empty ? 
                            string.Format("{0}.{1}", ptext, result) :
                            result;
                        parent = parent.Parent;
                    }
                }
                else
                {
                    string text = node.Name;
                    string paramText = IsParamNode(node.NodeType) ?
                        GetParamText(node) :
                        string.Empty;
                    result = paramText != string.Empty ? string.Format("{0}{1}", text, paramText) : text;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a node type to whether it is shown and which image index it uses. Unknown types
        /// return false with index -1. GlobalNode and IntNode both map to index 2.
        /// </summary>
        public static bool IsValidNode(int nodeType, out int index)
        {
            bool isValid = false;
            index = -1;
            switch (nodeType)
            {
                case ClassNode:
                    isValid = true;
                    index = ClassImage;
                    break;

                case FuncVarListNode:
                    isValid = true;
                    index = FieldImage;
                    break;

                case ClassFuncListNode:
                    isValid = true;
                    index = InterfaceImage;
                    break;

                case DefNode:
                    isValid = true;
                    index = MethodImage;
                    break;

                case GlobalNode:
                    isValid = true;
                    index = NameSpaceImage;
                    break;

                case LambdaNode:
                    isValid = true;
                    index = StructImage;
                    break;

                case FloatNode:
                    isValid = true;
                    index = DotImage;
                    break;

                case IntNode:
                    isValid = true;
                    index = NameSpaceImage;
                    break;

                default:
                    isValid = false;
                    index = -1;
                    break;
            }

            return isValid;
        }
    }
}
