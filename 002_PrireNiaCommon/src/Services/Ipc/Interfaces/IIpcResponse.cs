/*
 * Data pack that also reports whether the call succeeded.
 */
namespace PrireNia.Common.Services.Ipc.Interfaces
{
    public interface IIpcResponse : IIpcDataPack
    {
        bool Success { get; }
    }
}
