// Stand-in for the fax provider's REST service, which can't be reached from here. It serves the
// routes PrireNiaService calls, on 127.0.0.1 at the port given, from the data folder given; the
// README describes the routes and the folder's layout. It checks the credentials on every call.
// Usage: FaxServer.exe PORT DATA_FOLDER
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FaxServer
{
    public static class Program
    {
        private const string DateFormat = "yyyyMMddHHmmss";
        private static string _dataFolder;

        public static void Main(string[] args)
        {
            _dataFolder = args[1];
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{int.Parse(args[0])}/");
            listener.Start();
            Console.WriteLine($"Fax server on {listener.Prefixes.First()} serving {Path.GetFullPath(_dataFolder)}");

            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            try
            {
                var account = FindAccount(request.Headers["Authorization"]);
                if (account == null)
                {
                    Answer(context, 401, "Invalid user name or password");
                    return;
                }

                var path = request.Url.AbsolutePath;
                Match match;
                if (request.HttpMethod == "GET" && path.EndsWith("/account"))
                    AnswerJson(context, new JObject { ["AccountName"] = account["AccountName"] });
                else if (request.HttpMethod == "GET" && path.EndsWith("/products"))
                    AnswerJson(context, account["Products"]);
                else if ((match = Regex.Match(path, "/products/([^/]+)/faxes(?:/([^/]+)(/document)?)?$")).Success)
                    ServeFaxes(context, account, match.Groups[1].Value, Uri.UnescapeDataString(match.Groups[2].Value),
                        match.Groups[3].Success);
                else
                    Answer(context, 404, $"No route {request.HttpMethod} {path}");
            }
            catch (Exception ex)
            {
                Answer(context, 500, ex.Message);
            }
        }

        private static void ServeFaxes(HttpListenerContext context, JToken account, string productId, string faxId, bool document)
        {
            var request = context.Request;
            if (!account["Products"].Any(p => string.Equals((string)p["Id"], productId, StringComparison.OrdinalIgnoreCase)))
            {
                Answer(context, 404, $"No product {productId} in this account");
                return;
            }

            var productFolder = Path.Combine(_dataFolder, "faxes", productId.ToLower());
            if (faxId == "")
            {
                var startDate = DateTime.Parse(request.QueryString["startDate"], CultureInfo.InvariantCulture);
                var folder = Path.Combine(productFolder, request.QueryString["direction"]);
                var faxes = (Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0])
                    .Select(ParseFaxFile)
                    .Where(f => f.Date >= startDate)
                    .GroupBy(f => f.Id)
                    .Select(g => g.First())
                    .OrderBy(f => f.Date)
                    .Select(f => new JObject { ["Id"] = f.Id, ["Date"] = f.Date.ToString("s") });
                AnswerJson(context, new JArray(faxes));
                return;
            }

            var files = Directory.Exists(productFolder)
                ? Directory.GetFiles(productFolder, "*", SearchOption.AllDirectories).Where(f => ParseFaxFile(f).Id == faxId).ToArray()
                : new string[0];
            if (document && request.HttpMethod == "GET")
            {
                var format = request.QueryString["format"];
                var file = files.FirstOrDefault(f => Path.GetExtension(f).TrimStart('.') == format);
                if (file == null)
                    Answer(context, 404, $"Fax {faxId} is not held as {format}");
                else
                    Answer(context, 200, File.ReadAllBytes(file), "application/octet-stream");
            }
            else if (!document && request.HttpMethod == "DELETE")
            {
                if (files.Length == 0)
                {
                    Answer(context, 404, $"No fax {faxId}");
                    return;
                }

                foreach (var file in files)
                    File.Delete(file);
                Answer(context, 200, "Deleted");
            }
            else
                Answer(context, 404, $"No route {request.HttpMethod} {request.Url.AbsolutePath}");
        }

        /// <summary>
        /// A fax file is named ID_yyyyMMddHHmmss.FORMAT.
        /// </summary>
        private static (string Id, DateTime Date) ParseFaxFile(string file)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            var separator = name.LastIndexOf('_');
            return (name.Substring(0, separator),
                DateTime.ParseExact(name.Substring(separator + 1), DateFormat, CultureInfo.InvariantCulture));
        }

        private static JToken FindAccount(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic "))
                return null;

            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
            var accounts = JArray.Parse(File.ReadAllText(Path.Combine(_dataFolder, "accounts.json")));
            return accounts.FirstOrDefault(a => (string)a["UserName"] == credentials[0]
                                                && credentials.Length == 2 && (string)a["Password"] == credentials[1]);
        }

        private static void AnswerJson(HttpListenerContext context, JToken json)
        {
            Answer(context, 200, Encoding.UTF8.GetBytes(json.ToString(Formatting.None)), "application/json");
        }

        private static void Answer(HttpListenerContext context, int status, string text)
        {
            Answer(context, status, Encoding.UTF8.GetBytes(text), "text/plain");
        }

        private static void Answer(HttpListenerContext context, int status, byte[] body, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
