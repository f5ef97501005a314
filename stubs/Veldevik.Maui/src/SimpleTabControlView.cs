// Stand-in for the maker's Veldevik.Maui.SimpleTabControlView: a tab strip (sticky toolbar buttons) over the
// selected tab's page. A tab's page is made by its factory the first time the tab is selected.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Controls;
using Veldevik.Drawing;

namespace Veldevik.Maui
{
    public class SimpleTabControlView : ContentView
    {
        private readonly HorizontalStackLayout header = new();
        private readonly ContentView pageHost = new();
        private TabControlItem selectedTab;

        public SimpleTabControlView()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition(Microsoft.Maui.GridLength.Auto));
            grid.RowDefinitions.Add(new RowDefinition(Microsoft.Maui.GridLength.Star));
            grid.Add(header, 0, 0);
            grid.Add(pageHost, 0, 1);
            Content = grid;
            Tabs.CollectionChanged += Tabs_CollectionChanged;
        }

        /// <summary>Raised when another tab is selected.</summary>
        public event EventHandler SelectedTabChanged;

        public ObservableCollection<TabControlItem> Tabs { get; } = new();

        public int TabCount => Tabs.Count;

        public TabControlItem SelectedTab
        {
            get => selectedTab;
            set
            {
                if (selectedTab == value)
                    return;
                selectedTab = value;
                foreach (var tab in Tabs)
                    tab.IsSticky = tab == value;
                pageHost.Content = value?.Page;
                SelectedTabChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public TabControlItem Add(string text, Func<View> createPage, SvgImage image = null, string toolTip = null)
        {
            var item = new TabControlItem(this, text, createPage, image, toolTip);
            Tabs.Add(item);
            return item;
        }

        public TabControlItem GetTab(int index) => index >= 0 && index < Tabs.Count ? Tabs[index] : null;

        public void SelectTab(TabControlItem tab) => SelectedTab = tab;

        public void RemoveTab(TabControlItem tab) => Tabs.Remove(tab);

        private void Tabs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            header.Children.Clear();
            foreach (var tab in Tabs)
                header.Children.Add(tab.Button);
            if (selectedTab != null && !Tabs.Contains(selectedTab))
                SelectedTab = null;
            if (SelectedTab == null && Tabs.Count > 0)
                SelectedTab = Tabs[0];
        }

        /// <summary>A tab: its header button and its page.</summary>
        public class TabControlItem : SimpleToolBarView.IToolBarItem
        {
            private readonly SimpleTabControlView owner;
            private readonly Func<View> createPage;
            private View page;

            public TabControlItem(SimpleTabControlView owner, string text, Func<View> createPage, SvgImage image, string toolTip)
            {
                this.owner = owner;
                this.createPage = createPage;
                Button = new SimpleToolBarView.ToolBarButton(text, toolTip, image, null, false);
                Button.ClickedAction = () => owner.SelectedTab = this;
            }

            public SimpleToolBarView.ToolBarButton Button { get; }

            /// <summary>The tab's page, made on first use.</summary>
            public View Page => page ??= createPage?.Invoke();

            /// <summary>Values the owner of the tab keeps with it (null for a name never set).</summary>
            public CustomAttributes CustomAttr { get; } = new();

            public string Text { get => Button.Text; set => Button.Text = value; }

            public bool IsEnabled { get => Button.IsEnabled; set => Button.IsEnabled = value; }

            public bool IsVisible { get => Button.IsVisible; set => Button.IsVisible = value; }

            public bool IsSticky { get => Button.IsSticky; set => Button.IsSticky = value; }

            public Action ClickedAction { get => Button.ClickedAction; set => Button.ClickedAction = value; }
        }

        /// <summary>Named values; a name never set reads as null.</summary>
        public class CustomAttributes
        {
            private readonly Dictionary<string, object> values = new();

            public object this[string name]
            {
                get => values.TryGetValue(name, out var v) ? v : null;
                set => values[name] = value;
            }
        }
    }
}
