/*
 * Main window code-behind that forwards loading, mouse and keyboard input and lock PIN changes to
 * the MainViewModel in its DataContext, and clears the PIN box when the view model empties its
 * PIN.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using PrireNia.Dashboard.ViewModels;

namespace PrireNia.Dashboard.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private MainViewModel ViewModel => DataContext as MainViewModel;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            if (!string.IsNullOrEmpty(ViewModel.AdHtml))
                AdBrowser.NavigateToString(ViewModel.AdHtml);
            // Subscribing before LoadedCommand runs means PIN changes raised during loading
            // already reach the box.
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            ViewModel.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// Every mouse or keyboard event runs the matching command; with no MainViewModel as
        /// DataContext the event is ignored.
        /// </summary>
        private void OnMouseInput(object sender, InputEventArgs e) => ViewModel?.MouseInputCommand.Execute(null);

        private void OnKeyboardInput(object sender, KeyEventArgs e) => ViewModel?.KeyboardInputCommand.Execute(null);

        private void OnLockPinChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.LockPin = LockPinBox.SecurePassword;
        }

        /// <summary>
        /// The view model clears its PIN after each unlock try, and the box follows.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Checking the box's own length skips Clear when the box is already empty.
            if (e.PropertyName == nameof(MainViewModel.LockPin) && ViewModel.LockPin?.Length == 0 && LockPinBox.SecurePassword.Length > 0)
                LockPinBox.Clear();
        }
    }
}
