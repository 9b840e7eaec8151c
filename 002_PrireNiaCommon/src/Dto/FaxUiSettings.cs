using System;

namespace PrireNia.Common.Dto
{
    /// <summary>
    /// A fax line's settings as the dashboard shows them, with the folders' free space and the
    /// count of saved files; IsInitialized is false for a line the service doesn't know.
    /// </summary>
    public class FaxUiSettings
    {
        public Guid Id { get; set; }

        public bool IsInitialized { get; set; }

        public DateTime LastCheckDate { get; set; }

        public bool IsSaveEnabled { get; set; }

        public string PrimaryFolder { get; set; }

        public long PrimaryFolderFreeSpace { get; set; }

        public string BackupFolder { get; set; }

        public long BackupFolderFreeSpace { get; set; }

        public bool RemoveFaxAfterSave { get; set; }

        public string FileNameTemplate { get; set; }

        public FaxFormat FileFormat { get; set; }

        public DateTime LastSaveDate { get; set; }

        public bool IsPrintEnabled { get; set; }

        public string PrinterName { get; set; }

        public DateTime LastPrintDate { get; set; }

        public int SavedFaxFiles { get; set; }
    }
}
