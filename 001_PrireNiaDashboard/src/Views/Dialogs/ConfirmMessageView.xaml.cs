/*
 * Confirmation dialog window; as an ICloseable, its commands can close it.
 */
using System.Windows;

namespace PrireNia.Dashboard.Views.Dialogs
{
    public partial class ConfirmMessageView : Window, ICloseable
    {
        public ConfirmMessageView()
        {
            InitializeComponent();
        }
    }
}
