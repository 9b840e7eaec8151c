/*
 * Holds the per-device fax settings array, which Newtonsoft.Json fills through the constructor
 * marked as its JSON constructor.
 */
using PrireNia.Common.Dto;
using Newtonsoft.Json;

namespace PrireNia.Engine.Dto
{
    public class ServiceSettings
    {
        [JsonConstructor]
        public ServiceSettings(FaxDeviceSettings[] faxWatcherSettings)
        {
            FaxWatcherSettings = faxWatcherSettings;
        }

        public FaxDeviceSettings[] FaxWatcherSettings { get; }
    }
}
