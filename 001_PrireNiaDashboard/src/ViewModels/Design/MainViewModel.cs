/*
 * Fills the main window with sample values: an HTML advert string, a shown control panel, a locked
 * screen that is not frozen, a title bar view model and commands that do nothing.
 */
using System.Security;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace PrireNia.Dashboard.ViewModels.Design
{
  public class MainViewModel : ViewModelBase
  {
    #region Properties

    public string AdHtml =>
            "<p style=\"font-size:30px;font-weight:bold;line-spacing:1;margin-top:2;margin-bottom:1.5\">FAX POWERTOOLS</p>" +
            "<p style=\"font-size:16px;margin-top:0;margin-bottom:0\">Welmerel is proud to introduce our new Fax Powertools!</div>" +
            "<div style=\"font-size:16px;margin-top:0;margin-bottom:0\"><b>AUTOPRINT:</b> Automatically prints your faxes to any printer!</div>" +
            "<div style=\"font-size:16px;margin-top:0;margin-bottom:0\"><b>FDDRIVE:</b> Sync your incoming faxes to any drive on your system</div>";

    public bool IsControlPanelShown => true;

    public string ShowHideCommandText => "Hide panel";

    public string PauseResumeCommandText => "Pause";

    public bool ShowFaxInfo => true;

    public bool ScreenLocked => true;

    public bool ScreenFrozen => false;

    /// <summary>
    /// ScreenFrozen is always false here, so this always returns the locked text. The other branch
    /// would insert the constant 5 in both places.
    /// </summary>
    public string LockScreenMessage =>
      ScreenFrozen
        ? $"You enter {5} invalid pins, please wait {5} min before try again"
        : "The screen has been locked";

    public SecureString LockPin { get; set; }

    /// <summary>
    /// Each get creates a new title bar view model, and with it a new copy of the sample fax list.
    /// </summary>
    public LandingTitleViewModel LandingTitleVm => new LandingTitleViewModel();

    /// <summary>
    /// Every command property below builds a new RelayCommand on each read, so two reads never
    /// return the same instance.
    /// </summary>
    public RelayCommand LoadedCommand => new RelayCommand(() => { });

    public RelayCommand ShowHideCommand => new RelayCommand(() => { });

    public RelayCommand ShowSettingsCommand => new RelayCommand(() => { });

    public RelayCommand PauseResumeCommand => new RelayCommand(() => { });

    public RelayCommand LockScreenCommand => new RelayCommand(() => { });

    public RelayCommand CloseCommand => new RelayCommand(() => { });

    public RelayCommand QuitApplicationCommand => new RelayCommand(() => { });

    public RelayCommand UnlockCommand => new RelayCommand(() => { });

    public RelayCommand MouseInputCommand => new RelayCommand(() => { });

    public RelayCommand KeyboardInputCommand => new RelayCommand(() => { });

    #endregion
  }
}
