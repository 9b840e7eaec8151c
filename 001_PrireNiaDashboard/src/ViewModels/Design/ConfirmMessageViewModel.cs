/*
 * Gives fixed sample values for the confirmation dialog. These are a title, a text, yes and no
 * captions and an unconfirmed state, plus yes and no commands that take the closeable window but
 * do nothing with it.
 */
using GalaSoft.MvvmLight.Command;

using PrireNia.Dashboard.Views;

namespace PrireNia.Dashboard.ViewModels.Design
{
  public class ConfirmMessageViewModel
  {
    #region Constructors

    public ConfirmMessageViewModel()
    {
      Title = "Confirmation";
      Text = "This is a sample of confirmation message text";
      YesButtonText = "Yes";
      NoButtonText = "No";
      IsConfirmed = false;
      YesCommand = new RelayCommand<ICloseable>(w => { });
      NoCommand = new RelayCommand<ICloseable>(w => { });
    }

    #endregion

    #region Properties

    public string Title { get; }

    public string Text { get; }

    public string YesButtonText { get; }

    public string NoButtonText { get; }

    public bool IsConfirmed { get; }

    public RelayCommand<ICloseable> YesCommand { get; }

    public RelayCommand<ICloseable> NoCommand { get; }

    #endregion
  }
}
