using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

using Veldevik.Common;
using Veldevik.Maui;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using ApplicationModel = Microsoft.Maui.ApplicationModel;
using Clipboard = MitaVo.Clipboard;

namespace Veldevik.Scripter.Debugger.UI.MAUI
{
    /// <inheritdoc cref="IDebuggerFindResultsPanel" />
    public class FindResultsView : ContentView, IDebuggerFindResultsPanel
    {
        /// <summary>
        /// Results to be shown in the widget.
        /// </summary>
        private readonly IRangeList references = new RangeList();

        /// <summary>
        /// Collection view used to show find results.
        /// </summary>
        private CollectionView? findResultsCollectionView;

        /// <summary>
        /// Toolbar used to show toolbar elements.
        /// </summary>
        private SimpleToolBarView toolbar = new();

        /// <summary>
        /// Label that holds a search result text.
        /// </summary>
        private Veldevik.Maui.SimpleToolBarView.IToolBarItem findResultLabel;

        /// <summary>
        /// Show filename in the collection view.
        /// </summary>
        private bool showFileNames = false;

        /// <summary>
        /// Show line in the collection view.
        /// </summary>
        private bool showLineNumbers = true;

        /// <summary>
        /// Show source text in the collection view.
        /// </summary>
        private bool showSourceText = true;

        /// <summary>
        /// Tap gesture used to handle a user selection.
        /// </summary>
        private readonly TapGestureRecognizer tapGesture;

        /// <summary>
        /// Selected list item.
        /// </summary>
        private FindResultData? selectedItem;

