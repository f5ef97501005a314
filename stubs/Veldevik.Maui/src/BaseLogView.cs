// Stand-in for the maker's Veldevik.Maui.BaseLogView and BaseLogViewAdapter: a MAUI list of log lines
// (the application log when bound to it) and its adapter to the debugger output panel's text box.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui.Controls;
using MitaVo;
using Veldevik.Scripter.Debugger.UI.MitaVo;

namespace Veldevik.Maui
{
    public class BaseLogView : ContentView, IRaiseSystemColorsChanged
    {
        private readonly CollectionView list;

        public BaseLogView()
        {
            list = new CollectionView { ItemsSource = Lines, SelectionMode = SelectionMode.Single };
            Content = list;
        }

        /// <summary>The lines shown.</summary>
        public ObservableCollection<string> Lines { get; } = new();

        public virtual string SelectedItem => list.SelectedItem as string;

        public bool IsDark => Application.Current?.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark;

        public static BaseLogView CreateDefaultLogView() => new BaseLogView();

        public virtual void RaiseSystemColorsChanged()
        {
        }

        public virtual void Clear() => Lines.Clear();

        public void Add(string s) => AddItem(s);

        /// <summary>Shows the application log (App.Log) lines from now on.</summary>
        public void BindApplicationLog()
        {
            App.LogMessage += message => BaseObject.Invoke(() => AddItem(message));
        }

        protected virtual void AddItem(string s) => Lines.Add(s);
    }

    /// <summary>The output panel's text box over a <see cref="BaseLogView"/>.</summary>
    public class BaseLogViewAdapter : IOutputTextBox
    {
        private readonly BaseLogView view;

        public BaseLogViewAdapter(BaseLogView view) => this.view = view;

        public string SelectedText => view.SelectedItem ?? string.Empty;

        public bool HasText => view.Lines.Count > 0;

        public void SetText(string s)
        {
            view.Clear();
            foreach (var line in (s ?? string.Empty).Split('\n'))
                view.Add(line.TrimEnd('\r'));
        }

        public void Add(string s) => view.Add(s);

        public void Clear() => view.Clear();
    }
}
