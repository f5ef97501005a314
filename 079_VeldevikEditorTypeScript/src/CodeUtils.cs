/*
 * Drives two owner-drawn drop-downs for a file: one of top-level navigation items, and one of the
 * members of the item chosen in it. Items come from a V8Parser, and the caret Point is converted
 * to an absolute offset and back. The class list must be filled first, since the member list looks
 * up the containing item in it. Whenever a list is filled or resynced, the last item whose span
 * contains the caret is selected, and the list's text turns gray when none does. IsValidKind maps
 * element kind strings to icon indexes shared with CodeExplorer, and GetFormattedText builds each
 * label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using Veldevik.Common;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Common.TypeScript.Compiler;

namespace Veldevik.Editor.TypeScript
{
    public class CodeUtils
    {
        

        /// <summary>
        /// Size of the image (width and height) to draw in combo boxes used for drilldowns.
        /// </summary>
        private static readonly int ImageSize = (int)DisplayScaling.AutoScale(16);

        /// <summary>
        /// Indexes into the ImageList handed to DrawItem; only indexes above NameSpaceImage are
        /// shifted by ImageDelta when drawn.
        /// </summary>
        private static readonly int NameSpaceImage = 2;
        private static readonly int ClassImage = 3;
        private static readonly int EnumImage = 6;
        private static readonly int EnumMemberImage = 4;
        private static readonly int InterfaceImage = 9;
        private static readonly int MethodImage = 10;
        private static readonly int PropImage = 11;

        /// <summary>
        /// Same offset as CodeExplorer.ImageDelta, so a method's 10 is drawn from index 40.
        /// </summary>
        private static readonly int ImageDelta = 30;

        public static async Task FillClassesAsync(
            ComboBox comboBox, 
            object document, 
            Point position,
            V8Parser? parser)
        {
            comboBox.BeginUpdate();
            try
            {
                comboBox.Items.Clear();
                if (parser is not null)
                {
                    // A document that is not a string leaves fileName null here.
                    string? fileName = document as string;
                    if (fileName is not null && !string.IsNullOrEmpty(fileName) && parser.HasDocument(fileName))
                    {
                        // Items are added in the order the parser returns them, and that order
                        // decides which item wins when several contain the caret.
                        IEnumerable<NavigationBarItem> items = await parser.GetNavigationBarItemsAsync(fileName);
                        foreach (NavigationBarItem item in items)
                            comboBox.Items.Add(item);

                        int absolutePosition = parser.GetPositionOfLineAndCharacter(fileName, position);
                        TrySetSelectedSymbolComboBoxItemFromPosition(comboBox, parser, fileName, absolutePosition);
                    }
                }
            }
            finally
            {
                comboBox.EndUpdate();
            }
        }

        public static void FillMethods(
            ComboBox comboBox, 
            object document, 
            Point position,
            ComboBox classCombo,
            V8Parser? parser)
        {
            comboBox.BeginUpdate();
            try
            {
                comboBox.Items.Clear();
                if (parser is not null)
                {
                    string? fileName = document as string;
                    if (fileName is not null && !string.IsNullOrEmpty(fileName) && parser.HasDocument(fileName))
                    {
                        int absolutePositionOfMethods = 
                            parser.GetPositionOfLineAndCharacter(fileName, position);
                        // Searching the class list by position rather than taking its selection
                        // lets the member list follow the caret even before the class combo has
                        // been resynced.
                        NavigationBarItem? classItemThatContainsMethods = 
                            TryFindClassItemAtPosition(classCombo, absolutePositionOfMethods);

                        // Falls back to the class combo's current selection, which
                        // TrySetSelectedSymbolComboBoxItemFromPosition sets to its first item when
                        // the caret is in no item.
                        classItemThatContainsMethods ??=
                            classCombo.SelectedItem as NavigationBarItem;

                        if (classItemThatContainsMethods is not null)
                        {
                            // Only the direct children of the chosen item are listed; deeper
                            // members do not appear.
                            NavigationBarItem[]? items = classItemThatContainsMethods.ChildItems;
                            foreach (NavigationBarItem item in items)
                                comboBox.Items.Add(item);
                        }

                        // Uses the same absolute offset as the class lookup, so both combos are
                        // matched against one caret position.
                        TrySetSelectedSymbolComboBoxItemFromPosition(comboBox, parser, fileName, absolutePositionOfMethods);
                    }
                }
            }
            finally
            {
                comboBox.EndUpdate();
            }
        }

        public static void NavigateClasses(
            ComboBox comboBox,
            object document, 
            Point position,
            V8Parser? parser)
        {
            comboBox.BeginUpdate();
            try
            {
                // Unlike FillClassesAsync this keeps the existing items and only moves the
                // selection, so the list must already have been filled for the current file.
                if (parser is not null)
                {
                    string? fileName = document as string;
                    if (fileName is not null && !string.IsNullOrEmpty(fileName) && parser.HasDocument(fileName))
                    {
                        int absolutePosition = parser.GetPositionOfLineAndCharacter(fileName, position);
                        TrySetSelectedSymbolComboBoxItemFromPosition(comboBox, parser, fileName, absolutePosition);
                    }
                }
            }
            finally
            {
                comboBox.EndUpdate();
            }
        }

        public static void NavigateMethods(
            ComboBox comboBox,
            object document,
            Point position,
            ComboBox classComboBox,
            V8Parser? parser)
        {
            // Members depend on which class holds the caret, so they are rebuilt rather than only
            // reselected.
            FillMethods(comboBox, document, position, classComboBox, parser);
        }

        public static void DrawItem(ComboBox comboBox, DrawItemEventArgs e, ImageList images)
        {
            // Skips the -1 index Windows Forms passes when there is no item to draw.
            if (e.Index < 0 || e.Index >= comboBox.Items.Count)
                return;
            e.DrawBackground();
            bool isDisabled = (e.State & DrawItemState.Disabled) != 0;
            // The focus rectangle is drawn only when the item has focus and focus cues are not
            // suppressed.
            bool hasFocus = (e.State & DrawItemState.Focus) != 0 &&
                (e.State & DrawItemState.NoFocusRect) == 0;
            bool selected = (e.State & DrawItemState.Selected) != 0;
            if (hasFocus)
                e.DrawFocusRectangle();
            Brush? drawBrush;
            using Brush textBrush = new SolidBrush(comboBox.ForeColor);
            object item = comboBox.Items[e.Index];
            string formattedText = string.Empty;
            NavigationBarItem? itemx = item as NavigationBarItem;
            if (itemx is not null)
                formattedText = GetFormattedText(itemx);
            // For an item 200 pixels wide at left 0 with ImageSize 16, the icon covers x 0 to 15
            // and the text starts at 17 with width 183.
            Rectangle imgRect = new (e.Bounds.Left, e.Bounds.Top,
                Math.Min(e.Bounds.Width, ImageSize), e.Bounds.Height);
            Rectangle textRect = new (imgRect.Right + 1, e.Bounds.Top,
                e.Bounds.Width - imgRect.Right - 1, e.Bounds.Height);

            // Unrecognised kinds such as "var" give -1 and are drawn without an icon.
            CodeUtils.IsValidKind(itemx!.Kind, out int index);
            // Same shift as CodeExplorer.ScopeImageIndex: a class's 3 becomes 33, and the
            // namespace's 2 stays 2.
            if (index > NameSpaceImage)
                index += ImageDelta;
            // An index beyond the list's images is skipped, so a short ImageList shows text only.
            if (index >= 0 && index < images.Images.Count)
                e.Graphics.DrawImage(images.Images[index], imgRect);
            // A disabled state or grayed item takes precedence over selection. Selected text
            // otherwise uses the highlight colour, and everything else uses the combo's ForeColor,
            // which turns gray when the caret is in no item.
            if (isDisabled || (itemx is not null && itemx.Grayed))
            {
                drawBrush = Brushes.Gray;
            }
            else if (selected)
            {
                drawBrush = SystemBrushes.HighlightText;
            }
            else
            {
                drawBrush = textBrush;
            }
            e.Graphics.DrawString(formattedText, comboBox.Font, drawBrush, textRect);
        }

        public static string GetFormattedText(NavigationBarItem item)
        {
            string text = string.Empty;
            if (item is not null)
            {
                // Kinds missing from this switch give an empty label.
                switch (item.Kind.Value)
                {
                    case "script":
                        // The whole-file item shows "<global>" whatever its Text.
                        text = "<global>";
                        break;
                    case "enum member":
                        // Enum members show just their name, without a kind prefix.
                        text = item.Text;
                        break;
                    case "class":
                    case "local class":
                    case "interface":
                    case "enum":
                    case "var":
                    case "property":
                    case "function":
                    case "local function":
                    case "method":
                    case "constructor":
                        text = item.Text;
                        if (!string.IsNullOrEmpty(text))
                            text = item.Kind.Value + " " + text;
                        break;
                }
            }

            return text;
        }

        public static Point GetSelectedPosition(ComboBox comboBox, object document, V8Parser? parser)
        {
            if (parser is not null)
            {
                NavigationBarItem? item = comboBox.SelectedItem as NavigationBarItem;
                string? fileName = document as string;
                if (fileName is not null && !string.IsNullOrEmpty(fileName) && parser.HasDocument(fileName) && item is not null
                    && item.Spans.Length > 0)
                {
                    // Only the first span is used; the returned Point is the line and character of
                    // its start.
                    return parser.GetLineAndCharacterOfPosition(fileName, item.Spans[0].Start);
                }
            }

            // Returned when there is no parser, no known file, no NavigationBarItem selected or no
            // span.
            return Point.Empty;
        }

        public static bool GetPosition(object item, object document, out Point point, V8Parser? parser)
        {
            point = Point.Empty;
            if (parser is not null)
            {
                string? fileName = document as string;
                if (fileName is not null && !string.IsNullOrEmpty(fileName) && parser.HasDocument(fileName))
                {
                    // Drop-down entries are NavigationBarItems and explorer tree tags are
                    // NavigationTrees, so one method serves both, with the bar item checked first.
                    NavigationBarItem? bItem = item as NavigationBarItem;
                    if (bItem is not null && bItem.Spans.Length > 0)
                    {
                        point = parser.GetLineAndCharacterOfPosition(fileName, bItem.Spans[0].Start);
                        return true;
                    }

                    NavigationTree? tItem = item as NavigationTree;
                    if (tItem is not null && tItem.Spans.Length > 0)
                    {
                        point = parser.GetLineAndCharacterOfPosition(fileName, tItem.Spans[0].Start);
                        return true;
                    }
                }
            }

            return false;
        }

        public static string? FormatText(object item)
        {
            NavigationBarItem? barItem = item as NavigationBarItem;
            if (barItem is null)
                return null;
            return GetFormattedText(barItem);
        }

        public static bool SelectItem(ComboBox comboBox, object document, out Point position, V8Parser? parser)
        {
            position = Point.Empty;
            if (parser is not null)
            {
                string? fileName = document as string;
                object? item = comboBox.SelectedItem;
                if (fileName is not null && !string.IsNullOrEmpty(fileName) && parser.HasDocument(fileName))
                {
                    NavigationBarItem? bItem = item as NavigationBarItem;
                    if (bItem is not null && bItem.Spans.Length > 0)
                    {
                        position = parser.GetLineAndCharacterOfPosition(fileName, bItem.Spans[0].Start);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false with imageIndex -1 for any other kind; CodeExplorer then builds no node
        /// for it and DrawItem draws no icon.
        /// </summary>
        public static bool IsValidKind(ScriptElementKind kind, out int imageIndex)
        {
            bool valid = false;
            switch (kind.Value)
            {
                // The string switch is an exact, case-sensitive comparison, so only kinds spelled
                // exactly as in these cases match.
                case "script":
                    valid = true;
                    imageIndex = NameSpaceImage;
                    break;
                case "class":
                case "local class":
                    valid = true;
                    imageIndex = ClassImage;
                    break;
                case "interface":
                    valid = true;
                    imageIndex = InterfaceImage;
                    break;
                case "enum":
                    valid = true;
                    imageIndex = EnumImage;
                    break;
                case "enum member":
                    valid = true;
                    imageIndex = EnumMemberImage;
                    break;

                // All callable kinds share one icon.
                case "function":
                case "local function":
                case "method":
                case "constructor":
                    valid = true;
                    imageIndex = MethodImage;
                    break;
                case "property":
                    valid = true;
                    imageIndex = PropImage;
                    break;

                default:
                    valid = false;
                    imageIndex = -1;
                    break;
            }
            return valid;
        }

        private static NavigationBarItem? TryFindClassItemAtPosition(ComboBox classComboBox, int absolutePosition)
        {
            // Every item in the class combo must be a NavigationBarItem, or Cast throws. When
            // several items contain the position, the last in list order is taken, the same rule
            // as the backward scan in TrySetSelectedSymbolComboBoxItemFromPosition.
            return classComboBox.Items.Cast<NavigationBarItem>().LastOrDefault(x => x.ContainsPosition(absolutePosition));
        }

        private static bool TrySetSelectedSymbolComboBoxItemFromPosition(ComboBox comboBox, V8Parser? parser, string fileName, int absolutePosition)
        {
            int comboIndex = -1;
            // Scanning from the end makes the last containing item win: if a class and an item
            // listed after it both contain the offset, the later one is selected.
            for (int i = comboBox.Items.Count - 1; i >= 0; i--)
            {
                NavigationBarItem item = (NavigationBarItem)comboBox.Items[i];
                if (item.ContainsPosition(absolutePosition))
                {
                    comboIndex = i;
                    break;
                }
            }

            if (comboIndex >= 0)
            {
                // Setting SelectedIndex raises the combo's SelectedIndexChanged, so its handlers
                // also run during a fill, not only on a user's choice.
                comboBox.SelectedIndex = comboIndex;
                comboBox.ForeColor = SystemColors.WindowText;
            }
            else
            {
                if (comboBox.Items.Count > 0)
                    comboBox.SelectedIndex = 0;
                // With no match the first item is still selected, and the gray ForeColor is what
                // DrawItem uses to paint the text of ordinary items.
                comboBox.ForeColor = Color.Gray;
            }
            return comboIndex >= 0;
        }
    }
}
