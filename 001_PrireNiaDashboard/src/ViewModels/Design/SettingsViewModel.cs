/*
 * Fills the settings page with sample values: the lock screen enabled, the shared delay list with
 * one entry selected, an unset PIN and commands that do nothing.
 */
using System.Security;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PrireNia.Dashboard.ViewModels.ListItems;

namespace PrireNia.Dashboard.ViewModels.Design
{
  public class SettingsViewModel : ViewModelBase
  {
    #region Constructors

    public SettingsViewModel()
    {
      IsLockScreenEnabled = true;
      // This is the same array object as CommonData.LockScreenDelayList, not a copy.
      LockScreenDelayList = CommonData.LockScreenDelayList;
      // Index 3 is the fourth entry, the "20min" choice.
      SelectedLockScreenDelay = LockScreenDelayList[3];

      SavePinCommand = new RelayCommand(() => { });
      ToEmailSupportCommand = new RelayCommand(() => { });
      ToUserGuideCommand = new RelayCommand(() => { });
      ToFaqCommand = new RelayCommand(() => { });
      CloseCommand = new RelayCommand(() => { });
    }

    #endregion

    #region Properties

    public bool IsLockScreenEnabled { get; set; }

    public LockScreenDelayVm[] LockScreenDelayList { get; }

    public LockScreenDelayVm SelectedLockScreenDelay { get; set; }

    public SecureString LockPin { get; set; }

    public RelayCommand SavePinCommand { get; }

    public RelayCommand ToEmailSupportCommand { get; }

    public RelayCommand ToUserGuideCommand { get; }

    public RelayCommand ToFaqCommand { get; }

    public RelayCommand CloseCommand { get; }

    #endregion
  }
}
