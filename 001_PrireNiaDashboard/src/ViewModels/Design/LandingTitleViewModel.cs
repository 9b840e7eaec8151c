/*
 * Fills the landing title bar with sample values: an account name, a fresh copy of the sample fax
 * list with the first line selected, a visible lock button and commands that do nothing.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PrireNia.Dashboard.ViewModels.ListItems;

namespace PrireNia.Dashboard.ViewModels.Design
{
  public class LandingTitleViewModel : ViewModelBase
  {
    #region Constructors

    public LandingTitleViewModel()
    {
      AccountName = "Lordevio Dental";
      FaxList = new ObservableCollection<FaxViewModel>(CommonData.FaxList);
      SelectedFax = FaxList[0];
      LockScreenButtonVisible = true;

      LogoutCommand = new RelayCommand(() => { });
      ShowSettingsCommand = new RelayCommand(() => { });
      LockScreenCommand = new RelayCommand(() => { });
    }

    #endregion

    #region Properties

    public string AccountName { get; }

    public ObservableCollection<FaxViewModel> FaxList { get; }

    public bool LockScreenButtonVisible { get; }

    /// <summary>
    /// The only settable property, but as a plain auto-property it raises no change notification
    /// when set.
    /// </summary>
    public FaxViewModel SelectedFax { get; set; }

    public RelayCommand ShowSettingsCommand { get; }

    public RelayCommand LockScreenCommand { get; }

    public RelayCommand LogoutCommand { get; }

    #endregion
  }
}
