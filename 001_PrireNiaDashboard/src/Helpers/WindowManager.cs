/*
 * Opens windows and dialogs for view-models and starts two external Windows tools. Register maps a
 * view-model type to a window type; Show and ShowDialog create that window with the view-model as
 * DataContext, so registration must come first. Message and confirm boxes are built from dialog
 * views and view-models, and any error while showing them falls back to a plain MessageBox. The
 * print queue is opened through rundll32 and printui; that process is kept in a field so its exit
 * raises PrintQueueDialogClosed and Dispose can kill it, while Explorer is started and released at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Dashboard.Helpers.Interfaces;

namespace PrireNia.Dashboard.Helpers {
    public class WindowManager : IWindowManager, IDisposable {
        #region Constants
        private const string ExplorerFileName = @"c:\Windows\explorer.exe";
        private const string ExplorerArgTemplate = @"/n /e, ""{0}""";
        private const string RunDllFileName = "rundll32.exe";
        private const string PrintUiArgTemplate = @"printui.dll,PrintUIEntry /o /n ""{0}""";
        #endregion

        #region Fields
        private readonly ILogService _logService;
        /// <summary>
        /// Keys are exact runtime types, since GetWindow looks up viewModel.GetType(); an instance
        /// of a subclass of a registered view-model is not found.
        /// </summary>
        private readonly IDictionary<Type, Type> _registrations = new Dictionary<Type, Type>();
        private bool _disposed;
        private System.Diagnostics.Process _showPrintQueueProcess;
        #endregion

        #region Events
        public event EventHandler PrintQueueDialogOpened;
        public event EventHandler PrintQueueDialogClosed;
        #endregion

        #region Constructor
        public WindowManager(ILogService logService) {
            _logService = logService;
        }
        #endregion

        #region Public Members
        public void Register<TViewModel, TWindow>() where TWindow : Window {
            // Registering the same view-model type again replaces the earlier window type.
            _registrations[typeof(TViewModel)] = typeof(TWindow);
        }

        public void Show<TViewModel>(TViewModel viewModel) {
            var window = GetWindow(viewModel);
            window.Show();
        }

        public bool? ShowDialog<TViewModel>(TViewModel viewModel) {
            var window = GetWindow(viewModel);
            return window.ShowDialog();
        }

        public void ShowInfo(string message, string title = "Information", string buttonText = "OK") {
            ShowInfoDialog(message, title, buttonText);
        }

        /// <summary>
        /// Warnings and errors use the same dialog as ShowInfo and differ only in their default
        /// title.
        /// </summary>
        public void ShowWarning(string message, string title = "Warning", string buttonText = "OK") {
            ShowInfoDialog(message, title, buttonText);
        }

        public void ShowError(string message, string title = "Error", string buttonText = "OK") {
            ShowInfoDialog(message, title, buttonText);
        }

        public bool ShowConfirm(string message, string title = "Confirmation", string yesButtonText = "Yes", string noButtonText = "No") {
            return ShowConfirmDialog(message, title, yesButtonText, noButtonText);
        }

        public string ShowChooseFolderDialog() {
            var dlg = new FolderBrowserDialog { ShowNewFolderButton = true };
            var result = dlg.ShowDialog();
            // Cancel or any other result than OK gives null.
            return result == DialogResult.OK ? dlg.SelectedPath : null;
        }

        public void ShowPrintQueueDialog(string printerName) {
            try {
                var args = string.Format(PrintUiArgTemplate, printerName);
                // A second call while the first dialog is still open overwrites the field; the
                // earlier process still raises PrintQueueDialogClosed on exit but no longer clears
                // the field.
                _showPrintQueueProcess = StartProcess(RunDllFileName, args, OnShowPrintQueueProcessExited);
                // Opened is raised only after Start returns; if starting throws, the error is only
                // logged and neither event fires.
                PrintQueueDialogOpened?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex) {
                _logService.Error(ex, "WindowManager.ShowPrintQueueDialog() error");
            }
        }

        public void ShowWindowsExplorer(string folderName) {
            try {
                var args = string.Format(ExplorerArgTemplate, folderName);
                // The process is disposed right after starting, so no exit is observed and no
                // event is raised.
                StartProcessWithoutTracking(ExplorerFileName, args);
            }
            catch (Exception ex) {
                _logService.Error(ex, "WindowManager.ShowWindowsExplorer() error");
            }
        }
        #endregion

        #region Private Members
        private Window GetWindow(object viewModel) {
            if(!_registrations.TryGetValue(viewModel.GetType(), out var windowType)) {
                throw new Exception($"ViewModel of type {viewModel.GetType()} is not registered");
            }

            // The window type needs a public parameterless constructor; the cast cannot fail
            // because Register only accepts Window types.
            var window = (Window) (Activator.CreateInstance(windowType));
            window.DataContext = viewModel;
            return window;
        }

        private static void ShowInfoDialog(string message, string title, string buttonText) {
            try {
                var viewModel = new ViewModels.Dialogs.InfoMessageViewModel(message, title, buttonText);
                var view = new Views.Dialogs.InfoMessageView {DataContext = viewModel};
                view.ShowDialog();
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static bool ShowConfirmDialog(string message, string title, string yesButtonText, string noButtonText) {
            try {
                var viewModel = new ViewModels.Dialogs.ConfirmMessageViewModel(message, title, yesButtonText, noButtonText);
                var view = new Views.Dialogs.ConfirmMessageView { DataContext = viewModel };
                view.ShowDialog();
                // IsConfirmed is read after the modal dialog closes; if anything throws, an error
                // box is shown and the answer is false.
                return viewModel.IsConfirmed;
            }
            catch(Exception ex) {
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        private static System.Diagnostics.Process StartProcess(string exeName, string exeArguments, EventHandler exitHandler) {
            var process = new System.Diagnostics.Process {
                StartInfo = new System.Diagnostics.ProcessStartInfo(exeName, exeArguments),
                EnableRaisingEvents = true
            };
            process.Exited += exitHandler;
            process.Start();
            return process;
        }

        private static void StartProcessWithoutTracking(string exeName, string exeArguments) {
            var process = new System.Diagnostics.Process {
                StartInfo = new System.Diagnostics.ProcessStartInfo(exeName, exeArguments),
                EnableRaisingEvents = true
            };
            process.Start();
            process.Dispose();
        }

        /// <summary>
        /// Without a SynchronizingObject, Process raises Exited on a thread-pool thread, so
        /// PrintQueueDialogClosed handlers may run off the UI thread.
        /// </summary>
        private void OnShowPrintQueueProcessExited(object sender, EventArgs e) {
            var process = (System.Diagnostics.Process)sender;
            process.Exited -= OnShowPrintQueueProcessExited;
            process.Dispose();
            // The field is cleared only if it still refers to this process, not to one started
            // later.
            if (_showPrintQueueProcess == process)
                _showPrintQueueProcess = null;
            PrintQueueDialogClosed?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region IDisposable
        protected virtual void Dispose(bool disposing) {
            // A second Dispose does nothing.
            if(_disposed) return;

            if (disposing) {
                try {
                    if(_showPrintQueueProcess != null) {
                        // The handler is removed before Kill so that killing the process does not
                        // raise PrintQueueDialogClosed.
                        _showPrintQueueProcess.Exited -= OnShowPrintQueueProcessExited;
                        _showPrintQueueProcess.Kill();
                        _showPrintQueueProcess.Dispose();
                        _showPrintQueueProcess = null;
                    }
                }
                catch(Exception ex) {
                    // Errors from Kill or Dispose are logged, and the object is still marked
                    // disposed.
                    _logService.Error(ex, "WindowManager.Dispose() error");
                }
            }

            _disposed = true;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
