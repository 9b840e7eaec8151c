/*
 * Settings page code-behind that hands the PIN box's secure content to the SettingsViewModel's
 * LockPin on each change; with another DataContext the change is ignored.
 */
using System.Windows;
using System.Windows.Controls;
using PrireNia.Dashboard.ViewModels.Controls;

namespace PrireNia.Dashboard.Views.Controls
{
    public partial class SettingsPage : Page
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        private void OnPinChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is SettingsViewModel viewModel)
                viewModel.LockPin = PinBox.SecurePassword;
        }
    }
}
