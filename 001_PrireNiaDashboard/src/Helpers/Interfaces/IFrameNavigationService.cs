/*
 * Extends the MvvmLight navigation contract with a read-only Parameter value.
 */
using GalaSoft.MvvmLight.Views;

namespace PrireNia.Dashboard.Helpers.Interfaces
{
    public interface IFrameNavigationService : INavigationService
    {
        object Parameter { get; }
    }
}
