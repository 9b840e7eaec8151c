using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using PrireNia.Common.Services.Ipc.Interfaces;

namespace PrireNia.Common.Services.Ipc.NamedPipes
{
    /// <summary>
    /// Sends each message on a connection of its own, in byte mode: the message and the reply are
    /// each written as one length-prefixed UTF-8 string.
    /// </summary>
    public class NamedPipeClient : IIpcClient
    {
        /// <summary>
        /// Connect throws TimeoutException when no listener answers within this time.
        /// </summary>
        private const int ConnectTimeout = 1000;

        public NamedPipeClient(string pipeName)
        {
            Name = pipeName;
        }

        public string Name { get; }

        public Task<string> SendAsync(string json)
        {
            return Task.Run(() => Send(json));
        }

        public string Send(string json)
        {
            using (var pipe = new NamedPipeClientStream(".", Name, PipeDirection.InOut))
            {
                pipe.Connect(ConnectTimeout);

                var writer = new BinaryWriter(pipe, Encoding.UTF8, true);
                writer.Write(json);
                writer.Flush();

                return new BinaryReader(pipe, Encoding.UTF8, true).ReadString();
            }
        }
    }
}
