/*
 * Fax line dialog window; implementing ICloseable lets its view model close it.
 */
using System.Windows;

namespace PrireNia.Dashboard.Views.Dialogs
{
    public partial class ChooseFaxLineView : Window, ICloseable
    {
        public ChooseFaxLineView()
        {
            InitializeComponent();
        }
    }
}
