using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Windows
{
    /// <summary>
    /// A floating window that hosts popped-out content as tabs. Closing it disposes
    /// those tabs' view models rather than hiding them.
    /// </summary>
    public partial class PopoutWindow : ShellWindow
    {
        /// <summary>
        /// At most one entry per content type. HasTab and FocusTab look tabs up here.
        /// </summary>
        private readonly Dictionary<PopoutContentType, (TabItem TabItem, IDisposable ViewModel)> _tabsByContentType = new();

        /// <summary>
        /// Raised from OnClosing after the view models are disposed, not from Closed.
        /// </summary>
        public event EventHandler WindowClosed;

        public PopoutWindow()
        {
            InitializeComponent();
        }

        /// <summary>Whether this window already hosts content of this kind, so the caller focuses it rather than adding a second copy.</summary>
        public bool HasTab(PopoutContentType contentType)
        {
            return _tabsByContentType.ContainsKey(contentType);
        }

        /// <summary>Select this window's tab for the content type, if it has one.</summary>
        public void FocusTab(PopoutContentType contentType)
        {
            if (_tabsByContentType.TryGetValue(contentType, out var tab))
            {
                TabHost.SelectedItem = tab.TabItem;
                Activate();
            }
        }

        public void AddTab(PopoutContentType contentType, string header, FrameworkElement content, IDisposable viewModel)
        {
            // Tag holds the content type so RemoveTab can find the matching dictionary entry.
            var tabItem = new TabItem
            {
                Header = header,
                Content = content,
                Tag = contentType
            };

            // The indexer overwrites any existing entry for this type, so callers check HasTab
            // first.
            _tabsByContentType[contentType] = (tabItem, viewModel);
            TabHost.Items.Add(tabItem);
            TabHost.SelectedItem = tabItem;
        }

        private void OnTabCloseClick(object sender, RoutedEventArgs e)
        {
            // The header template binds the button's Tag to its TabItem.
            if (sender is Button button && button.Tag is TabItem tabItem)
            {
                RemoveTab(tabItem);
            }
        }

        private void RemoveTab(TabItem tabItem)
        {
            IDisposable viewModel = null;

            // A tab whose Tag is not a content type is removed without disposing anything.
            if (tabItem.Tag is PopoutContentType contentType)
            {
                if (_tabsByContentType.Remove(contentType, out var removed))
                {
                    viewModel = removed.ViewModel;
                }
            }

            TabHost.Items.Remove(tabItem);

            // Break the reference between the container and its visual.
            tabItem.Content = null;

            // Disposed only after the tab is out of TabHost and its content is detached.
            viewModel?.Dispose();

            // Closing the last tab closes the window, and OnClosing then finds an empty
            // dictionary.
            if (TabHost.Items.Count == 0)
            {
                Close();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Dispose everything when the window goes away.
            var tabPairs = _tabsByContentType.Values.ToList();

            // Work from a snapshot and clear the dictionary first, so nothing still reaches a view
            // model once it is disposed.
            _tabsByContentType.Clear();
            TabHost.Items.Clear();

            foreach (var (_, viewModel) in tabPairs)
            {
                viewModel.Dispose();
            }

            // Raised last, after every view model has been disposed.
            WindowClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
