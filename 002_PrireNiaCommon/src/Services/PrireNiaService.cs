/*
 * Builds every call the same way: NewRequest attaches basic-auth credentials, the injected
 * IRestClient runs the request, and GetError turns any failed response into logged text. Results
 * come back as tuples that pair the data with that text, so callers test the error for null
 * instead of catching exceptions. The account and product calls block. The fax list, document and
 * delete calls are async and check the token after the await. The class keeps nothing between
 * calls but its two dependencies, so the credentials travel with each request.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using PrireNia.Common.Dto;
using PrireNia.Common.Dto.PrireNia;
using PrireNia.Common.Services.Interfaces;

namespace PrireNia.Common.Services
{
    /// <summary>
    /// Client of the fax provider's REST API under the RestClient's base URI; the README lists its
    /// routes. Every call sends the user's credentials by HTTP basic authentication. Failures come
    /// back as error text and are logged; only cancellation throws.
    /// </summary>
    public class PrireNiaService : IPrireNiaService
    {
        private readonly ILogService _logService;
        private readonly IRestClient _restClient;

        public PrireNiaService(ILogService logService, IRestClient restClient)
        {
            _logService = logService;
            _restClient = restClient;
        }

        /// <summary>
        /// A refused password and an unreachable server both give false here; the reason reaches
        /// only the log.
        /// </summary>
        public bool Authenticate(string userName, string password)
        {
            var response = _restClient.Execute(NewRequest("account", Method.GET, userName, password));
            return GetError(response, nameof(Authenticate)) == null;
        }

        public (AccountInfo accountInfo, string error) GetAccountInfo(string userName, string password)
        {
            var response = _restClient.Execute<AccountInfo>(NewRequest("account", Method.GET, userName, password));
            var error = GetError(response, nameof(GetAccountInfo));
            // On failure Data is dropped even if it was filled, so a caller never gets data
            // together with an error.
            return (error == null ? response.Data : null, error);
        }

        /// <summary>
        /// The account's products that receive faxes, as fax lines.
        /// </summary>
        public (FaxDevice[] list, string error) GetFaxDevicesList(string userName, string password)
        {
            var response = _restClient.Execute<F2EProduct[]>(NewRequest("products", Method.GET, userName, password));
            var error = GetError(response, nameof(GetFaxDevicesList));
            if (error != null)
                return (null, error);

            // Only products that ReceivesFaxes accepts become devices, and the order of the
            // remaining products is kept.
            var list = response.Data.Where(ReceivesFaxes).Select(p => new FaxDevice
            {
                Id = p.Id,
                Name = p.Name,
                Number = long.TryParse(new string((p.InboundNumber ?? "").Where(char.IsDigit).ToArray()), out var number) ? number : 0
            }).ToArray();
            return (list, null);
        }

        public async Task<(FaxDocument[] list, string error)> GetFaxList(string userName, string password, Guid faxDeviceId,
            DateTime startDate, bool inbound, CancellationToken cancelToken)
        {
            // The "s" format writes the date as sortable local text, such as 2026-03-04T14:05:09,
            // with no zone. The inbound flag alone chooses the direction value.
            var request = NewRequest("products/{productId}/faxes", Method.GET, userName, password)
                .AddUrlSegment("productId", faxDeviceId)
                .AddQueryParameter("startDate", startDate.ToString("s"))
                .AddQueryParameter("direction", inbound ? "inbound" : "outbound");
            var response = await _restClient.ExecuteAsync<FaxIdItem[]>(request, cancelToken);
            cancelToken.ThrowIfCancellationRequested();

            var error = GetError(response, nameof(GetFaxList));
            // Each returned id is wrapped in a FaxDocument with only ItemId set.
            return error == null ? (response.Data.Select(item => new FaxDocument { ItemId = item }).ToArray(), null) : (null, error);
        }

        /// <summary>
        /// The service answers a fax as one file in the asked format.
        /// </summary>
        public async Task<(FaxPage[] pages, string error)> GetFaxDocumentFiles(string userName, string password,
            Guid faxDeviceId, FaxIdItem faxItemId, FaxFormat faxFormat, CancellationToken cancelToken)
        {
            // The format is the enum member's name in lower case, so a member named Pdf is sent as
            // pdf.
            var request = NewRequest("products/{productId}/faxes/{faxId}/document", Method.GET, userName, password)
                .AddUrlSegment("productId", faxDeviceId)
                .AddUrlSegment("faxId", faxItemId.Id)
                .AddQueryParameter("format", faxFormat.ToString().ToLower());
            var response = await _restClient.ExecuteAsync(request, cancelToken);
            cancelToken.ThrowIfCancellationRequested();

            var error = GetError(response, nameof(GetFaxDocumentFiles));
            // The whole body becomes a single FaxPage, so on success the array always has exactly
            // one element, whatever the fax's page count.
            return error == null ? (new[] { new FaxPage { Bytes = response.RawBytes, Format = faxFormat } }, null) : (null, error);
        }

        public async Task<string> MarkFaxDocumentAsRemoved(string userName, string password, Guid faxDeviceId,
            FaxIdItem faxItemId, CancellationToken cancelToken)
        {
            var request = NewRequest("products/{productId}/faxes/{faxId}", Method.DELETE, userName, password)
                .AddUrlSegment("productId", faxDeviceId)
                .AddUrlSegment("faxId", faxItemId.Id);
            var response = await _restClient.ExecuteAsync(request, cancelToken);
            cancelToken.ThrowIfCancellationRequested();

            // Null means the service accepted the delete. Any other value is the logged error
            // text.
            return GetError(response, nameof(MarkFaxDocumentAsRemoved));
        }

        private static IRestRequest NewRequest(string resource, Method method, string userName, string password)
        {
            // Basic authentication sends "user:password" as UTF-8 bytes in Base64, prefixed with
            // "Basic ".
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            return new RestRequest(resource, method).AddHeader("Authorization", "Basic " + credentials);
        }

        private static bool ReceivesFaxes(F2EProduct product)
        {
            // Enum.TryParse is case-sensitive here, so a type or state written in other case, or
            // one that matches no member, excludes the product. The state is parsed only once the
            // type qualifies. Both FaxToEmail and FaxForward count, in the states OK or
            // OK_Cancelled.
            return Enum.TryParse(product.ProductType, out ProductType type)
                   && (type == ProductType.FaxToEmail || type == ProductType.FaxForward)
                   && Enum.TryParse(product.ProductState, out ProductState state)
                   && (state == ProductState.OK || state == ProductState.OK_Cancelled);
        }

        /// <summary>
        /// Null for a successful response, else its error text, which is logged.
        /// </summary>
        private string GetError(IRestResponse response, string methodName)
        {
            if (response.IsSuccessful)
                return null;

            // No status means no answer, and a success status an unreadable answer: both carry an
            // error message. Any other status is the service's refusal, with its text.
            var status = (int)response.StatusCode;
            // A refused login, for example, yields "401 Unauthorized: " followed by the body the
            // service sent. A transport failure yields status 0 and uses RestSharp's ErrorMessage.
            var error = status == 0 || status / 100 == 2
                ? response.ErrorMessage
                : $"{status} {response.StatusDescription}: {response.Content}";
            // The method name in the log line, such as PrireNiaService.GetFaxList(), tells which
            // call failed.
            _logService.Error($"PrireNiaService.{methodName}() error. {error}");
            return error;
        }
    }
}
