/*
 * Outcome of an initialize call; AlreadyStarted triggers shutdown in the locator.
 */
namespace PrireNia.Dashboard.Models
{
    public enum InitializeResult
    {
        AlreadyStarted = -1,
        Success = 0,
        Error = 1
    }
}
