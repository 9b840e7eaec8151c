/*
 * Login page code-behind that copies the password box's secure content into the LoginViewModel on
 * each change, because the box's password can't be bound.
 */
using System.Windows;
using System.Windows.Controls;
using PrireNia.Dashboard.ViewModels.Controls;

namespace PrireNia.Dashboard.Views.Controls
{
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginViewModel viewModel)
                viewModel.Password = PasswordBox.SecurePassword;
        }
    }
}
