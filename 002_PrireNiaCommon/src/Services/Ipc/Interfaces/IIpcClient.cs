/*
 * Named client that sends JSON text and returns the reply, either synchronously or asynchronously.
 */
using System.Threading.Tasks;

namespace PrireNia.Common.Services.Ipc.Interfaces
{
    public interface IIpcClient
    {
        string Name { get; }

        Task<string> SendAsync(string json);

        string Send(string json);
    }
}
