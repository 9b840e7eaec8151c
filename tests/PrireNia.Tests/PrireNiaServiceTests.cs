/*
 * Runs the real PrireNiaService REST client against FaxServer.exe, a separate fax server process
 * under mono, covering login, line listing, fax listing, document download and removal, then one
 * engine pass against that server. FaxServerProcess writes an accounts file and fax files into a
 * fresh data folder, picks a free port, starts the server with the port and folder, and polls
 * until the port accepts connections. xUnit builds PrireNiaServiceTests anew for each test and
 * disposes it after, so every test gets its own server, killed at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PrireNia.Common;
using PrireNia.Common.Dto;
using PrireNia.Common.Services;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Xunit;

namespace PrireNia.Tests
{
    /// <summary>
    /// The stand-in fax server in a process of its own, serving a data folder made for each test.
    /// </summary>
    public sealed class FaxServerProcess : IDisposable
    {
        /// <summary>
        /// Id of the one product the tests expect as a fax line; its fax folders are named after
        /// it.
        /// </summary>
        public static readonly Guid LineId = new Guid("11111111-2222-3333-4444-555555555555");
        /// <summary>
        /// Field initializers run before the constructor body, so the folder exists when files are
        /// written into it.
        /// </summary>
        public readonly string DataFolder = EngineHost.NewFolder();
        public readonly string InboundFolder;
        private readonly Process _process;

        public FaxServerProcess()
        {
            // One account with three products: an open FaxToEmail line, a closed one and an open
            // BroadcastFax one. Only the first is expected back as a fax line, with its formatted
            // inbound number reduced to digits.
            File.WriteAllText(Path.Combine(DataFolder, "accounts.json"), @"[{
  ""UserName"": ""demo"", ""Password"": ""demo-pass"", ""AccountName"": ""Demo Account"",
  ""Products"": [
    { ""Id"": """ + LineId + @""", ""Name"": ""Front Desk"", ""ProductType"": ""FaxToEmail"", ""ProductState"": ""OK"", ""InboundNumber"": ""(333) 222-3333"" },
    { ""Id"": ""22222222-2222-3333-4444-555555555555"", ""Name"": ""Old Line"", ""ProductType"": ""FaxToEmail"", ""ProductState"": ""Closed"", ""InboundNumber"": ""3334445555"" },
    { ""Id"": ""33333333-2222-3333-4444-555555555555"", ""Name"": ""Broadcast"", ""ProductType"": ""BroadcastFax"", ""ProductState"": ""OK"", ""InboundNumber"": """" }
  ]}]");
            // Each file name holds the fax id, then a year-to-second timestamp after the
            // underscore, which the tests expect back as the fax's id and date.
            InboundFolder = Directory.CreateDirectory(Path.Combine(DataFolder, "faxes", LineId.ToString(), "inbound")).FullName;
            AddFax("inbound", "fax-1_20261201090000.pdf", "%PDF-1.4 one");
            AddFax("inbound", "fax-2_20261202100000.pdf", "%PDF-1.4 two");
            // One outbound fax lets the direction flag be checked.
            AddFax("outbound", "fax-9_20261203100000.pdf", "%PDF-1.4 sent");

            // Binding port 0 lets the system pick a free port; the listener is stopped at once so
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FaxServer.exe");
            // The server takes the port, then the data folder, as its arguments.
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{DataFolder}\"") { UseShellExecute = false });
            BaseUri = $"http://127.0.0.1:{port}/REST";
            // A refused connection throws SocketException, so polling goes on until the server
            // listens; WaitUntil gives up with TimeoutException after its default 20 seconds.
            EngineHost.WaitUntil(() =>
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            });
        }

        public string BaseUri { get; }

        /// <summary>
        /// direction is the subfolder beside "inbound", such as "outbound"; missing folders are
        /// created.
        /// </summary>
        public void AddFax(string direction, string fileName, string content)
        {
            var folder = Directory.CreateDirectory(Path.Combine(DataFolder, "faxes", LineId.ToString(), direction)).FullName;
            File.WriteAllText(Path.Combine(folder, fileName), content);
        }

        /// <summary>
        /// A PrireNiaService on a RestClient set up the way the service's Program sets it up.
        /// </summary>
        public PrireNiaService NewClient()
        {
            IRestClient restClient = new RestClient(BaseUri);
            // Switches the client's JSON handling to Newtonsoft.
            restClient.UseNewtonsoftJson();
            return new PrireNiaService(new LogService(), restClient);
        }

        public void Dispose()
        {
            // Waiting after Kill makes sure the process is gone before the next test starts its
            // own server.
            _process.Kill();
            _process.WaitForExit();
        }
    }

    public class PrireNiaServiceTests : IDisposable
    {
        private readonly FaxServerProcess _server = new FaxServerProcess();

        public void Dispose() => _server.Dispose();

        [Fact]
        public void RefusedCredentialsFailAndRightOnesGiveTheAccountName()
        {
            var client = _server.NewClient();

            // With a wrong password Authenticate fails and GetAccountInfo gives no account and an
            // error starting with the status code 401; an unknown user gets no line list.
            Assert.False(client.Authenticate("demo", "wrong"));
            var (refused, error) = client.GetAccountInfo("demo", "wrong");
            Assert.Null(refused);
            Assert.StartsWith("401", error);
            Assert.Null(client.GetFaxDevicesList("nobody", "demo-pass").list);

            Assert.True(client.Authenticate("demo", "demo-pass"));
            var (account, noError) = client.GetAccountInfo("demo", "demo-pass");
            Assert.Null(noError);
            Assert.Equal("Demo Account", account.AccountName);
        }

        [Fact]
        public void FaxLinesAreTheOpenProductsThatReceiveFaxes()
        {
            // Only the open FaxToEmail product passes, and its formatted number comes back as the
            // long 3332223333.
            var (list, error) = _server.NewClient().GetFaxDevicesList("demo", "demo-pass");

            Assert.Null(error);
            var line = Assert.Single(list);
            Assert.Equal(FaxServerProcess.LineId, line.Id);
            Assert.Equal("Front Desk", line.Name);
            Assert.Equal(3332223333, line.Number);
        }

        [Fact]
        public async System.Threading.Tasks.Task FaxListStartsAtTheDateInTheAskedDirection()
        {
            var client = _server.NewClient();

            // The start date is midnight on the second fax's day, so the earlier fax-1 is left out
            // and fax-2 at 10:00 is the only one returned.
            var (inbound, error) = await client.GetFaxList("demo", "demo-pass", FaxServerProcess.LineId,
                new DateTime(2026, 12, 2), true, CancellationToken.None);
            Assert.Null(error);
            var fax = Assert.Single(inbound).ItemId;
            Assert.Equal("fax-2", fax.Id);
            Assert.Equal(new DateTime(2026, 12, 2, 10, 0, 0), fax.Date);

            // MinValue as start and false for inbound list every outbound fax, here only fax-9.
            var (outbound, _) = await client.GetFaxList("demo", "demo-pass", FaxServerProcess.LineId,
                DateTime.MinValue, false, CancellationToken.None);
            Assert.Equal("fax-9", Assert.Single(outbound).ItemId.Id);
        }

        [Fact]
        public async System.Threading.Tasks.Task DocumentComesInTheFormatItIsHeldInAndOtherFormatsGiveAnError()
        {
            var client = _server.NewClient();
            var fax = new FaxIdItem { Id = "fax-1" };

            // fax-1 is held as PDF, so asking for PDF returns one page with the file's bytes.
            var (pages, error) = await client.GetFaxDocumentFiles("demo", "demo-pass", FaxServerProcess.LineId, fax,
                FaxFormat.Pdf, CancellationToken.None);
            Assert.Null(error);
            Assert.Equal("%PDF-1.4 one", System.Text.Encoding.ASCII.GetString(Assert.Single(pages).Bytes));
            Assert.Equal(FaxFormat.Pdf, pages[0].Format);

            // Asking for TIFF gives a null page array and an error text.
            var (none, tiffError) = await client.GetFaxDocumentFiles("demo", "demo-pass", FaxServerProcess.LineId, fax,
                FaxFormat.Tiff, CancellationToken.None);
            Assert.Null(none);
            Assert.Contains("Fax fax-1 is not held as tiff", tiffError);
        }

        [Fact]
        public async System.Threading.Tasks.Task RemovedFaxIsGoneFromTheAccount()
        {
            var client = _server.NewClient();

            // A null result means the removal worked; the same call for the now-gone fax returns
            // an error text.
            Assert.Null(await client.MarkFaxDocumentAsRemoved("demo", "demo-pass", FaxServerProcess.LineId,
                new FaxIdItem { Id = "fax-1" }, CancellationToken.None));

            var (list, _) = await client.GetFaxList("demo", "demo-pass", FaxServerProcess.LineId, DateTime.MinValue, true,
                CancellationToken.None);
            Assert.Equal(new[] { "fax-2" }, list.Select(d => d.ItemId.Id));
            Assert.NotNull(await client.MarkFaxDocumentAsRemoved("demo", "demo-pass", FaxServerProcess.LineId,
                new FaxIdItem { Id = "fax-1" }, CancellationToken.None));
        }

        [Fact]
        public void EngineSavesTheServersFaxesInBothFoldersAndRemovesThem()
        {
            // The engine reads the machine-wide settings file, so it is cleared first.
            EngineHost.DeleteSettings();
            var line = EngineHost.NewLine(saveEnabled: true, removeAfterSave: true);
            // Pointing the line at the server's product and demo login makes the engine fetch that
            // product's inbound faxes.
            line.DeviceId = FaxServerProcess.LineId;
            line.UserName = "demo";
            line.Password = "demo-pass";

            using (var dashboard = new DashboardPipe())
            using (var host = new EngineHost(_server.NewClient()))
            {
                host.ServiceTransmitter.SendMessage("SetFaxUiSettings", line);
                // Both inbound faxes are saved in one pass.
                Assert.Equal(2, dashboard.WaitFor("FaxProcessInfoCmd").GetData<FaxProcessInfo>().SuccessCount);
            }

            foreach (var folder in new[] { line.PrimaryFolder, line.BackupFolder })
            {
                // Names come from the default template with the line's number and each fax's
                // timestamp from its server file name.
                Assert.Equal("%PDF-1.4 one", File.ReadAllText(Path.Combine(folder, "Inbound-3332223333-2026-12-01-09_00_00.pdf")));
                Assert.Equal("%PDF-1.4 two", File.ReadAllText(Path.Combine(folder, "Inbound-3332223333-2026-12-02-10_00_00.pdf")));
            }
            // An empty inbound folder shows the engine had the server remove each saved fax.
            Assert.Empty(Directory.GetFiles(_server.InboundFolder));
        }
    }
}
