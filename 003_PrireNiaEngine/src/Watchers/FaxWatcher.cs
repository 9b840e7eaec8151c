/*
 * Polls one fax device account on the base watcher's period, saving new faxes to disk and printing
 * them. Each pass checks free space in the primary and backup folders and fetches the fax list
 * starting at the stored last-read date. For each fax it then fetches the pages, saves them,
 * prints them and optionally marks the fax removed, and finally copies the resulting dates back
 * into the shared device settings object. StartResync stops the watcher, resets the last-read date
 * and restarts it with a resync flag, which switches reporting from FaxListProcessed to the resync
 * progress, finished and error events.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PdfiumViewer;
using PrireNia.Common;
using PrireNia.Common.Dto;
using PrireNia.Common.Dto.PrireNia;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Watchers;
using PrireNia.Engine.Services.Interface;
using PrireNia.Engine.Watchers.Interfaces;

namespace PrireNia.Engine.Watchers
{
    public class FaxWatcher : Watcher, IFaxWatcher
    {
        #region Constant and static fields

        /// <summary>
        /// Passed to the base Watcher constructor as its period.
        /// </summary>
        public static readonly TimeSpan WatcherPeriod = TimeSpan.FromMinutes(5);

        #endregion

        #region Events
        public event EventHandler<FaxProcessInfo> FaxListProcessed;
        public event EventHandler ResyncStarted;
        public event EventHandler<ResyncProgressData> ResyncProgressChanged;
        public event EventHandler<ResyncFinishedData> ResyncFinished;
        public event EventHandler<string> ResyncErrorOccured;
        #endregion

        #region Private fields

        private readonly ILogService _logService;
        private readonly IPrireNiaService _faxService;
        private readonly IStorageDevicesService _storageDevicesService;
        /// <summary>
        /// A mutable settings object shared with the caller. Passes read LastReadDate from it and
        /// write LastCheckDate, LastReadDate, LastSaveDate and LastPrintDate back into it, so
        /// whoever holds the object sees the progress.
        /// </summary>
        private readonly FaxDeviceSettings _settings;

        /// <summary>
        /// Set by StartResync and cleared on the resync finish, error and low-space paths. It
        /// changes the file-existence check, the logging text and which events fire.
        /// </summary>
        private bool _isResync;

        #endregion

        #region Constructor

        public FaxWatcher(
            ILogService logService,
            IPrireNiaService faxService,
            IStorageDevicesService storageDevicesService,
            FaxDeviceSettings settings
        ) : base(WatcherPeriod)
        {
            _logService = logService;
            _faxService = faxService;
            _storageDevicesService = storageDevicesService;
            _settings = settings;
        }

        #endregion

        public Guid DeviceId => _settings.DeviceId;

        /// <summary>
        /// Returns an empty string on success or the exception message on failure, so callers test
        /// the result for emptiness instead of catching.
        /// </summary>
        public string StartResync()
        {
            var messagePrefix = $"Fax device {_settings.DeviceName}";
            _logService.Trace($"{messagePrefix}: start to resync...");

            try
            {
                // A cancellation raised while stopping the running pass is expected; it is ignored
                // so that the restart still happens.
                StopAndWaitFinish();
                _logService.Trace($"{messagePrefix}: watcher stopped successfully");
            }
            catch (OperationCanceledException)
            {
                /* do nothing */
            }

            try
            {
                // MinValue makes the next list request start from the earliest date. It also marks
                // the pass as a first processing, so ProcessFaxList saves those faxes without
                // printing them.
                _settings.LastReadDate = DateTime.MinValue;

                _isResync = true;
                Start();
                ResyncStarted?.Invoke(this, EventArgs.Empty);
                _logService.Trace($"{messagePrefix}: resync started successfully");

                return string.Empty;
            }
            catch (Exception ex)
            {
                _logService.Error(ex, "FaxWatcher.StartResync() error");
                return ex.Message;
            }
        }

        /// <summary>
        /// Actual check period will be WatcherPeriod.
        /// </summary>
        protected override async Task WatcherAction(CancellationToken cancelToken)
        {
            // With neither folder having enough space the pass stops at once, after
            // CheckEnoughSpace has logged the problem. Otherwise the pass lists, processes and
            // saves results, then raises one of the three outcome events.
            var devMessagePrefix = $"Fax device {_settings.DeviceName}" + (_isResync ? " resync" : "");

            var (enoughPrimarySpace, enoughBackupSpace) = CheckEnoughSpace(devMessagePrefix);
            if (!enoughPrimarySpace && !enoughBackupSpace)
                return;

            cancelToken.ThrowIfCancellationRequested();

            // The request starts at the stored LastReadDate. A null result means the request
            // failed; an empty array means there is nothing new.
            var faxList = await GetFaxList(devMessagePrefix, cancelToken, _settings.LastReadDate);

            var faxProcessInfo = new FaxProcessInfo
            {
                FaxDeviceId = _settings.DeviceId,
                LastReadDate = _settings.LastReadDate,
                LastCheckDate = _settings.LastCheckDate,
                LastPrintDate = _settings.LastPrintDate,
                LastSaveDate = _settings.LastSaveDate,
                SuccessCount = 0,
                ErrorCount = 0,
                ExistCount = 0,
                SavedFilesCount = 0,
                PrintErrorOccurs = false
            };
            // With an empty or failed list, no dates are saved. Listeners still receive the
            // unchanged info, the resync finish, or for a failed resync list its error.
            if (faxList != null && faxList.Length != 0)
            {
                // faxProcessInfo is updated in place, and its dates reach the settings only
                // through SaveProcessResults. If a cancellation propagates out of this call, that
                // step is skipped and the settings keep their old dates.
                await ProcessFaxList(faxProcessInfo, faxList, devMessagePrefix, enoughPrimarySpace,
                    enoughBackupSpace, cancelToken, _settings.IsPrintEnabled);

                SaveProcessResults(faxProcessInfo, devMessagePrefix);
            }

            // A null list during a resync ends it with an error, while an empty list finishes the
            // resync with zero faxes.
            if (_isResync && faxList == null)
            {
                _isResync = false;
                ResyncErrorOccured?.Invoke(this, "Couldn't get fax list");
            }
            else if (_isResync)
                SendResyncFinishedData(faxList, devMessagePrefix);
            else
                FaxListProcessed?.Invoke(this, faxProcessInfo);
        }

        /// <summary>
        /// Logs every exception it receives. Only during a resync does it also clear the flag and
        /// report the message through ResyncErrorOccured.
        /// </summary>
        protected override void HandleWatchException(Exception ex)
        {
            _logService.Error(ex, _settings.DeviceName + " FaxWatcher.HandleWatchException() error");

            if (!_isResync)
                return;

            _isResync = false;
            ResyncErrorOccured?.Invoke(this, ex.Message);
        }

        /// <summary>
        /// A folder has enough space when the storage service reports exactly -1073741824, or more
        /// than 500 * 1024 * 1024 = 524,288,000 bytes; for example 600 MB free counts as enough and
        /// 400 MB does not. Only when both folders fall short does it log, clear the resync flag,
        /// raise ResyncErrorOccured and return (false, false).
        /// </summary>
        private (bool enoughPrimarySpace, bool enoughBackupSpace) CheckEnoughSpace(string devMessagePrefix)
        {
            var primaryFreeSpace = _storageDevicesService.GetFreeSpace(_settings.PrimaryFolder);
            var backupFreeSpace = _storageDevicesService.GetFreeSpace(_settings.BackupFolder);
            var enoughPrimarySpace = primaryFreeSpace == -1073741824
                                     || primaryFreeSpace > 500 * 1024
                                     * 1024; //(MB, to Bytes)
            var enoughBackupSpace = backupFreeSpace == -1073741824
                                    || backupFreeSpace > 500 * 1024 * 1024; //(MB, to Bytes)
            if (enoughPrimarySpace || enoughBackupSpace)
                return (enoughPrimarySpace, enoughBackupSpace);

            var suffix = _isResync ? "resync is canceled" : "fax processing is off";
            _logService.TraceWarn(
                devMessagePrefix + ": Too low free space on both primary and backup folders, " + suffix);

            _isResync = false;
            ResyncErrorOccured?.Invoke(this, "Too low free space on both primary and backup folders");

            return (false, false);
        }

        /// <summary>
        /// Returns the list sorted oldest first, or null when the service reports an error, returns
        /// null documents or throws; cancellation is rethrown so the pass stops.
        /// </summary>
        private async Task<FaxDocument[]> GetFaxList(string messagePrefix, CancellationToken cancelToken,
            DateTime startDate = new DateTime())
        {
            try
            {
                var (faxDocs, errorMessage) = await _faxService.GetFaxList(
                    _settings.UserName,
                    _settings.Password,
                    _settings.DeviceId,
                    startDate,
                    true,
                    cancelToken
                );
                // Stamped after every completed request, even one that returns an error message,
                // so this date records the attempt, not a success.
                _settings.LastCheckDate = DateTime.Now;
                if (string.IsNullOrEmpty(errorMessage))
                {
                    if (faxDocs == null)
                        return null;

                    if (_isResync)
                    {
                        // During a resync the total is announced with zero processed before any
                        // fax is handled, and this happens for an empty list too.
                        var data = new ResyncProgressData {Total = faxDocs.Length, Processed = 0};
                        ResyncProgressChanged?.Invoke(this, data);
                    }

                    if (faxDocs.Length == 0)
                        return faxDocs;

                    _logService.Trace($"{messagePrefix}: new {faxDocs.Length} fax(es) found.");

                    // Sorting oldest first means LastReadDate, which is set from each fax in turn,
                    // ends at the date of the newest fax in the list.
                    return faxDocs
                        .OrderBy(fid => fid.ItemId.Date)
                        .ToArray();
                }

                var logMessage = _settings.DeviceName + " FaxWatcher.GetFaxList() error. Couldn't get fax list. " +
                                 errorMessage + ".";
                _logService.Error(logMessage);
                return null;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logService.Error(ex, _settings.DeviceName + " FaxWatcher.GetFaxList() error");
                return null;
            }
        }

        private async Task ProcessFaxList(FaxProcessInfo faxProcessInfo, FaxDocument[] faxList, string devMessagePrefix,
            bool enoughPrimarySpace, bool enoughBackupSpace, CancellationToken cancelToken,
            bool isPrintEnabled = false)
        {
            // The settings are only updated later, in SaveProcessResults, so every fax in a resync
            // or first-pass list is treated as first processing.
            var isFirstProcessing = _settings.LastReadDate == DateTime.MinValue;

            var resyncProgressData = new ResyncProgressData {Total = faxList.Length, Processed = 0};

            foreach (var faxDocument in faxList)
            {
                try
                {
                    var docMessagePrefix =
                        $"{devMessagePrefix}, fax item (ID: {faxDocument.ItemId.Id}, date: {faxDocument.ItemId.Date})";

                    // Set before the fax is handled, so faxes that already exist, have no content
                    // or fail still move the read date forward.
                    faxProcessInfo.LastReadDate = faxDocument.ItemId.Date;

                    var fileName = GetFileName(faxDocument.ItemId.Date);
                    // An existing fax is skipped entirely: nothing is fetched, saved, printed or
                    // removed, and it counts in ExistCount, not in SuccessCount.
                    var alreadyExist = CheckFileExist(fileName);
                    if (alreadyExist)
                    {
                        _logService.Trace(docMessagePrefix + ": fax is already exists as " + fileName);
                        faxProcessInfo.ExistCount++;
                        continue;
                    }

                    var faxDocumentPages =
                        await GetFaxDocumentFiles(faxDocument.ItemId, docMessagePrefix, cancelToken);

                    // A fax with no content is skipped and counts as neither a success nor an
                    // error.
                    if (faxDocumentPages == null || faxDocumentPages.Length == 0)
                        continue;

                    var savedCopies = 0;
                    if (_settings.IsSaveEnabled)
                    {
                        // Only primary-folder saves count toward SavedFilesCount. A backup save
                        // counts only as a copy for the removal below.
                        if (enoughPrimarySpace)
                            faxProcessInfo.SavedFilesCount += savedCopies = SaveFaxFiles(faxDocumentPages, fileName, docMessagePrefix,
                                true);
                        // After this line savedCopies is 0, 1 or 2, one for each folder write that
                        // succeeded.
                        if (enoughBackupSpace)
                            savedCopies += SaveFaxFiles(faxDocumentPages, fileName, docMessagePrefix, false);

                        faxProcessInfo.LastSaveDate = DateTime.Now;
                    }

                    // On a first-processing or resync pass, faxes are saved but never printed; on
                    // other passes printing also requires isPrintEnabled.
                    if (isFirstProcessing)
                    {
                        var suffix = _isResync ? "a resync process" : "a first processing after FaxWatcher creating";
                        _logService.Trace(docMessagePrefix + $": fax is not printed because it is {suffix}");
                    }
                    else if (isPrintEnabled)
                    {
                        // PrintFaxDocument returns false only when printing setup fails. Failures
                        // on single pages are logged inside it and still return true.
                        var printError = !PrintFaxDocument(faxDocumentPages, docMessagePrefix, cancelToken);
                        if (printError)
                            faxProcessInfo.PrintErrorOccurs = true;

                        faxProcessInfo.LastPrintDate = DateTime.Now;
                    }

                    // A fax is removed from the account only when saving is enabled and at least
                    // one copy of it was written.
                    if (_settings.RemoveFaxAfterSave && _settings.IsSaveEnabled && savedCopies > 0)
                    {
                        // If this call fails, the catch below counts the fax as an error, even
                        // though its files were already saved.
                        await _faxService.MarkFaxDocumentAsRemoved(
                            _settings.UserName,
                            _settings.Password,
                            _settings.DeviceId,
                            faxDocument.ItemId,
                            cancelToken
                        );
                        _logService.Trace(docMessagePrefix + ": fax marked as deleted.");
                    }

                    faxProcessInfo.SuccessCount++;

                    // Runs only after a fax has been handled successfully; faxes that are skipped
                    // or that fail never reach this line.
                    GC.Collect();
                }
                catch (OperationCanceledException)
                {
                    // A cancellation leaves the loop at once, skipping the error count and the
                    // progress event.
                    throw;
                }
                catch (Exception ex)
                {
                    var body = _settings.DeviceName + " FaxWatcher.WatcherAction() " +
                               (_isResync ? "resync " : "") +
                               "error";
                    var suffix =
                        $"fax ID: {faxDocument.ItemId.Id}, faxDate: {faxDocument.ItemId.Date}";
                    _logService.Error(ex, $"{body} ({suffix})");

                    faxProcessInfo.ErrorCount++;
                }

                // Checked after each fax that was handled or that failed. A cancellation that
                // PrintFaxDocument swallowed still stops the list here, because the token stays
                // cancelled.
                cancelToken.ThrowIfCancellationRequested();

                if (!_isResync)
                    continue;

                // During a resync, progress is raised after successful and failed faxes. Faxes
                // skipped by the continue statements above bypass this line, and the cancellation
                // check too.
                resyncProgressData.Processed++;
                ResyncProgressChanged?.Invoke(this, resyncProgressData);
            }
        }

        /// <summary>
        /// Outside a resync with printing enabled this always returns false, so every listed fax is
        /// fetched. Otherwise a fax exists only when it is found in both folders, and a folder that
        /// is not set counts as found; with neither folder set, every fax counts as existing.
        /// </summary>
        private bool CheckFileExist(string fileName)
        {
            if (!_isResync && _settings.IsPrintEnabled)
                return false;

            var existInPrimaryFolder = string.IsNullOrEmpty(_settings.PrimaryFolder) ||
                                       CheckFileExist(fileName, true);
            var existInBackupFolder = string.IsNullOrEmpty(_settings.BackupFolder) ||
                                      CheckFileExist(fileName, false);

            return existInPrimaryFolder && existInBackupFolder;
        }

        private bool CheckFileExist(string fileName, bool inPrimary)
        {
            var dir = inPrimary ? _settings.PrimaryFolder : _settings.BackupFolder;
            // The full path is built with a backslash separator, the same way SaveFaxFiles builds
            // it.
            var fullName = dir + "\\" + fileName;
            return File.Exists(fullName);
        }

        /// <summary>
        /// Copies the three result dates into the settings only when at least one of them differs,
        /// and logs them when it does. The summary of counts is logged on every call; LastCheckDate
        /// is not touched here, because GetFaxList sets it directly.
        /// </summary>
        private void SaveProcessResults(FaxProcessInfo faxProcessInfo, string devMessagePrefix)
        {
            var isSettingsSaved = _settings.LastReadDate != faxProcessInfo.LastReadDate
                                  || _settings.LastSaveDate != faxProcessInfo.LastSaveDate
                                  || _settings.LastPrintDate != faxProcessInfo.LastPrintDate;
            if (isSettingsSaved)
            {
                _settings.LastReadDate = faxProcessInfo.LastReadDate;
                _settings.LastSaveDate = faxProcessInfo.LastSaveDate;
                _settings.LastPrintDate = faxProcessInfo.LastPrintDate;
                _logService.Trace($"{devMessagePrefix}: settings changes saved successfully " +
                                  $"(last read: {_settings.LastReadDate:G}, last save: {_settings.LastSaveDate:G}, last print: {_settings.LastPrintDate:G})");
            }

            var errSuffix = faxProcessInfo.ErrorCount == 0
                ? ""
                : $", {faxProcessInfo.ErrorCount} fax(es) processed with errors";
            var existSuffix = faxProcessInfo.ExistCount == 0
                ? ""
                : $", {faxProcessInfo.ExistCount} fax(es) already exist";
            _logService.Trace(
                $"{devMessagePrefix}: {faxProcessInfo.SuccessCount} fax(es) processed successfully{errSuffix}{existSuffix}.");
        }

        /// <summary>
        /// Returns null when the service reports an error or no content, and logs only the error
        /// case. Exceptions from the service propagate to the per-fax catch in ProcessFaxList.
        /// </summary>
        private async Task<FaxPage[]> GetFaxDocumentFiles(FaxIdItem faxItemId, string messagePrefix,
            CancellationToken cancelToken)
        {
            var (faxDocumentFiles, errorMessage) = await _faxService.GetFaxDocumentFiles(
                _settings.UserName,
                _settings.Password,
                _settings.DeviceId,
                faxItemId,
                _settings.FileFormat,
                cancelToken
            );
            if (string.IsNullOrEmpty(errorMessage))
            {
                if (faxDocumentFiles == null)
                    return null;

                _logService.Trace(messagePrefix + ": fax content retrieved successfully");
                return faxDocumentFiles;
            }

            var logMessage = _settings.DeviceName + " FaxWatcher.GetFaxDocumentFiles() error. Couldn't get fax content. "
                             + errorMessage + ".";
            _logService.Error(logMessage);
            return null;
        }

        /// <summary>
        /// Writes the bytes of the first page as the whole file, overwriting any existing file of
        /// that name. Returns 1 on success and 0 when the folder is not set or the write fails, so
        /// callers can add up the copies.
        /// </summary>
        private int SaveFaxFiles(FaxPage[] faxDocumentPages, string fileName, string messagePrefix, bool toPrimary)
        {
            var result = 0;
            var dirName = toPrimary ? _settings.PrimaryFolder : _settings.BackupFolder;
            if (string.IsNullOrEmpty(dirName))
                return 0;

            var dirType = toPrimary ? "primary folder" : "backup folder";

            var fileFullName = dirName + "\\" + fileName;
            try
            {
                File.WriteAllBytes(fileFullName, faxDocumentPages[0].Bytes);
                _logService.Trace(messagePrefix + $": file {fileFullName} saved successfully to {dirType}");
                result++;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var message = $"{messagePrefix} couldn't save fax file {fileFullName} to {dirType}";
                var body = _settings.DeviceName + " FaxWatcher.SaveFaxFiles() " +
                           (_isResync ? "resync " : "") +
                           "error. " + message + ".";
                _logService.Error(ex, body);
            }

            return result;
        }

        /// <summary>
        /// Replaces the {ToNumber}, {Date} and {Time} placeholders in FileNameTemplate and appends
        /// the format name in lower case. For example, a fax at 14:03:07 turns {Time} into
        /// 14_03_07, and a format named Pdf gives the extension .pdf.
        /// </summary>
        private string GetFileName(DateTime faxDate)
        {
            var toNumber = _settings.DeviceToNumber;

            var date = faxDate.ToString("yyyy-MM-dd");
            var time = faxDate.ToString("HH_mm_ss");

            var fileName = _settings.FileNameTemplate
                .Replace("{ToNumber}", toNumber.ToString())
                .Replace("{Date}", date)
                .Replace("{Time}", time);

            var fileExtension = _settings.FileFormat.ToString().ToLower();

            return fileName + "." + fileExtension;
        }

        /// <summary>
        /// Prints the pages one by one on the configured printer, sending PDF pages through
        /// PdfiumViewer and any other format as an image. A failed page is logged and skipped, and
        /// LastPrintDate in the settings is stamped after each page that prints; a cancellation
        /// between pages ends printing with a true result.
        /// </summary>
        private bool PrintFaxDocument(FaxPage[] faxDocumentPages, string messagePrefix, CancellationToken cancelToken)
        {
            try
            {
                var printerSettings = new PrinterSettings {PrinterName = _settings.PrinterName};
                var pageSettings = printerSettings.DefaultPageSettings;

                for (int pageIndex = 0; pageIndex < faxDocumentPages.Length; pageIndex++)
                {
                    var page = faxDocumentPages[pageIndex];

                    try
                    {
                        var stream = new MemoryStream(page.Bytes);
                        if (page.Format == FaxFormat.Pdf)
                        {
                            PrintPdf(printerSettings, pageSettings, stream);
                        }
                        else
                        {
                            PrintImage(printerSettings, pageSettings, stream);
                        }

                        _logService.Trace(messagePrefix + $": page {pageIndex + 1} printed successfully");
                        _settings.LastPrintDate = DateTime.Now;
                    }
                    catch (Exception exception)
                    {
                        var message = $"{messagePrefix} couldn't print page {pageIndex + 1}";
                        var body = _settings.DeviceName + " FaxWatcher.PrintFaxDocument() error. " + message;
                        _logService.Error(exception, body);
                    }

                    cancelToken.ThrowIfCancellationRequested();
                }

                return true;
            }
            catch (OperationCanceledException)
            {
                return true;
            }
            catch (Exception ex)
            {
                var message = messagePrefix + " couldn't print fax content";
                var body = _settings.DeviceName + " FaxWatcher.SaveFaxFiles() error. " + message;
                _logService.Error(ex, body);

                return false;
            }
        }

        private static void PrintPdf(PrinterSettings printerSettings, PageSettings pageSettings, Stream stream)
        {
            using (var document = PdfDocument.Load(stream))
            {
                using (var printDocument = document.CreatePrintDocument())
                {
                    printDocument.PrinterSettings = printerSettings;
                    printDocument.DefaultPageSettings = pageSettings;
                    // StandardPrintController sends output to the printer without showing a
                    // progress dialog.
                    printDocument.PrintController = new StandardPrintController();
                    printDocument.Print();
                }
            }
        }

        private static void PrintImage(PrinterSettings printerSettings, PageSettings pageSettings, Stream stream)
        {
            using (var printDocument = new PrintDocument())
            {
                printDocument.PrinterSettings = printerSettings;
                printDocument.DefaultPageSettings = pageSettings;
                printDocument.PrintController = new StandardPrintController();

                // Draws the image once at the top-left corner at its own size. HasMorePages stays
                // false, so each image gives a single printed sheet.
                printDocument.PrintPage += (s, e) =>
                {
                    var image = Image.FromStream(stream);
                    var point = new Point(0, 0);
                    e.Graphics.DrawImage(image, point);
                    image.Dispose();
                };

                printDocument.Print();
            }
        }

        /// <summary>
        /// Clears the resync flag first, then reports the last check time and the number of faxes
        /// in the list, counting a null list as zero.
        /// </summary>
        private void SendResyncFinishedData(FaxDocument[] faxList, string devMessagePrefix)
        {
            _isResync = false;

            var data = new ResyncFinishedData
            {
                LastCheckDate = _settings.LastCheckDate,
                FaxCount = faxList?.Length ?? 0
            };

            ResyncFinished?.Invoke(this, data);
            _logService.Trace(devMessagePrefix + ": resync finished successfully");
        }
    }
}
