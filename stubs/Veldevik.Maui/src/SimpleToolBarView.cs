// Stand-in for the maker's Veldevik.Maui.SimpleToolBarView: a row of MAUI buttons and labels. A sticky
// button stays pressed (IsSticky) until clicked again; a click runs the item's ClickedAction.
using System;
using Microsoft.Maui.Controls;
using Veldevik.Drawing;

namespace Veldevik.Maui
{
    public class SimpleToolBarView : ContentView
    {
        private readonly HorizontalStackLayout items = new();

        public SimpleToolBarView()
        {
            Content = items;
        }

        /// <summary>One button or label of the toolbar.</summary>
        public interface IToolBarItem
        {
            string Text { get; set; }

            bool IsEnabled { get; set; }

            bool IsVisible { get; set; }

            bool IsSticky { get; set; }

            Action ClickedAction { get; set; }
        }

        /// <summary>The items in their order.</summary>
        public System.Collections.Generic.IEnumerable<IToolBarItem> Items
        {
            get
            {
                foreach (var v in items.Children)
                    if (v is IToolBarItem item)
                        yield return item;
            }
        }

        public IToolBarItem AddButton(string text, string toolTip, SvgImage image, Action action)
        {
            return Add(new ToolBarButton(text, toolTip, image, action, false));
        }

        public IToolBarItem AddStickyButton(string text, string toolTip = null, SvgImage image = null, Action action = null)
        {
            var result = new ToolBarButton(text, toolTip, image, action, true) { IsSticky = true };
            return Add(result);
        }

        public IToolBarItem AddLabel(string text, string toolTip = null)
        {
            return Add(new ToolBarLabel(text, toolTip));
        }

        private IToolBarItem Add(View item)
        {
            items.Children.Add(item);
            return (IToolBarItem)item;
        }

        /// <summary>A toolbar button.</summary>
        public class ToolBarButton : Button, IToolBarItem
        {
            private readonly bool sticky;
            private bool isSticky;

            public ToolBarButton(string text, string toolTip, SvgImage image, Action action, bool sticky)
            {
                Text = text;
                Image = image;
                ClickedAction = action;
                this.sticky = sticky;
                if (toolTip != null)
                    ToolTipProperties.SetText(this, toolTip);
                Clicked += (s, e) => PerformClick();
            }

            public SvgImage Image { get; }

            public Action ClickedAction { get; set; }

            public bool IsSticky
            {
                get => isSticky;
                set => isSticky = value;
            }

            /// <summary>Clicks the button as a tap does (nothing while disabled).</summary>
            public void PerformClick()
            {
                if (!IsEnabled)
                    return;
                if (sticky)
                    IsSticky = !IsSticky;
                ClickedAction?.Invoke();
            }
        }

        /// <summary>A toolbar label.</summary>
        public class ToolBarLabel : Label, IToolBarItem
        {
            public ToolBarLabel(string text, string toolTip)
            {
                Text = text;
                if (toolTip != null)
                    ToolTipProperties.SetText(this, toolTip);
            }

            public bool IsSticky { get; set; }

            public Action ClickedAction { get; set; }
        }
    }
}
