/*
 * Code-behind of the service-not-running page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PrireNia.Dashboard.Views.Controls
{
    public partial class ServiceNotRunPage : Page
    {
        public ServiceNotRunPage()
        {
            InitializeComponent();
        }
    }
}
