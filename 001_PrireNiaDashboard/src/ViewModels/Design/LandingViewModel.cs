/*
 * Fills the landing page with sample print and save settings, and gives its commands can-execute
 * checks that read those settings. The values are plain auto-properties, so nothing notifies the
 * view when a settable one changes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using PrireNia.Common;

namespace PrireNia.Dashboard.ViewModels.Design
{
  public class LandingViewModel : ViewModelBase
  {
    #region Constructors

    public LandingViewModel()
    {
      IsVisible = true;
      IsPrintEnabled = false;
      PrintersList = new[] {
        "WorkCentre 3045NI-F78D9E",
        "OneNote for Window 10",
        "Microsoft Print to PDF"
      };
      // PrintersList must be filled before this index; its first entry becomes the selection.
      SelectedPrinter = PrintersList[0];
      PrinterHasIssue = true;
      SinceLastPrint = "3m";
      ViewPrintQueueCommand = new RelayCommand(() => { });

      IsSaveEnabled = true;
      FileFormatList = new[] { FaxFormat.Tiff, FaxFormat.Pdf };
      SelectedFileFormat = FileFormatList[0];
      PrimaryDriveFreeSpace = 21.335;
      PrimaryDriveFolder = @"\\FS1\Incoming\3334445555";
      BackupDriveFreeSpace = -1;
      BackupDriveFolder = @"D:\Backup\Inc\3334445555";
      DeleteFaxAfterProcess = true;
      SinceLastSave = "2h 31m";
      IsResync = false;
      // Computed once here from the values just set, so true && !false gives true. Later changes
      // to IsSaveEnabled do not update it.
      IsDeleteFaxEnabled = IsSaveEnabled && !IsResync;

      RefreshPrintersListCommand = new RelayCommand(() => { });
      // Each can-execute lambda reads the properties when the command is queried, not when it is
      // built. With the values above, every one of these commands reports true.
      ChoosePrimaryFolderCommand = new RelayCommand(() => { },() => !IsResync);
      // The view-folder commands are enabled only while their folder string is neither null nor
      // empty.
      ViewPrimaryFolderCommand = new RelayCommand(() => { }, () => !string.IsNullOrEmpty(PrimaryDriveFolder));
      ChooseBackupFolderCommand = new RelayCommand(() => { }, () => !IsResync);
      ViewBackupFolderCommand = new RelayCommand(() => { }, () => !string.IsNullOrEmpty(BackupDriveFolder));
      ResyncCommand = new RelayCommand(() => { }, () => !IsResync && IsSaveEnabled);
    }

    #endregion

    #region Properties

    public bool IsVisible { get; }

    public bool IsPrintEnabled { get; set; }

    public string[] PrintersList { get; }

    public string SelectedPrinter { get; set; }

    public bool PrinterHasIssue { get; }

    public string SinceLastPrint { get; }

    public RelayCommand ViewPrintQueueCommand { get; }

    public bool IsSaveEnabled { get; set; }

    public FaxFormat[] FileFormatList { get; }

    public FaxFormat SelectedFileFormat { get; }

    public double PrimaryDriveFreeSpace { get; }

    public string PrimaryDriveFolder { get; set; }

    public double BackupDriveFreeSpace { get; }

    public string BackupDriveFolder { get; set; }

    public bool DeleteFaxAfterProcess { get; set; }

    public bool IsDeleteFaxEnabled { get; }

    public string SinceLastSave { get; }

    public bool IsResync { get; }

    public RelayCommand RefreshPrintersListCommand { get; }

    public RelayCommand ChoosePrimaryFolderCommand { get; }

    public RelayCommand ViewPrimaryFolderCommand { get; }

    public RelayCommand ChooseBackupFolderCommand { get; }

    public RelayCommand ViewBackupFolderCommand { get; }

    public RelayCommand ResyncCommand { get; }

    #endregion
  }
}
