/*
 * Ends the WPF application through the current Application object, and does nothing when there is
 * none.
 */
using PrireNia.Dashboard.Helpers.Interfaces;

namespace PrireNia.Dashboard.Helpers
{
    public class QuitManager : IQuitManager
    {
        public void QuitApplication()
        {
            System.Windows.Application.Current?.Shutdown();
        }
    }
}
