/*
 * Wraps one fax device for display in a list. It shows the device name and number, plus a count of
 * saved fax files taken from optional UI settings. The count can be replaced or added to, and it
 * notifies the view when it changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight;
using PrireNia.Common.Dto;

namespace PrireNia.Dashboard.ViewModels.ListItems
{
    public class FaxViewModel : ViewModelBase
    {
        public FaxViewModel(FaxDevice device)
        {
            Device = device;
        }

        public FaxDevice Device { get; }

        public FaxUiSettings Settings { get; set; }

        public Guid Id => Device.Id;

        [SuppressMessage("ReSharper", "StringLiteralTypo", Justification = "Standard syntax")]
        public string FaxName => Device.Name;

        [SuppressMessage("ReSharper", "StringLiteralTypo", Justification = "Standard syntax")]
        public string FaxNumber => $"{Device.Name} - {Device.Number:(###) ###-####}";

        /// <summary>
        /// Shows "n/a" until Settings is assigned. The format only inserts group separators, so
        /// 1234567 becomes 1,234,567 under a comma-grouping culture, and zero still prints as 0
        /// because of the final digit placeholder.
        /// </summary>
        public string SyncFaxesCount => Settings?.SavedFaxFiles.ToString("#,###,###,##0") ?? "n/a";

        /// <summary>
        /// Adds savedFilesCount to the stored count when increment is true and replaces the count
        /// otherwise. Nothing happens while Settings is null, and no notification is raised in that
        /// case.
        /// </summary>
        public void UpdateSyncFaxesCount(int savedFilesCount, bool increment)
        {
            if (Settings == null) return;
            if (increment)
                Settings.SavedFaxFiles += savedFilesCount;
            else
                Settings.SavedFaxFiles = savedFilesCount;
            RaisePropertyChanged(() => SyncFaxesCount);
        }

        public override string ToString() => FaxNumber;
    }
}
