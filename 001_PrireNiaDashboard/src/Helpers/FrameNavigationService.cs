/*
 * Keeps a table from string keys to page URIs, filled by Configure, and shows a page by finding
 * the Frame named "MainFrame" in the application's main window and setting its Source. NavigateTo
 * records each key in a history list, stores the optional parameter and updates CurrentPageKey,
 * which raises PropertyChanged for binding. GoBack rewinds the history and then goes through
 * NavigateTo. A key must be configured before it is navigated to.
 */
using GalaSoft.MvvmLight.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrireNia.Dashboard.Helpers.Interfaces;

namespace PrireNia.Dashboard.Helpers
{
    public class FrameNavigationService : IFrameNavigationService, INavigationService, INotifyPropertyChanged {
        private readonly object _locker = new object();
        private readonly Dictionary<string, Uri> _pagesByKey;
        private readonly List<string> _historic;
        private string _currentPageKey;

        public event PropertyChangedEventHandler PropertyChanged;

        public FrameNavigationService()
        {
            _pagesByKey = new Dictionary<string, Uri>();
            _historic = new List<string>();
        }

        public string CurrentPageKey {
            get => _currentPageKey;
            private set {
                if (_currentPageKey == value)
                    return;

                _currentPageKey = value;
                // The property name is passed explicitly, so CallerMemberName is not relied on
                // inside the setter.
                OnPropertyChanged(nameof(CurrentPageKey));
            }
        }

        public object Parameter { get; private set; }

        public void GoBack()
        {
            // Going back needs at least two entries, the current page and one before it; with zero
            // or one entry nothing happens.
            if (_historic.Count <= 1)
                return;

            // Example: history [A, B, C] loses C, B is read, B is removed leaving [A], and
            // NavigateTo(B) appends B again to give [A, B]; without the second removal B would
            // appear twice.
            _historic.RemoveAt(_historic.Count - 1);
            var previousPageKey = _historic.Last();
            _historic.RemoveAt(_historic.Count - 1);
            NavigateTo(previousPageKey);
        }

        public void NavigateTo(string pageKey)
        {
            NavigateTo(pageKey, null);
        }

        public virtual void NavigateTo(string pageKey, object parameter) {
            lock (_locker) {
                // Every navigation, including GoBack, fails with ArgumentException for a key that
                // Configure never added.
                if (!_pagesByKey.ContainsKey(pageKey))
                    throw new ArgumentException($"No such page: {pageKey} ", nameof(pageKey));

                // If no element named MainFrame is found, or it is not a Frame, the page is not
                // shown, but the parameter, history and current key are still updated.
                var frame = GetDescendantFromName(Application.Current.MainWindow, "MainFrame") as Frame;
                if (frame != null)
                    frame.Source = _pagesByKey[pageKey];

                Parameter = parameter;
                _historic.Add(pageKey);
                // Navigating to the page already current still adds a history entry, but the
                // setter raises no PropertyChanged because the key is unchanged.
                CurrentPageKey = pageKey;
            }
        }

        public void Configure(string key, Uri pageType) {
            lock (_locker) {
                // Configuring an existing key replaces its URI instead of throwing.
                if (_pagesByKey.ContainsKey(key))
                    _pagesByKey[key] = pageType;
                else
                    _pagesByKey.Add(key, pageType);
            }
        }

        /// <summary>
        /// Depth-first search that checks each child's name before descending into it and returns
        /// the first match; a child that is not a FrameworkElement is skipped together with its
        /// whole subtree.
        /// </summary>
        private static FrameworkElement GetDescendantFromName(DependencyObject parent, string name)
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            if (count < 1)
                return null;

            for (var i = 0; i < count; i++)
            {
                var frameworkElement = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (frameworkElement == null) {
                    continue;
                }

                if (frameworkElement.Name == name)
                    return frameworkElement;

                frameworkElement = GetDescendantFromName(frameworkElement, name);
                if (frameworkElement != null)
                    return frameworkElement;
            }

            return null;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
