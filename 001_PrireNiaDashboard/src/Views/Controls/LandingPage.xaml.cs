/*
 * Code-behind of the landing page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PrireNia.Dashboard.Views.Controls
{
    public partial class LandingPage : Page
    {
        public LandingPage()
        {
            InitializeComponent();
        }
    }
}
