/*
 * Information dialog window that its commands can close through ICloseable.
 */
using System.Windows;

namespace PrireNia.Dashboard.Views.Dialogs
{
    public partial class InfoMessageView : Window, ICloseable
    {
        public InfoMessageView()
        {
            InitializeComponent();
        }
    }
}
