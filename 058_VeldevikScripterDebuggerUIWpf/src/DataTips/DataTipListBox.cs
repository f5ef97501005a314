/*
 * Shows one level of evaluation results as rows in a list box, and opens a child popup when the
 * mouse rests over a row's expand arrow. SetItems rebuilds the rows and a map from result to row,
 * which SetExpandedItem then uses to flag the one expanded row. Each mouse move restarts a short
 * timer. When it fires, the row under the pointer is checked against the arrow column, and if that
 * row has children with no child popup shown or pending for it, the owning DataTip is asked to
 * expand it at screen coordinates. Scroll queries and steps go through the template's
 * ScrollViewer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips {
    [ToolboxItem(false)]
    [DesignerCategory("Code")]
    internal class DataTipListBox : ListBox {
        /// <summary>
        /// Pane's X-position boundaries for values between 0 and <see cref="ExpandArrowColumnEndPosition"/> (exclusive).
        /// </summary>
        private const double ExpandArrowColumnEndPosition = 17.0;

        /// <summary>
        /// Holds only rows that are actually shown, because hidden error rows are skipped before
        /// Add. Add throws if one SetItems call passes two results that compare equal.
        /// </summary>
        private readonly Dictionary<EvaluationResult, DataTipListBoxItem> listBoxItems = new Dictionary<EvaluationResult, DataTipListBoxItem>();

        private bool valueColumnNonEmpty;
        /// <summary>
        /// The result whose row has IsExpanded set, or null. It is compared by reference, so
        /// repeating the same item does nothing.
        /// </summary>
        private EvaluationResult expandedItem;
        private ScrollViewer scrollViewer;
        /// <summary>
        /// Created on the first mouse move and reused. Every move restarts it, so it ticks only
        /// after the pointer has rested for 20 ms.
        /// </summary>
        private DispatcherTimer childItemExpansionTimer;

        public event EventHandler ItemsChanged;
        public event EventHandler ScrollChanged;

        public IDataTipInternal DataTip { get; set; }

        private Rect ClientRectangle => new(0, 0, ActualWidth, ActualHeight);

        public void SetItems(IEnumerable<EvaluationResult> results, DataTipEvaluationMode evaluationMode) {
            BeginInit();
            
            Items.Clear();
            listBoxItems.Clear();
            valueColumnNonEmpty = false;
            // Copied to an array so the loop can recognise the last index.
            var arrayResults = results.ToArray();
            for(int i = 0; i < arrayResults.Length; i++) {
                var item = arrayResults[i];
                DataTipListBoxItem listBoxItem = CreateItem(item, evaluationMode);
                if(listBoxItem == null) {
                    continue;
                }
                listBoxItems.Add(item, listBoxItem);

                if(!valueColumnNonEmpty) {
                    valueColumnNonEmpty = !string.IsNullOrWhiteSpace(listBoxItem.Value);
                }

                // Items.Count rather than i decides which row is first, so if result 0 is hidden,
                // the next shown row is marked first.
                if(Items.Count == 0) {
                    listBoxItem.IsFirst = true;
                }

                if(i == arrayResults.Length - 1) {
                    listBoxItem.IsLast = true;
                }

                Items.Add(listBoxItem);
            }

            // Marks the final added row again. This covers the case where the last result was
            // hidden and the in-loop check never fired.
            if(Items.Count > 0) {
                ((DataTipListBoxItem)Items[Items.Count - 1]).IsLast = true;
            }

            EndInit();
        }

        /// <summary>
        /// A non-null item must belong to the rows built by the latest SetItems, since the
        /// dictionary indexer throws for unknown keys.
        /// </summary>
        public void SetExpandedItem(EvaluationResult item) {
            if(ReferenceEquals(expandedItem, item)) {
                return;
            }

            if(expandedItem != null) {
                listBoxItems[expandedItem].IsExpanded = false;
            }
            expandedItem = item;
            if(expandedItem != null) {
                listBoxItems[expandedItem].IsExpanded = true;
            }
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // The template must supply a ScrollViewer named PART_ScrollViewer. Its scroll events
            // are re-raised as ScrollChanged.
            scrollViewer = (ScrollViewer)GetTemplateChild("PART_ScrollViewer");
            scrollViewer.ScrollChanged += (o, e) => ScrollChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns false before the template is applied or when the content fits. Otherwise, up
        /// needs an offset above 0 and down needs an offset below ScrollableHeight.
        /// </summary>
        public bool CanScroll(bool up) {
            if(scrollViewer == null) {
                return false;
            }

            if(scrollViewer.ScrollableHeight <= 0) {
                return false;
            }

            if(up) {
                return scrollViewer.VerticalOffset > 0;
            }
            return scrollViewer.VerticalOffset < scrollViewer.ScrollableHeight;
        }

        internal void Scroll(bool up) {
            if(scrollViewer == null) {
                return;
            }

            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + (up ? -1 : 1) * 1);
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            base.OnItemsChanged(e);
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected DataTipListBoxItem ItemFromPoint(Point point) {
            if(!ClientRectangle.Contains(point))
                return null;
            return this.GetItemAtPoint<ListBoxItem>(point) as DataTipListBoxItem;
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e) {
            base.OnMouseMove(e);
            TryExpandChildItem();
        }

        protected DataTipPainter.Image GetItemImage(EvaluationResult itemData) {
            // Enum.Parse throws ArgumentException when the helper's name matches no
            // DataTipPainter.Image member.
            return (DataTipPainter.Image)Enum.Parse(typeof(DataTipPainter.Image), EvaluationResultsTreeHelper.GetImageName(itemData));
        }

        private DataTipListBoxItem TryGetItemWithMouseOverExpandArrow() {
            Point mousePosition = System.Windows.Input.Mouse.GetPosition(this);

            var item = ItemFromPoint(mousePosition);
            if(item == null) {
                return null;
            }

            // If the mouse is positioned over the expand item arrow, then launch Popup 
            bool mouseOverExpandArrow = mousePosition.X < ExpandArrowColumnEndPosition;
            if(!mouseOverExpandArrow) {
                return null;
            }

            return item;
        }

        private void TryExpandChildItem() {
            if(childItemExpansionTimer == null) {
                childItemExpansionTimer = new DispatcherTimer {
                    Interval = TimeSpan.FromMilliseconds(20.0)
                };
                // The tick stops the timer first, so it acts once. It then reads the current mouse
                // position rather than the one from the move that started it.
                childItemExpansionTimer.Tick += (o, _) => {
                    childItemExpansionTimer.Stop();
                    var item = TryGetItemWithMouseOverExpandArrow();
                    if(item == null)
                        return;

                    var source = PresentationSource.FromVisual(item);
                    // PointToScreen in RectToScreen needs the row to be connected to a
                    // PresentationSource, so disconnected rows are skipped.
                    if(source == null)
                        return;

                    // If the item can be expanded and is not currently being expanded or already expanded, then show the expansion pane. 
                    if(item.HasChildren && !DataTip.IsItemExpanded(item.Data) && !DataTip.IsItemExpanding(item.Data)) {
                        // A zero-width rect at the arrow column's right edge, as tall as the row.
                        // Its screen left and bottom become the child popup's anchor.
                        Rect itemBoundsInScreenCoordinates = RectToScreen(item, new Rect(ExpandArrowColumnEndPosition, 0, 0, VisualTreeHelper.GetDescendantBounds(item).Height));
                        // Lets the child popup open only if the pointer is still over this same
                        // row's arrow when its evaluation ends.
                        DataTip.ExpandItem(item.Data, itemBoundsInScreenCoordinates, () => TryGetItemWithMouseOverExpandArrow() == item);
                    }
                };
            }

            childItemExpansionTimer.Stop();
            childItemExpansionTimer.Start();
        }

        private Rect RectToScreen(Visual reference, Rect r) {
            // PointToScreen gives device pixels, and dividing by DpiScale converts them back. For
            // example, at a scale of 1.5, (300, 150) becomes (200, 100).
            var location = reference.PointToScreen(r.Location);
            return r.WithLocation(new Point(location.X / DisplayScaling.DpiScale, location.Y / DisplayScaling.DpiScale));
        }

        private DataTipListBoxItem CreateItem(EvaluationResult data, DataTipEvaluationMode evaluationMode) {
            var image = DataTip.Painter.GetImage(GetItemImage(data));

            // Value-mode rows are labelled with the whole expression, child rows with the member
            // name.
            string name = evaluationMode == DataTipEvaluationMode.Value ?
                data.Expression :
                // DataTipEvaluationMode.Children
                data.Name;

            if(data is ErrorEvaluationResult errorResult) {
                // An error with exactly this message hides the row.
                // DataTipPopupContentControl.SetEvaluationResults counts rows and
                // DataTipPopupContextMenu.GetCurrentResult finds the selected row with the same
                // test, so the three must stay in step.
                if(string.Compare("Unable to evaluate expression.", errorResult.ErrorMessage) == 0) {
                    return null;
                }
                return new DataTipListBoxItem(data, name, errorResult.ErrorMessage, image, false);
            }

            if(data is ValueEvaluationResult valueResult) {
                return new DataTipListBoxItem(data, name, valueResult.ValueString, image, valueResult.HasChildren);
            }

            // Group rows have no value text and are always marked as having children.
            if(data is GroupEvaluationResult groupResult) {
                return new DataTipListBoxItem(data, name, string.Empty, image, true);
            }

            throw new Exception();
        }
    }
}
