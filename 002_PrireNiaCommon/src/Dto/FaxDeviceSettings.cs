using System;

namespace PrireNia.Common.Dto
{
    /// <summary>
    /// Everything the service keeps for one fax line: the account it polls, where and how its
    /// faxes are saved and printed, and the dates of the last passes.
    /// </summary>
    public class FaxDeviceSettings
    {
        public Guid DeviceId { get; set; }

        public string DeviceName { get; set; }

        public long DeviceToNumber { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public DateTime LastReadDate { get; set; }

        public DateTime LastCheckDate { get; set; }

        public bool IsSaveEnabled { get; set; }

        public string PrimaryFolder { get; set; }

        public string BackupFolder { get; set; }

        public bool RemoveFaxAfterSave { get; set; }

        public string FileNameTemplate { get; set; }

        public FaxFormat FileFormat { get; set; }

        public DateTime LastSaveDate { get; set; }

        public bool IsPrintEnabled { get; set; }

        public string PrinterName { get; set; }

        public DateTime LastPrintDate { get; set; }
    }
}
