/*
 * Contract for ending the application, resolved from the container wherever shutdown is needed.
 */
namespace PrireNia.Dashboard.Helpers.Interfaces
{
    public interface IQuitManager
    {
        void QuitApplication();
    }
}
