/*
 * Contract for the remote fax service, where every call takes a user name and password. Except for
 * Authenticate, results come back as a tuple of data and an error string. Listing, file download
 * and removal are asynchronous and take a fax device id and a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PrireNia.Common.Dto;
using PrireNia.Common.Dto.PrireNia;

namespace PrireNia.Common.Services.Interfaces
{
    public interface IPrireNiaService
    {
        bool Authenticate(string userName, string password);

        (AccountInfo accountInfo, string error) GetAccountInfo(string userName, string password);

        (FaxDevice[] list, string error) GetFaxDevicesList(string userName, string password);

        /// <summary>
        /// Both the inbound flag and the start date narrow the list.
        /// </summary>
        Task<(FaxDocument[] list, string error)> GetFaxList(string userName, string password, Guid faxDeviceId, DateTime startDate, bool inbound, CancellationToken cancelToken);

        Task<(FaxPage[] pages, string error)> GetFaxDocumentFiles(string userName, string password, Guid faxDeviceId, FaxIdItem faxItemId, FaxFormat faxFormat, CancellationToken cancelToken);

        /// <summary>
        /// Returns only the error string, with no data part.
        /// </summary>
        Task<string> MarkFaxDocumentAsRemoved(string userName, string password, Guid faxDeviceId, FaxIdItem faxItemId, CancellationToken cancelToken);
    }
}
