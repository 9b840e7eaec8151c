/*
 * Gives fixed sample data for the fax line chooser: a fresh copy of the sample fax list with the
 * first entry selected, and a close command that does nothing.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using PrireNia.Dashboard.ViewModels.ListItems;
using PrireNia.Dashboard.Views;

namespace PrireNia.Dashboard.ViewModels.Design
{
  public class ChooseFaxLineViewModel
  {
    #region Constructors

    public ChooseFaxLineViewModel()
    {
      FaxList = new ObservableCollection<FaxViewModel>(CommonData.FaxList);
      SelectedFax = FaxList[0];

      CloseCommand = new RelayCommand<ICloseable>(_ => { });
    }

    #endregion

    #region Properties

    public ObservableCollection<FaxViewModel> FaxList { get; }

    public FaxViewModel SelectedFax { get; }

    public RelayCommand<ICloseable> CloseCommand { get; }

    #endregion
  }
}
