/*
 * A combo box for typing debugger expressions that fills its dropdown with code-completion
 * symbols, each drawn by an owner-draw painter with an icon picked by symbol kind. Icons come from
 * two static image sets, one normal and one dark, shared by all instances and loaded from embedded
 * resources the first time Initialize or GetImage runs. SetItems rebuilds the whole list on each
 * call, and the current text decides what value each item inserts.
 */
using System;
using System.Collections.Generic;
using MitaVo;

using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using DR = Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion.SymbolKind;
using D = Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion.Symbol;
using Image = Veldevik.Drawing.Image;
using MitaVo.Extensions;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// It's a child for <see cref="ComboBox"/>, which provides additional features for debugger
    /// expression input scenarios.
    /// </summary>
    public class ExpressionComboBox : ComboBox, IExpressionComboBox
    {
        /// <summary>
        /// Shared by every instance; null until LoadImages first runs, and every later load call
        /// returns at once.
        /// </summary>
        private static EnumImages<DR> images; // normal ones;
        private static EnumImages<DR> darkImages; // for dark mode drawing;

        /// <summary>
        /// Chains to the parameterless constructor, so Initialize has already configured drawing
        /// and images before the control is attached to its parent.
        /// </summary>
        public ExpressionComboBox(Control parent)
            : this()
        {
            Parent = parent;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the painter exists when
        /// Initialize assigns it as ItemPainter.
        /// </summary>
        private IComboBoxItemPainter painter = new DefaultItemPainter();

        public ExpressionComboBox()
        {
            Initialize();
        }

        /// <summary>
        /// Both sets are loaded whatever isDark is, so either can be served; after the first call
        /// each loader only checks its field and returns.
        /// </summary>
        public static Image GetImage(DR kind, bool isSmall, bool isDark)
        {
            LoadImages();
            LoadDarkImages();
            if (!isDark)
                return images.GetImage(kind, isSmall);
            else
                return darkImages.GetImage(kind, isSmall);
        }

        public void SetItems(IEnumerable<D> items)
        {
            // EndUpdate sits in finally, so updating resumes even if enumerating items or looking
            // up an image throws.
            BeginUpdate();

            try
            {
                var comboItems = Items;
                comboItems.Clear();
                // Small icons are used unless the display suggests large ones.
                bool suggestSmall = !Display.SuggestedLargeImages;
                foreach (D item in items)
                {
                    // If the text ends with a dot, the value is the text plus the symbol name, so
                    // picking an item completes a member access: with text "obj." and symbol
                    // "Count" the value is "obj.Count" while the list shows "Count". Otherwise the
                    // value is just the name. The documentation travels as the item's user object.
                    var cbItem = new ListControlItem(
                        value: !string.IsNullOrEmpty(Text) && Text.EndsWith(".") ? Text + item.Name : item.Name,
                        userObject: item.Documentation)

                    {
                        DisplayText = item.Name,
                        Image = GetImage(item.Kind, suggestSmall, IsDarkBackground),
                    };
                    comboItems.Add(cbItem);
                }
            }
            finally
            {
                EndUpdate();
            }

            // Runs after EndUpdate, so the refilled list starts with nothing selected.
            SelectedIndex = -1;
        }

        protected virtual void Initialize()
        {
            // Sets up owner drawing of items and their backgrounds through the painter, then makes
            // sure both image sets are loaded.
            OwnerDrawItemDefaults.SelectionUnderImage = false;
            ItemPainter = painter;
            OwnerDrawItem = true;
            OwnerDrawItemBackground = true;
            LoadImages();
            LoadDarkImages();
        }

        /// <summary>
        /// Runs its body once. Each symbol kind is mapped to a base resource name, the names are
        /// formatted into a high-DPI "_HighDpi.png" variant and a normal ".png" variant, and both
        /// variants are loaded from this assembly. Names have to be set and assigned before
        /// formatting, and formatted before loading.
        /// </summary>
        private static void LoadImages()
        {
            if (images != null)
                return;
            images = new EnumImages<DR>();
            string format = "Resources.CodeComletionSymbols.";
            images.SetImageName(DR.Namespace, $"{format}NamespaceAlpha", true);
            images.SetImageName(DR.Struct, $"{format}StructAlpha", true);
            images.SetImageName(DR.Field, $"{format}FieldAlpha", true);
            images.SetImageName(DR.Constant, $"{format}ConstantAlpha", true);
            images.SetImageName(DR.Class, $"{format}ClassAlpha", true);
            images.SetImageName(DR.Delegate, $"{format}DelegateAlpha", true);
            images.SetImageName(DR.Event, $"{format}EventAlpha", true);
            images.SetImageName(DR.GenericParameter, $"{format}GenericParameterAlpha", true);
            images.SetImageName(DR.Interface, $"{format}InterfaceAlpha", true);
            images.SetImageName(DR.Keyword, $"{format}KeywordAlpha", true);
            images.SetImageName(DR.LocalOrParameter, $"{format}LocalOrParameterAlpha", true);
            images.SetImageName(DR.Method, $"{format}MethodAlpha", true);
            images.SetImageName(DR.Property, $"{format}PropertyAlpha", true);
            images.AssignImageNames(true);

            images.FormatImageNames("{0}_HighDpi.png", isHighDpi: true);
            images.FormatImageNames("{0}.png");

            images.LoadImagesFromResource(typeof(ExpressionComboBox).Assembly, isHighDpi: true);
            images.LoadImagesFromResource(typeof(ExpressionComboBox).Assembly);
        }

        /// <summary>
        /// Same steps as LoadImages, but with "_Dark" base names, filling the set that GetImage
        /// uses for dark backgrounds.
        /// </summary>
        private static void LoadDarkImages()
        {
            if (darkImages != null)
                return;
            darkImages = new EnumImages<DR>();
            string format = "Resources.CodeComletionSymbols.";
            darkImages.SetImageName(DR.Namespace, $"{format}NamespaceAlpha_Dark", true);
            darkImages.SetImageName(DR.Struct, $"{format}StructAlpha_Dark", true);
            darkImages.SetImageName(DR.Field, $"{format}FieldAlpha_Dark", true);
            darkImages.SetImageName(DR.Constant, $"{format}ConstantAlpha_Dark", true);
            darkImages.SetImageName(DR.Class, $"{format}ClassAlpha_Dark", true);
            darkImages.SetImageName(DR.Delegate, $"{format}DelegateAlpha_Dark", true);
            darkImages.SetImageName(DR.Event, $"{format}EventAlpha_Dark", true);
            darkImages.SetImageName(DR.GenericParameter, $"{format}GenericParameterAlpha_Dark", true);
            darkImages.SetImageName(DR.Interface, $"{format}InterfaceAlpha_Dark", true);
            darkImages.SetImageName(DR.Keyword, $"{format}KeywordAlpha_Dark", true);
            darkImages.SetImageName(DR.LocalOrParameter, $"{format}LocalOrParameterAlpha_Dark", true);
            darkImages.SetImageName(DR.Method, $"{format}MethodAlpha_Dark", true);
            darkImages.SetImageName(DR.Property, $"{format}PropertyAlpha_Dark", true);
            darkImages.AssignImageNames(true);

            darkImages.FormatImageNames("{0}_HighDpi.png", isHighDpi: true);
            darkImages.FormatImageNames("{0}.png");

            darkImages.LoadImagesFromResource(typeof(ExpressionComboBox).Assembly, isHighDpi: true);
            darkImages.LoadImagesFromResource(typeof(ExpressionComboBox).Assembly);
        }
    }
}
