/*
 * Contract for showing windows by view model. Register pairs a view-model type with a Window type,
 * and ShowDialog or Show then opens the matching window for a given view model. It also covers
 * message boxes with custom title and button text, a folder picker, the print queue and Explorer.
 * Events are raised when the print queue dialog opens and closes.
 */
using System;
using System.Windows;

namespace PrireNia.Dashboard.Helpers.Interfaces
{
    public interface IWindowManager: IDisposable
    {
        void Register<TViewModel, TView>() where TView : Window;

        bool? ShowDialog<TViewModel>(TViewModel viewModel);

        void Show<TViewModel>(TViewModel viewModel);

        void ShowInfo(string message, string title = "Information", string buttonText = "OK");
        void ShowWarning(string message, string title = "Warning", string buttonText = "OK");
        void ShowError(string message, string title = "Error", string buttonText = "OK");
        bool ShowConfirm(string message, string title = "Confirmation", string yesButtonText = "Yes", string noButtonText = "No");

        string ShowChooseFolderDialog();

        void ShowPrintQueueDialog(string printerName);
        void ShowWindowsExplorer(string folderName);

        event EventHandler PrintQueueDialogOpened;
        event EventHandler PrintQueueDialogClosed;
    }
}
