/*
 * Contract for reading and writing the persisted service settings object.
 */
using PrireNia.Engine.Dto;

namespace PrireNia.Engine.Services.Interface
{
    public interface ILocalStorageService
    {
        ServiceSettings ReadSettings();
        void WriteSettings(ServiceSettings settings);
    }
}
