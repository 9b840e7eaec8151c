/*
 * Backs a yes/no confirmation dialog. The caller supplies the text, and can replace the default
 * title and button labels. Each button command records the answer in IsConfirmed and then closes
 * the view passed as the command parameter. IsConfirmed stays false if the view is closed any
 * other way.
 */
using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight.Command;
using PrireNia.Dashboard.Views;

namespace PrireNia.Dashboard.ViewModels.Dialogs
{
    public class ConfirmMessageViewModel
    {
        public ConfirmMessageViewModel(
            string text,
            string title = "Confirmation",
            string yesButtonText = "Yes",
            string noButtonText = "No")
        {
            Title = title;
            Text = text;
            YesButtonText = yesButtonText;
            NoButtonText = noButtonText;
            IsConfirmed = false;
            YesCommand = new RelayCommand<ICloseable>(w => SetResultAndClose(true, w));
            NoCommand = new RelayCommand<ICloseable>(w => SetResultAndClose(false, w));
        }

        public string Title { get; }

        public string Text { get; }

        public string YesButtonText { get; }

        public string NoButtonText { get; }

        public bool IsConfirmed { get; private set; }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public RelayCommand<ICloseable> YesCommand { get; }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public RelayCommand<ICloseable> NoCommand { get; }
    
        /// <summary>
        /// Sets the result before closing, so a caller that reads IsConfirmed once the dialog has
        /// closed sees the answer. A null view only records it.
        /// </summary>
        private void SetResultAndClose(bool result, ICloseable view)
        {
            IsConfirmed = result;
            view?.Close();
        }
    }
}
