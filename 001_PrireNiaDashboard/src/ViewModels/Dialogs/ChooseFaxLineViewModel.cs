/*
 * Holds the fax lines a dialog offers, preselects one and exposes a command that closes the view
 * passed to it as the command parameter.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight.Command;
using PrireNia.Dashboard.ViewModels.ListItems;
using PrireNia.Dashboard.Views;

namespace PrireNia.Dashboard.ViewModels.Dialogs
{
    public class ChooseFaxLineViewModel
    {
        public ChooseFaxLineViewModel(ObservableCollection<FaxViewModel> faxCollection)
        {
            FaxList = faxCollection;
            // Preselects the first entry, so an empty collection makes the constructor throw.
            SelectedFax = FaxList[0];
            CloseCommand = new RelayCommand<ICloseable>(w => { w?.Close(); });
        }

        public ObservableCollection<FaxViewModel> FaxList { get; }

        public FaxViewModel SelectedFax { get; set; }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public RelayCommand<ICloseable> CloseCommand { get; }
    }
}
