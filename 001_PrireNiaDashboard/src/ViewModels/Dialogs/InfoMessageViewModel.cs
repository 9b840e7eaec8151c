/*
 * Carries the text, title and button caption of an information dialog; the title defaults to
 * "Information" and the caption to "OK".
 */
using GalaSoft.MvvmLight.Command;
using PrireNia.Dashboard.Views;

namespace PrireNia.Dashboard.ViewModels.Dialogs
{
  public class InfoMessageViewModel
  {
    #region Constructors

    public InfoMessageViewModel(string text, string title = "Information", string buttonText = "OK")
    {
      Title = title;
      Text = text;
      ButtonText = buttonText;
      // A null parameter is skipped by the ?. call, so the command then closes nothing.
      CloseCommand = new RelayCommand<ICloseable>(w => w?.Close());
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
