/*
 * Holds the sample data shared by the design view models: two fax lines with filled-in settings,
 * and the list of lock-screen delay choices.
 */
using System;
using PrireNia.Common;
using PrireNia.Common.Dto;
using PrireNia.Dashboard.ViewModels.ListItems;

namespace PrireNia.Dashboard.ViewModels.Design {
    public static class CommonData {
        #region Properties

        /// <summary>
        /// Expression-bodied, so every read builds a new array of new view models and takes
        /// DateTime.Now at that moment. The relative times therefore stay the same distance in the
        /// past however late the data is read, such as two minutes for LastCheckDate. Callers that
        /// index [0] depend on the array holding its two entries.
        /// </summary>
        public static FaxViewModel[] FaxList =>
            new[] {
                new FaxViewModel(new FaxDevice {
                    Name = "Fax Line 1",
                    Number = 3332223333
                }) {
                    Settings = new FaxUiSettings {
                        IsSaveEnabled = true,
                        PrimaryFolder = @"c:\Temp\PrireNia\Storage\Fax1\Primary",
                        BackupFolder = @"c:\Temp\PrireNia\Storage\Fax1\Backup",
                        RemoveFaxAfterSave = false,

                        FileNameTemplate = "Fax1 {yyyy-MM-dd HH_mm_ss}",
                        FileFormat = FaxFormat.Tiff,
                        LastCheckDate = DateTime.Now.AddMinutes(-2),
                        LastSaveDate = DateTime.Now.AddMinutes(-8),

                        IsPrintEnabled = true,
                        PrinterName = "WorkCentre 3045NI-F78D9E",
                        LastPrintDate = DateTime.Now.AddMinutes(-23),
                        SavedFaxFiles = 1234567890
                    }
                },
                new FaxViewModel(new FaxDevice {
                    Name = "Fax Line 2",
                    Number = 3334445555
                }) {
                    Settings = new FaxUiSettings {
                        IsSaveEnabled = true,
                        PrimaryFolder = @"c:\Temp\PrireNia\Storage\Fax2\Primary",
                        BackupFolder = @"c:\Temp\PrireNia\Storage\Fax2\Backup",
                        RemoveFaxAfterSave = false,

                        FileNameTemplate = "Fax2 {yyyy-MM-dd HH_mm_ss}",
                        FileFormat = FaxFormat.Pdf,
                        LastCheckDate = DateTime.Now.AddMinutes(-2),
                        LastSaveDate = DateTime.Now.AddMinutes(-18),

                        IsPrintEnabled = false,
                        PrinterName = "WorkCentre 3045NI-F78D9E",
                        LastPrintDate = DateTime.Now.AddHours(-3.5),
                        SavedFaxFiles = 23456789
                    }
                }
            };

        /// <summary>
        /// A static field rather than a property, so every reader shares this one array and its
        /// objects. Each number matches its label in minutes; for example, "1hour" pairs with 60.
        /// </summary>
        public static LockScreenDelayVm[] LockScreenDelayList = {
      new LockScreenDelayVm("1min", 1),
      new LockScreenDelayVm("5min", 5),
      new LockScreenDelayVm("10min", 10),
      new LockScreenDelayVm("20min", 20),
      new LockScreenDelayVm("1hour", 60)
    };

        #endregion
    }
}
