/*
 * Handles the page shown when the background service is not running. Continue asks the service
 * data service whether the service has started, then navigates to the login page if it has or to
 * this same page again if not. Quit asks the quit manager to end the application. Both actions
 * write a log line before acting.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Dashboard.Helpers.Interfaces;
using PrireNia.Dashboard.Models.Services.Interfaces;

namespace PrireNia.Dashboard.ViewModels.Controls
{
  public class ServiceNotRunViewModel : ViewModelBase
  {
    #region Private fields

    private readonly ILogService _logService;
    private readonly IServiceDataService _serviceDataService;
    private readonly IFrameNavigationService _navigationService;
    private readonly IQuitManager _quitManager;

    #endregion

    #region Constructors

    public ServiceNotRunViewModel(ILogService logService,
      IServiceDataService serviceDataService,
      IFrameNavigationService navigationService,
      IQuitManager quitManager)
    {
      _logService = logService;
      _serviceDataService = serviceDataService;
      _navigationService = navigationService;
      _quitManager = quitManager;

      ContinueCommand = new RelayCommand(Continue);
      QuitCommand = new RelayCommand(Quit);
    }

    #endregion

    #region Properties

    public RelayCommand ContinueCommand { get; }

    public RelayCommand QuitCommand { get; }

    #endregion

    #region Private Methods

    private void Continue()
    {
      _logService.TraceInfo("Trying to continue application start...");
      var wasServiceStarted = _serviceDataService.IsServiceStarted();
      _logService.TraceInfo("PrireNia service is " + (wasServiceStarted ? string.Empty : "not ") + "started");
      // Navigating to "ServiceNotRun" when the check fails keeps the user on this page, so
      // Continue can be tried again.
      _navigationService.NavigateTo(wasServiceStarted ? "Login" : "ServiceNotRun");
    }

    private void Quit()
    {
      _logService.TraceInfo("PrireNia service is not started, start to finish application...");
      _quitManager.QuitApplication();
    }

    #endregion
  }
}
