using System;

namespace PrireNia.Common.Dto
{
    /// <summary>
    /// The outcome of one pass over a fax line's new faxes: its dates and counts.
    /// </summary>
    public class FaxProcessInfo
    {
        public Guid FaxDeviceId { get; set; }

        public DateTime LastReadDate { get; set; }

        public DateTime LastCheckDate { get; set; }

        public DateTime LastPrintDate { get; set; }

        public DateTime LastSaveDate { get; set; }

        public int SuccessCount { get; set; }

        public int ErrorCount { get; set; }

        public int ExistCount { get; set; }

        public int SavedFilesCount { get; set; }

        public bool PrintErrorOccurs { get; set; }
    }
}
