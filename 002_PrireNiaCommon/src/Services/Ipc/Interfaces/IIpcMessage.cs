/*
 * Data pack that also carries a command string.
 */
namespace PrireNia.Common.Services.Ipc.Interfaces
{
    public interface IIpcMessage : IIpcDataPack
    {
        string Command { get; }
    }
}
