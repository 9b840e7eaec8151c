/*
 * Gives fixed sample values for the information dialog, with a close command that ignores the
 * window passed to it.
 */
using GalaSoft.MvvmLight.Command;
using PrireNia.Dashboard.Views;

namespace PrireNia.Dashboard.ViewModels.Design
{
  public class InfoMessageViewModel
  {
    #region Constructors

    public InfoMessageViewModel()
    {
      Title = "Information";
      Text = "This is a sample of information message text";
      ButtonText = "OK";
      CloseCommand = new RelayCommand<ICloseable>(w => { });
    }

    #endregion

    #region Properties

    public string Title { get; }

    public string Text { get; }

    public string ButtonText { get; }

    public RelayCommand<ICloseable> CloseCommand { get; }

    #endregion
  }
}
