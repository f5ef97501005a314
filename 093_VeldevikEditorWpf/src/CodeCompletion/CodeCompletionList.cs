using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Veldevik.Common.Wpf;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.Wpf
{
    /// <summary>
    /// An item of a completion list: the provider's row <see cref="Index"/>.
    /// </summary>
    public class CodeCompletionListItem : INotifyPropertyChanged
    {
        // GDI image lists (AlphaImageList) converted once to WPF image sources.
        private static readonly ConditionalWeakTable<AlphaImageList, IList<ImageSource>> convertedImages = new ConditionalWeakTable<AlphaImageList, IList<ImageSource>>();

        private Brush itemBorderBrush = Brushes.Transparent;

        public CodeCompletionListItem(ICodeCompletionProvider provider, int index)
        {
            Provider = provider;
            Index = index;
        }

        public ICodeCompletionProvider Provider { get; }

        public int Index { get; }

        public string DisplayText => Provider.GetColumnText(Index, 0);

        public string Description => Provider.GetDescription(Index);

        public int ImageIndex => Provider.GetImageIndex(Index);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The image of the row when the provider's Images hold WPF image sources or an <see cref="AlphaImageList"/>.</summary>
        public ImageSource Image => GetImages() is IList<ImageSource> images && ImageIndex >= 0 && ImageIndex < images.Count ? images[ImageIndex] : null;

        /// <summary>Brush of the border around the row (transparent: none).</summary>
        public Brush ItemBorderBrush
        {
            get => itemBorderBrush;
            set
            {
                itemBorderBrush = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemBorderBrush)));
            }
        }

        public CodeCompletionListItemToolTip ToolTip => string.IsNullOrEmpty(Description) ? null : new CodeCompletionListItemToolTip(this);

        public override string ToString() => DisplayText;

        private IList<ImageSource> GetImages()
        {
            if (Provider.Images is AlphaImageList alpha)
                return convertedImages.GetValue(alpha, x => x.Images.Select(i => ImageUtility.FromSystemDrawingImage(i)).ToList());
            return Provider.Images as IList<ImageSource>;
        }
    }

    /// <summary>
    /// The list box of a completion list.
    /// </summary>
    public class CodeCompletionListBox : ListBox
    {
        public CodeCompletionListBox()
        {
            MaxHeight = 16 * (EditConsts.MaxDropDownCount + 1);
            MinWidth = 150;
            MaxWidth = 500;
            Focusable = false;
            BorderThickness = new Thickness(0);
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding(nameof(CodeCompletionListItem.ItemBorderBrush)));
            var factory = new FrameworkElementFactory(typeof(StackPanel));
            factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding(nameof(CodeCompletionListItem.Image)));
            image.SetValue(WidthProperty, 16.0);
            image.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
            factory.AppendChild(image);
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(CodeCompletionListItem.DisplayText)));
            factory.AppendChild(text);
            factory.SetBinding(ToolTipProperty, new System.Windows.Data.Binding(nameof(CodeCompletionListItem.ToolTip)));
            border.AppendChild(factory);
            ItemTemplate = new DataTemplate { VisualTree = border };
        }
    }

    /// <summary>
    /// The list of a completion box: the provider's rows in a <see cref="CodeCompletionListBox"/>.
    /// </summary>
    public class CodeCompletionList : DockPanel
    {
        private ICodeCompletionProvider provider;

        public CodeCompletionList()
        {
            ListBox = new CodeCompletionListBox();
            FilterUI = new CodeCompletionBoxCategoryFilterUI(this);
            SetDock(FilterUI, Dock.Bottom);
            Children.Add(FilterUI);
            Children.Add(ListBox);
        }

        public CodeCompletionListBox ListBox { get; }

        public CodeCompletionBoxCategoryFilterUI FilterUI { get; }

        public ICodeCompletionProvider Provider
        {
            get
            {
                return provider;
            }

            set
            {
                provider = value;
                Fill();
            }
        }

        public int SelectedIndex
        {
            get { return ListBox.SelectedIndex; }
            set
            {
                ListBox.SelectedIndex = value;
                if (value >= 0 && value < ListBox.Items.Count)
                    ListBox.ScrollIntoView(ListBox.Items[value]);
            }
        }

        public string SelectedText => SelectedIndex >= 0 && SelectedIndex < ListBox.Items.Count ? ListBox.Items[SelectedIndex].ToString() : null;

        internal void Fill()
        {
            ListBox.Items.Clear();
            if (provider == null)
                return;
            var members = provider as IListMembers;
            for (int i = 0; i < provider.Count; i++)
            {
                if (members != null && !FilterUI.IsShown(members[i]))
                    continue;
                ListBox.Items.Add(new CodeCompletionListItem(provider, i));
            }

            FilterUI.Update(members);
        }
    }

    /// <summary>
    /// Check boxes under a completion list, one for each category of its members: unchecking one
    /// hides the members of that category.
    /// </summary>
    public class CodeCompletionBoxCategoryFilterUI : WrapPanel
    {
        private readonly CodeCompletionList owner;
        private readonly HashSet<string> hidden = new HashSet<string>();

        public CodeCompletionBoxCategoryFilterUI(CodeCompletionList owner)
        {
            this.owner = owner;
        }

        internal bool IsShown(IListMember member)
        {
            return member?.Category == null || !hidden.Contains(member.Category.Name);
        }

        internal void Update(IListMembers members)
        {
            Children.Clear();
            var categories = members == null ? new List<CodeCompletionCategory>() :
                Enumerable.Range(0, members.Count).Select(i => members[i].Category).Where(c => c != null)
                    .GroupBy(c => c.Name).Select(g => g.First()).ToList();
            if (categories.Count < 2)
                return;
            foreach (var category in categories)
            {
                var box = new CheckBox { Content = category.DisplayName ?? category.Name, IsChecked = !hidden.Contains(category.Name), Focusable = false, Margin = new Thickness(2) };
                string name = category.Name;
                box.Click += (s, e) =>
                {
                    if (box.IsChecked == true)
                        hidden.Remove(name);
                    else
                        hidden.Add(name);
                    owner.Fill();
                };
                Children.Add(box);
            }
        }
    }

    /// <summary>
    /// The tooltip of a completion list item: its description.
    /// </summary>
    public class CodeCompletionListItemToolTip : ToolTip
    {
        public CodeCompletionListItemToolTip(CodeCompletionListItem item)
        {
            Content = new CodeCompletionListItemToolTipControl(item);
        }
    }

    public class CodeCompletionListItemToolTipControl : TextBlock
    {
        public CodeCompletionListItemToolTipControl(CodeCompletionListItem item)
        {
            MaxWidth = 500;
            TextWrapping = TextWrapping.Wrap;
            Text = CodeCompletionWindowBase.StripHtml(item.Description, item.Provider.UseHtmlFormatting);
        }
    }
}
