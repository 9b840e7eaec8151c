using System;

namespace PrireNia.Dashboard.Models.Services.Interfaces
{
    /// <summary>
    /// Raised when another start of the dashboard reaches this running one.
    /// </summary>
    public interface ISingleAppService
    {
        event EventHandler IsAlreadyStartedReceived;
    }
}