        /// <summary>
        /// Selected list item index.
        /// </summary>
        private int? selectedIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="FindResultsView"/> class.
        /// </summary>
        public FindResultsView()
        {
            // The label's text is replaced by UpdateButtonText whenever the results are rebuilt,
            // so the caption given here only shows until the first update.
            findResultLabel = toolbar.AddLabel(
                string.Empty,
                "Find results");

            // The same flyout instance is attached to the whole collection view, so its commands
            // act on the current selection rather than on the item under the pointer.
            MenuFlyout flyout = new ()
            {
                new MenuFlyoutItem()
                {
                    Text = "Copy",
                    Command = new Command(() => CopyCommand()),
                },

                new MenuFlyoutItem()
                {
                    Text = "Go to Location",
                    Command = new Command(() => GoToLocationCommand()),
                },

                new MenuFlyoutItem()
                {
                    Text = "Clear All",
                    Command = new Command(() => ClearAllCommand()),
                },
            };

            // Only secondary (right) clicks are handled here, so a right-click selects the row
            // before the context flyout acts on it; primary clicks go through the normal selection
            // path.
            tapGesture = new TapGestureRecognizer
            {
                Buttons = ButtonsMask.Secondary,
            };

            // One recognizer instance is shared by every row the template creates, so the sender
            // is used to tell which row was clicked.
            tapGesture.Tapped += (sender, e) =>
            {
                if (sender is View view &&
                    view.BindingContext is FindResultData item)
                {
                    // Setting the collection view's selection also updates SelectedItem through
                    // the two-way binding below and raises SelectionChanged, which refreshes
                    // SelectedIndex.
                    findResultsCollectionView!.SelectedItem = item;
                }
            };

            // The collection view has to exist before UpdateResultsTemplate runs, because that
            // method dereferences it.
            findResultsCollectionView = new();

            UpdateResultsTemplate();

            // FindResultsList is static, so every FindResultsView instance shows and clears the
            // same collection.
            findResultsCollectionView.ItemsSource = FindResultsList;
            FlyoutBase.SetContextFlyout(findResultsCollectionView, flyout);
            // SelectedItem on this view is bound as the source, so the view's selection and this
            // property follow each other.
            findResultsCollectionView.SetBinding(
                SelectableItemsView.SelectedItemProperty,
                new Binding("SelectedItem", source: this));
            findResultsCollectionView.SelectionChanged += OnSelectionChanged;
            // With single selection, CopyCommand copies at most one entry.
            findResultsCollectionView.SelectionMode = SelectionMode.Single;

            Grid grid = new()
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star),
                },
            };
            grid.Children.Add(toolbar);
            grid.Children.Add(findResultsCollectionView);
            Grid.SetRow(findResultsCollectionView, 1);
            Content = grid;
        }

        /// <summary>
        /// Occurs when a find result item is clicked by user.
        /// </summary>
        public event EventHandler<FindResultClickEventArgs>? FindResultClick;

        /// <summary>
        /// Gets or sets a value indicating whether to show the file path.
        /// If set to <see langword="true"/>, the full file path is displayed;
        /// otherwise, only the file name is shown.
        /// </summary>
        public bool ShowFilePath { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the filename is visible.
        /// </summary>
        public bool ShowFileNames
        {
            get
            {
                return showFileNames;
            }

            set
            {
                if (showFileNames != value)
                {
                    showFileNames = value;
                    ColumnsChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the line number is visible.
        /// </summary>
        public bool ShowLineNumbers
        {
            get
            {
                return showLineNumbers;
            }

            set
            {
                if (showLineNumbers != value)
                {
                    showLineNumbers = value;
                    ColumnsChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the source code is visible.
        /// </summary>
        public bool ShowSourceText
        {
            get
            {
                return showSourceText;
            }

            set
            {
                if (showSourceText != value)
                {
                    showSourceText = value;
                    ColumnsChanged();
                }
            }
        }

        /// <summary>
        ///  Gets the <see cref="IFileRange"/> instance of the selected item.
        /// </summary>
        public IFileRange? SelectedRange
        {
            get
            {
                // Reads the collection view's own selection rather than the bound SelectedItem
                // property, so the result does not depend on the binding having propagated.
                var selectedItem = findResultsCollectionView!.SelectedItem;

                if (selectedItem != null && selectedItem is FindResultData row)
                    return row.FileRange;

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether search results are available (whether collection contains any items).
        /// </summary>
        public bool ResultsAvailable => FindResultsList.Count > 0;

        /// <summary>
        /// Gets or sets the index of the currently selected list item.
        /// </summary>
        public int? SelectedIndex
        {
            get
            {
                return selectedIndex;
            }

            set
            {
                if (selectedIndex != value)
                {
                    selectedIndex = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a selected item.
        /// </summary>
        public FindResultData? SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                if (selectedItem != value)
                {
                    selectedItem = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <inheritdoc cref="IDebuggerFindResultsPanel.AddFindResults"/>
        public virtual void AddFindResults(IRangeList references, bool preserveExisting = false)
        {
            // With preserveExisting false, earlier results are dropped; with true, the new ranges
            // are appended after them and all are redisplayed.
            if (!preserveExisting)
            {
                this.references.Clear();
            }

            foreach (var item in references)
            {
                // Each range is stored as a clone, so later changes to the caller's list or ranges
                // do not alter what is shown; items whose clone is not an IFileRange are skipped.
                if (item.Clone() is IFileRange reference)
                {
                    this.references.Add(reference);
                }
            }

            // Rebuilds the whole displayed list from references, which also refreshes the match
            // count in the toolbar.
            UpdateContent();
        }

        /// <inheritdoc cref="IDebuggerFindResultsPanel.AddFindResult"/>
        public virtual void AddFindResult(IFileRange range)
        {
            // The clone is only used as a type check; the original range is the one stored and
            // displayed.
            if (range.Clone() is IFileRange)
            {
                references.Add(range);

                // Appends one row and refreshes the toolbar count.
                AddFindResultCore(range);
                UpdateButtonText(references.Count);
            }
        }

        /// <inheritdoc cref="IDebuggerFindResultsPanel.Clear"/>
        public void Clear()
        {
            // Both lists are cleared because UpdateContent would otherwise rebuild the rows from
            // references; the toolbar count is reset too.
            references.Clear();

            FindResultsList.Clear();
            UpdateButtonText(0);
        }

        /// <inheritdoc/>
        public void Localize()
        {
            LoadFromResource();
        }

        /// <summary>
        /// Called when either <see cref="ShowFileNames"/>, <see cref="ShowLineNumbers"/>
        /// or <see cref="ShowSourceText"/> properties are changed.
        /// </summary>
        protected virtual void ColumnsChanged()
        {
            // The template must be replaced before UpdateContent re-adds the rows, so the new rows
            // are built with the new set of columns.
            UpdateColumnVisibility();
            UpdateContent();
        }

        /// <summary>
        /// Adds the specified range to the list of reference ranges and immediately displays it.
        /// </summary>
        /// <param name="range">Range for adding.</param>
        protected virtual void AddFindResultCore(IFileRange range)
        {
            // ShowFilePath is read when a row is built; changing it later has no effect until the
            // rows are rebuilt.
            string file = ShowFilePath ? $"{range.FileName}" : $"{Path.GetFileName(range.FileName)}";
            // When line numbers are hidden, the line is stored as 0 rather than omitted.
            int line = ShowLineNumbers ? range.StartPoint.Y : 0;
            // Leading and trailing whitespace is trimmed so indented source lines line up in the
            // list.
            string source = ShowSourceText ? $"{range.SourceText.Trim()}" : string.Empty;

            FindResultData result = new FindResultData()
            {
                FileRange = range,
                File = file,
                Line = line,
                Source = source,
            };

            FindResultsList.Add(result);
        }

        /// <summary>
        /// Occurs when selection is changed in the list.
        /// </summary>
        private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.FirstOrDefault() is FindResultData result)
            {
                // The index is looked up by reference in the shared list; -1 results if the item
                // is no longer present.
                SelectedIndex = FindResultsList.IndexOf(result);
            }
            else
            {
                // An empty selection, or one that is not a FindResultData, resets the index to
                // null.
                SelectedIndex = null;
            }
        }

        /// <summary>
        /// Removes all displayed results, calls <see cref="AddFindResultCore"/>
        /// for each initial result, updates the button toolbar.
        /// </summary>
        protected virtual void UpdateContent()
        {
            FindResultsList.Clear();

            // Non-IFileRange entries in references are skipped, but references.Count below still
            // counts them.
            foreach (var item in references)
            {
                if (item is IFileRange reference)
                {
                    AddFindResultCore(reference);
                }
            }

            UpdateButtonText(references.Count);
        }

        /// <summary>
        /// Updates the text of the button that displays a matching results.
        /// </summary>
        /// <param name="count">Count of matching results.</param>
        private void UpdateButtonText(int count)
        {
            // The singular wording is used only for exactly one match; zero and larger counts use
            // the plural, for example "3 matches found".
            findResultLabel.Text = count == 1
                ? $"Find Symbols Result - {count} match found"
                : $"Find Symbols Results - {count} matches found";
        }

        /// <summary>
        /// Updates the template for the collection view.
        /// </summary>
        private void UpdateResultsTemplate()
        {
            // The template reads the Show flags when each row is created, so the flags must be set
            // before the template is reassigned for a change to apply.
            findResultsCollectionView!.ItemTemplate = new DataTemplate(() =>
            {
                Grid grid = new ()
                {
                    Padding = 5,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {  Width = GridLength.Auto },
                    },
                };

                Image icon = new()
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 16,
                    WidthRequest = 16,
                };

                icon.SetBinding(Image.SourceProperty, static (FindResultData item) => item.ImageUrl);

                // Each row gets its own labels: a view has one parent, so labels shared by the rows
                // would be moved from row to row.
                Label fileLabel = new()
                {
                    FontAttributes = FontAttributes.Bold,
                };

                fileLabel.SetBinding(Label.TextProperty, static (FindResultData item) => item.File);

                Label lineLabel = new()
                {
                    FontAttributes = FontAttributes.Bold,
                };

                lineLabel.SetBinding(Label.TextProperty, static (FindResultData item) => item.Line);

                Label sourceLabel = new()
                {
                    FontAttributes = FontAttributes.Bold,
                };

                sourceLabel.SetBinding(Label.TextProperty, static (FindResultData item) => item.Source);

                // The icon always takes column 0; the enabled text columns follow from column 1 in
                // a fixed order: file, line, source.
                grid.Add(icon);

                // Only one ColumnDefinition is declared, so Grid adds the extra columns implicitly
                // as columns are used.
                int column = 1;

                if (ShowFileNames)
                {
                    grid.Add(fileLabel, column, 0);
                    column++;
                }

                if (ShowLineNumbers)
                {
                    grid.Add(lineLabel, column, 0);
                    column++;
                }

                if (ShowSourceText)
                {
                    grid.Add(sourceLabel, column, 0);
                    column++;
                }

                // Attaching the shared recognizer to every row lets a right-click on any part of
                // the row select it.
                grid.GestureRecognizers.Add(tapGesture);

                return grid;
            });
        }

        /// <summary>
        /// Updates the visibility of columns in the collection view.
        /// </summary>
        private void UpdateColumnVisibility()
        {
            UpdateResultsTemplate();
        }

        /// <summary>
        /// Occurs when navigating to the selected collection view item.
        /// </summary>
        private void NavigateToRange()
        {
            // Nothing happens when there are no subscribers or no selected range.
            if (FindResultClick is not null)
            {
                var range = SelectedRange;

                if (range is not null)
                {
                    FindResultClick(this, new() { FileRange = range });
                }
            }
        }

        /// <summary>
        /// Copies the source code of the selected collection view item to the <see cref="Clipboard"/>.
        /// </summary>
        private void CopyCommand()
        {
            StringBuilder sb = new();
            // The list is in single selection mode, where SelectedItems stays empty: the selection is SelectedItem.
            IList<object> selectedItems = findResultsCollectionView!.SelectedItem is null ? new List<object>() : new List<object> { findResultsCollectionView!.SelectedItem };
            if(selectedItems.Count > 0)
            {
                for (int i = 0; i < selectedItems.Count; i++)
                {
                    // Every selected entry is assumed to be a FindResultData; the null-forgiving
                    // cast relies on the list holding only those.
                    var fileRange = (selectedItems[i] as FindResultData)!.FileRange;
                    if (fileRange is not null)
                    {
                        // A line break is placed between entries, not after the last one.
                        if (sb.Length > 0)
                        {
                            sb.AppendLine();
                        }

                        // Each entry is written as file, line and trimmed source text, separated
                        // by explicit CRLF pairs, independent of the row's display flags.
                        sb.Append($"Code File: {fileRange.FileName} \r\n Line: {fileRange.StartPoint.Y} \r\n Source Text: {fileRange.SourceText.Trim()}");
                    }
                }

                // Only reached when something is selected, so an empty selection leaves the
                // clipboard unchanged.
                Clipboard.SetText(sb.ToString());
            }
        }

        /// <summary>
        /// Occurs when 'Go To Line' item of the context menu item is clicked.
        /// Calls <see cref="NavigateToRange"/>.
        /// </summary>
        private void GoToLocationCommand()
        {
            NavigateToRange();
        }

        /// <summary>
        /// Occurs when 'Clear All' item of the context menu item is clicked.
        /// Calls <see cref="Clear"/>.
        /// </summary>
        private void ClearAllCommand()
        {
            Clear();
        }

        /// <summary>
        /// Called when the control is loaded.
        /// </summary>
        private void FindResults_Load(object sender, EventArgs e)
        {
            LoadFromResource();
        }

        /// <summary>
        /// Loads localized resources.
        /// </summary>
        private void LoadFromResource()
        {
        }

        /// <summary>
        /// Gets a collection representing the list of results.
        /// </summary>
        public static ObservableCollection<FindResultData> FindResultsList { get; private set; } = new ();
    }
}
