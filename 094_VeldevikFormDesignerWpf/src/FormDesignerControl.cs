using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xaml;
using System.Xaml.Schema;
using System.Xml.Linq;
using Veldevik.Common;
using Veldevik.Common.License;
using Veldevik.FormDesigner.Wpf.License;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// The WPF form designer: loads the XAML of <see cref="Source"/> into a tree of <see cref="DesignItem"/>s,
    /// shows the form it describes on the design surface (click selects, double-click adds the default event's
    /// handler to the code-behind through the language's <see cref="IEventHandlerService"/>), and writes the
    /// XAML back on <see cref="Save"/>.
    /// </summary>
    [LicenseProvider(typeof(FormDesignerWpfLicenseProvider))]
    public class FormDesignerControl : UserControl
    {
        static readonly XamlSchemaContext SchemaContext = System.Windows.Markup.XamlReader.GetWpfSchemaContext();

        const string ViewNamePrefix = "__designItem";

        readonly Border surface;
        readonly Canvas adornerLayer;
        readonly Rectangle selectionFrame;
        readonly Dictionary<object, DesignItem> itemsByView = new Dictionary<object, DesignItem>(ReferenceEqualityComparer.Instance);

        IFormDesignerDataSource source;
        XDocument document;
        DesignItem rootItem;
        DesignItem selectedItem;
        IEventHandlerService eventHandlerService;

        public FormDesignerControl()
        {
            // License validation runs first: without a licence nothing of the designer is created.
            ComponentLicenseManager.ValidateLicense(typeof(FormDesignerControl), this);

            surface = new Border { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(8) };
            selectionFrame = new Rectangle { Stroke = Brushes.DodgerBlue, StrokeThickness = 2, Visibility = Visibility.Collapsed };
            adornerLayer = new Canvas { IsHitTestVisible = false };
            adornerLayer.Children.Add(selectionFrame);

            var host = new Grid { Background = SystemColors.ControlBrush };
            host.Children.Add(surface);
            host.Children.Add(adornerLayer);
            host.PreviewMouseLeftButtonDown += Surface_PreviewMouseLeftButtonDown;
            Content = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = host
            };
        }

        /// <summary>
        /// Occurs when the selected item changes.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Occurs when the tree of items is built anew (load, add).
        /// </summary>
        public event EventHandler ItemsChanged;

        /// <summary>
        /// Occurs when the designed XAML has been changed.
        /// </summary>
        public event EventHandler DesignedContentChanged;

        /// <summary>
        /// Occurs when the designer asks the host to show a method of the code-behind (after an event handler
        /// was created).
        /// </summary>
        public event EventHandler<NavigateToUserMethodRequestedEventArgs> NavigateToUserMethodRequested;

        /// <summary>
        /// The form's XAML and code-behind; setting it loads the XAML.
        /// </summary>
        public IFormDesignerDataSource Source
        {
            get => source;
            set
            {
                source = value;
                eventHandlerService = null;
                Reload();
            }
        }

        /// <summary>
        /// The language of the code-behind: the source's, or detected from the code-behind file name.
        /// </summary>
        public Language UserCodeLanguage =>
            source == null ? null : source.UserCodeLanguage ?? FormFilesUtility.DetectLanguageFromFileName(source.UserCodeFileName);

        /// <summary>
        /// The language's event handler service for the code-behind (created on first use).
        /// </summary>
        public IEventHandlerService EventHandlerService =>
            eventHandlerService ?? (eventHandlerService = source == null ? null : LanguageServices.CreateEventHanderService(UserCodeLanguage, this));

        public DesignItem RootItem => rootItem;

        /// <summary>
        /// All items, the root first, in document order.
        /// </summary>
        public IEnumerable<DesignItem> Items => rootItem == null ? Enumerable.Empty<DesignItem>() : Flatten(rootItem);

        public DesignItem SelectedItem
        {
            get => selectedItem;
            set
            {
                if (selectedItem == value)
                    return;
                selectedItem = value;
                UpdateSelectionFrame();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True when the XAML has changed since it was loaded or saved.
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// Why the design surface could not show the form (the XAML reader's message); null when it shows it.
        /// </summary>
        public string ViewError { get; private set; }

        /// <summary>
        /// The designed XAML as it stands.
        /// </summary>
        public string XamlText => document == null ? string.Empty :
            string.Concat((document.Declaration == null ? string.Empty : document.Declaration + Environment.NewLine),
                string.Concat(document.Nodes().Select(x => x.ToString(SaveOptions.DisableFormatting))));

        /// <summary>
        /// Loads the XAML of <see cref="Source"/> anew; changes not saved are lost.
        /// </summary>
        public void Reload()
        {
            document = null;
            selectedItem = null;
            IsModified = false;
            if (source != null)
            {
                using (var stream = source.OpenXamlStream(StreamAccessMode.Read))
                    document = XDocument.Load(stream, LoadOptions.PreserveWhitespace);
            }

            RebuildItems(null);
        }

        /// <summary>
        /// Writes the designed XAML into <see cref="Source"/>.
        /// </summary>
        public void Save()
        {
            Check.NonNull(source, nameof(Source));
            using (var stream = source.OpenXamlStream(StreamAccessMode.Write))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                writer.Write(XamlText);
            IsModified = false;
        }

        /// <summary>
        /// Adds a new element of the type (named "button1", "textBox2" ...) to the selected panel or empty content
        /// control (else to the first panel of the form) and selects it; null when the form has no place for it.
        /// </summary>
        public DesignItem AddItem(Type type)
        {
            Check.NonNull(type, nameof(type));
            if (rootItem == null)
                return null;

            var container = FindContainer(selectedItem ?? rootItem) ??
                Items.FirstOrDefault(x => x.ComponentType != null && typeof(Panel).IsAssignableFrom(x.ComponentType));
            if (container == null)
                return null;

            // The type's XAML namespace that the document declares (the WPF presentation namespace for the
            // standard controls), so the new element takes the document's prefix.
            var xamlNamespaces = SchemaContext.GetXamlType(type).GetXamlNamespaces();
            var declared = new HashSet<string>(document.Root.Attributes().Where(x => x.IsNamespaceDeclaration).Select(x => x.Value));
            var xmlNamespace = xamlNamespaces.FirstOrDefault(declared.Contains) ?? xamlNamespaces.FirstOrDefault() ?? string.Empty;
            var name = CreateUniqueName(type);
            var element = new XElement(XName.Get(type.Name, xmlNamespace), new XAttribute(XName.Get("Name", DesignItem.XamlNamespace), name));
            if (typeof(ContentControl).IsAssignableFrom(type))
                element.SetAttributeValue("Content", name);
            container.Element.Add(element);

            OnDesignedContentChanged(true, element);
            return selectedItem;
        }

        internal void OnDesignedContentChanged(bool structureChanged, XElement elementToSelect = null)
        {
            IsModified = true;
            if (structureChanged)
            {
                RebuildItems(elementToSelect ?? selectedItem?.Element);
            }
            else
            {
                BuildView();
                UpdateSelectionFrame();
            }

            DesignedContentChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnNavigateToUserMethodRequested(NavigateToUserMethodRequestedEventArgs e)
        {
            NavigateToUserMethodRequested?.Invoke(this, e);
        }

        void RebuildItems(XElement elementToSelect)
        {
            rootItem = document?.Root == null ? null : CreateItem(document.Root, null);
            BuildView();
            selectedItem = elementToSelect == null ? null : Items.FirstOrDefault(x => x.Element == elementToSelect);
            UpdateSelectionFrame();
            ItemsChanged?.Invoke(this, EventArgs.Empty);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        DesignItem CreateItem(XElement element, DesignItem parent)
        {
            var item = new DesignItem(this, element, ResolveType(element.Name), parent);
            foreach (var child in ItemElements(element))
                item.Children.Add(CreateItem(child, item));
            return item;
        }

        /// <summary>
        /// Object elements below an element: property elements ("Grid.RowDefinitions") and x: directives are not items.
        /// </summary>
        static IEnumerable<XElement> ItemElements(XElement element)
        {
            return element.Elements().Where(x => !x.Name.LocalName.Contains('.') && x.Name.NamespaceName != DesignItem.XamlNamespace);
        }

        static IEnumerable<XElement> FlattenElements(XElement element)
        {
            return new[] { element }.Concat(ItemElements(element).SelectMany(FlattenElements));
        }

        static IEnumerable<DesignItem> Flatten(DesignItem item)
        {
            return new[] { item }.Concat(item.Children.SelectMany(Flatten));
        }

        static Type ResolveType(XName name)
        {
            try
            {
                return SchemaContext.GetXamlType(new XamlTypeName(name.NamespaceName, name.LocalName))?.UnderlyingType;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the live form from a copy of the XAML that the XAML reader takes as loose XAML: no x:Class and
        /// no event handlers (the code-behind is not compiled), and a name on every element so that each view
        /// is found again for its item.
        /// </summary>
        void BuildView()
        {
            ViewError = null;
            surface.Child = null;
            itemsByView.Clear();
            if (rootItem == null)
                return;

            var items = Flatten(rootItem).ToList();
            var copy = new XElement(document.Root);
            var elements = FlattenElements(copy).ToList();
            var names = new string[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                items[i].View = null;
                names[i] = PrepareForView(items[i], elements[i], i);
            }

            try
            {
                var root = System.Windows.Markup.XamlReader.Parse(copy.ToString(SaveOptions.DisableFormatting));
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].View = i == 0 ? root : FindName(root, names[i]);
                    if (items[i].View != null)
                        itemsByView[items[i].View] = items[i];
                }

                surface.Child = CreateDisplay(root);
                if (surface.Child != root)
                    itemsByView[surface.Child] = rootItem;
            }
            catch (Exception ex)
            {
                ViewError = ex.Message;
                surface.Child = new TextBlock { Text = ex.Message, Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 };
            }
        }

        string PrepareForView(DesignItem item, XElement element, int index)
        {
            foreach (var directive in new[] { "Class", "Subclass", "ClassModifier", "FieldModifier" })
                element.Attribute(XName.Get(directive, DesignItem.XamlNamespace))?.Remove();

            foreach (var attribute in element.Attributes().Where(x => x.Name.Namespace == XNamespace.None && IsEvent(element, x.Name.LocalName, item.ComponentType)).ToList())
                attribute.Remove();

            if (!string.IsNullOrEmpty(item.Name))
                return item.Name;

            if (item.ComponentType == null ||
                !(typeof(FrameworkElement).IsAssignableFrom(item.ComponentType) || typeof(FrameworkContentElement).IsAssignableFrom(item.ComponentType)))
                return null;

            var name = ViewNamePrefix + index.ToString(System.Globalization.CultureInfo.InvariantCulture);
            element.SetAttributeValue(XName.Get("Name", DesignItem.XamlNamespace), name);
            return name;
        }

        /// <summary>
        /// "Click" of a button, or an attached routed event ("Button.Click" on a panel).
        /// </summary>
        static bool IsEvent(XElement element, string attributeName, Type componentType)
        {
            int dot = attributeName.IndexOf('.');
            if (dot < 0)
                return componentType?.GetEvent(attributeName) != null;

            var ownerType = ResolveType(XName.Get(attributeName.Substring(0, dot), element.Name.NamespaceName));
            var field = ownerType?.GetField(attributeName.Substring(dot + 1) + "Event");
            return field != null && field.IsStatic && field.FieldType == typeof(RoutedEvent);
        }

        static object FindName(object root, string name)
        {
            if (name == null)
                return null;
            if (root is FrameworkElement element)
                return element.FindName(name);
            if (root is FrameworkContentElement contentElement)
                return contentElement.FindName(name);
            return null;
        }

        /// <summary>
        /// A window or page can't be a child element: its content is shown in a frame of its size and background.
        /// </summary>
        static UIElement CreateDisplay(object root)
        {
            if (root is Window window)
            {
                var content = window.Content;
                window.Content = null;
                var frame = CreateFrame(content, window.Width, window.Height, window.Background, window.Resources);
                window.Close();
                return frame;
            }

            if (root is Page page)
            {
                var content = page.Content;
                page.Content = null;
                return CreateFrame(content, page.Width, page.Height, page.Background, page.Resources);
            }

            return root as UIElement ?? new TextBlock { Text = Convert.ToString(root) };
        }

        static Border CreateFrame(object content, double width, double height, Brush background, ResourceDictionary resources)
        {
            return new Border
            {
                Width = width,
                Height = height,
                Background = background ?? SystemColors.WindowBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                Resources = resources,
                Child = content as UIElement ?? new ContentPresenter { Content = content }
            };
        }

        void UpdateSelectionFrame()
        {
            selectionFrame.Visibility = Visibility.Collapsed;
            if (selectedItem != null)
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(PlaceSelectionFrame));
        }

        void PlaceSelectionFrame()
        {
            var element = (selectedItem == rootItem ? surface.Child : selectedItem?.View) as FrameworkElement;
            if (element == null || !element.IsVisible)
                return;

            try
            {
                var bounds = element.TransformToVisual(adornerLayer).TransformBounds(new Rect(element.RenderSize));
                Canvas.SetLeft(selectionFrame, bounds.Left);
                Canvas.SetTop(selectionFrame, bounds.Top);
                selectionFrame.Width = bounds.Width;
                selectionFrame.Height = bounds.Height;
                selectionFrame.Visibility = Visibility.Visible;
            }
            catch (InvalidOperationException)
            {
                // Not in the surface's visual tree (yet).
            }
        }

        /// <summary>
        /// Designed controls don't take the mouse: a click selects the item under it, a double click adds the
        /// handler of its default event to the code-behind.
        /// </summary>
        void Surface_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (rootItem == null)
                return;

            var item = FindItem(e.OriginalSource as DependencyObject) ?? rootItem;
            SelectedItem = item;
            if (e.ClickCount == 2)
            {
                var defaultEvent = item.GetDefaultEvent();
                if (defaultEvent != null)
                    EventHandlerService?.CreateEventHandler(defaultEvent);
            }

            e.Handled = true;
        }

        DesignItem FindItem(DependencyObject d)
        {
            while (d != null)
            {
                if (itemsByView.TryGetValue(d, out var item))
                    return item;
                d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }

            return null;
        }

        static DesignItem FindContainer(DesignItem item)
        {
            for (; item != null; item = item.Parent)
            {
                var type = item.ComponentType;
                if (type == null)
                    continue;
                if (typeof(Panel).IsAssignableFrom(type))
                    return item;
                if (typeof(ContentControl).IsAssignableFrom(type) && item.Children.Count == 0 &&
                    item.Element.Attribute("Content") == null && string.IsNullOrWhiteSpace(string.Concat(item.Element.Nodes().OfType<XText>().Select(x => x.Value))))
                    return item;
            }

            return null;
        }

        string CreateUniqueName(Type type)
        {
            var names = new HashSet<string>(Items.Select(x => x.Name).Where(x => x != null));
            var baseName = char.ToLowerInvariant(type.Name[0]) + type.Name.Substring(1);
            int i = 1;
            while (names.Contains(baseName + i.ToString(System.Globalization.CultureInfo.InvariantCulture)))
                i++;
            return baseName + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
