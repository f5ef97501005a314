/*
 * The visual body of a data tip popup: a results list box flanked by up and down scroll buttons,
 * all taken from the control template. Results may arrive before the template is applied, so they
 * are held and handed to the list box in OnApplyTemplate. Whenever the list's items, size or
 * scroll position change, the scroll buttons are shown, hidden and enabled to match. ItemsCount is
 * computed from the raw results, so the popup can tell whether any row will be shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips {
    internal class DataTipPopupContentControl : System.Windows.Controls.Control {
        /// <summary>
        /// Set by SetExpandedItem to true while a row has an open child popup.
        /// </summary>
        public static readonly DependencyProperty HasExpandedItemProperty =
            DependencyProperty.Register("HasExpandedItem", typeof(bool), typeof(DataTipPopupContentControl), new PropertyMetadata(false));

        private DataTipListBox resultsListBox;
        private DataTipScrollButton upScrollButton;
        private DataTipScrollButton downScrollButton;

        /// <summary>
        /// Results that arrived before the template was applied. Only the latest pair is kept.
        /// </summary>
        private Tuple<IEnumerable<EvaluationResult>, DataTipEvaluationMode> resultsPendingToDisplay;

        public DataTipPopupContentControl() {
        }

        public bool HasExpandedItem {
            get => (bool)GetValue(HasExpandedItemProperty);
            set => SetValue(HasExpandedItemProperty, value);
        }

        public IDataTipInternal DataTip { get; set; }

        /// <summary>
        /// Counts only results that become rows, using the same hidden-error test as
        /// DataTipListBox.CreateItem.
        /// </summary>
        public int ItemsCount { get; set; }

        /// <summary>
        /// Reads from the list box, so it is usable only after the template is applied.
        /// </summary>
        internal int SelectedIndex => resultsListBox.SelectedIndex;
        
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // DataTipPopup sets DataTip in its constructor, before the template can be applied.
            if (DataTip == null)
                throw new Exception();

            resultsListBox = (DataTipListBox)GetTemplateChild("PART_ResultsListBox");
            // Each trigger re-checks both scroll directions, so the buttons track content changes,
            // resizing and scrolling.
            resultsListBox.ItemsChanged += (o, e) => UpdateScrollButtons();
            resultsListBox.SizeChanged += (o, e) => UpdateScrollButtons();
            resultsListBox.ScrollChanged += (o, e) => UpdateScrollButtons();
            resultsListBox.DataTip = DataTip;

            upScrollButton = (DataTipScrollButton)GetTemplateChild("PART_UpScrollButton");
            downScrollButton = (DataTipScrollButton)GetTemplateChild("PART_DownScrollButton");
            upScrollButton.DataTip = downScrollButton.DataTip = DataTip;
            
            // Display pending results if any
            if(resultsPendingToDisplay != null) {
                resultsListBox.SetItems(resultsPendingToDisplay.Item1, resultsPendingToDisplay.Item2);
                resultsPendingToDisplay = null;
            }
        }

        /// <summary>
        /// Needs the template applied, since resultsListBox is used without a null check.
        /// </summary>
        public void SetExpandedItem(EvaluationResult item) {
            resultsListBox.SetExpandedItem(item);
            HasExpandedItem = item != null;
        }
        
        public void SetEvaluationResults(IEnumerable<EvaluationResult> items, DataTipEvaluationMode evaluationMode) {
            if(resultsListBox != null) {
                resultsListBox.SetItems(items, evaluationMode);
            } else {
                // The list box is not created yet, store results and display them later
                resultsPendingToDisplay = Tuple.Create(items, evaluationMode);
            }

            // For example, three results with one error whose message exactly matches the hidden
            // text give ItemsCount 2.
            ItemsCount = 0;
            foreach(var item in items) {
                if(item is ErrorEvaluationResult errorItem) {
                    if(string.Compare("Unable to evaluate expression.", errorItem.ErrorMessage) != 0)
                        ItemsCount++;
                } else {
                    ItemsCount++;
                }
            }
        }

        public bool CanScroll(bool up) {
            return resultsListBox.CanScroll(up);
        }

        internal void Scroll(bool up) {
            resultsListBox.Scroll(up);
        }

        private void UpdateScrollButtons() {
            if(resultsListBox == null || upScrollButton == null || downScrollButton == null) {
                return;
            }

            bool canScrollUp = resultsListBox.CanScroll(true);
            bool canScrollDown = resultsListBox.CanScroll(false);
            // Both buttons show together when either direction can scroll, and each is enabled on
            // its own. At the top of a long list, both are visible, up is disabled and down is
            // enabled.
            upScrollButton.Visibility = downScrollButton.Visibility = (canScrollUp || canScrollDown) ? Visibility.Visible : Visibility.Collapsed;
            upScrollButton.IsEnabled = canScrollUp;
            downScrollButton.IsEnabled = canScrollDown;
        }
    }
}
