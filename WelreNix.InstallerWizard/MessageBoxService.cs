/*
 * Implements the installer's dialog service with a message-box library and the standard file and
 * folder pickers, each owned by the application's main window. Each message call builds a fresh
 * box with an empty caption and its own button set and icon. The two calls that return an answer
 * convert the library's string result through GetResult. The file and folder methods return the
 * chosen path, or an empty string when the user does not confirm.
 */
using System;
using System.Collections.Generic;
using Utils.LibMessageBox;
using WelreNix.InstallerWizard.View;
using Services;
using MessageBoxResult = Services.MessageBoxResult;

namespace WelreNix.InstallerWizard
{
    class MessageBoxService : IMessageBoxService
    {
        /// <summary>
        /// Nothing is shown when the main window is not a MainWindow, because the box is shown only
        /// with that window as owner.
        /// </summary>
        void IMessageBoxService.ShowErrorMessage(string message)
        {
            var msgBox = MessageBoxExManager.CreateMessageBox(null);
            msgBox.AddButtons(System.Windows.Forms.MessageBoxButtons.OK);
            msgBox.Caption = string.Empty;
            msgBox.Text = message;
            msgBox.Icon = MessageBoxExIcon.Error;

            var window = System.Windows.Application.Current.MainWindow as MainWindow;
            if (window != null)
            {
                msgBox.Show(window);
            }
        }

        /// <summary>
        /// Same flow as the error message but with the information icon, and likewise skipped
        /// without a MainWindow.
        /// </summary>
        void IMessageBoxService.ShowInfoMessage(string message)
        {
            var msgBox = MessageBoxExManager.CreateMessageBox(null);
            msgBox.AddButtons(System.Windows.Forms.MessageBoxButtons.OK);
            msgBox.Caption = string.Empty;
            msgBox.Text = message;
            msgBox.Icon = MessageBoxExIcon.Information;

            var window = System.Windows.Application.Current.MainWindow as MainWindow;
            if (window != null)
            {
                msgBox.Show(window);
            }
        }
        
        /// <summary>
        /// Offers OK and Cancel; the returned text goes through GetResult, so unrecognised text
        /// comes back as Cancel.
        /// </summary>
        MessageBoxResult IMessageBoxService.ShowConfirmationMessage(string message)
        {
            var msgBox = MessageBoxExManager.CreateMessageBox(null);
            msgBox.AddButtons(System.Windows.Forms.MessageBoxButtons.OKCancel);
            msgBox.Caption = string.Empty;
            msgBox.Text = message;
            msgBox.Icon = MessageBoxExIcon.Question;

            var window = System.Windows.Application.Current.MainWindow as MainWindow;
            return GetResult(msgBox.Show(window));
        }
        
        /// <summary>
        /// showCancel chooses YesNoCancel over YesNo; a returned "Yes", for example, becomes
        /// MessageBoxResult.Yes.
        /// </summary>
        MessageBoxResult IMessageBoxService.ShowQuestionMessage(string message, bool showCancel)
        {
            var msgBox = MessageBoxExManager.CreateMessageBox(null);
            msgBox.AddButtons(showCancel ? System.Windows.Forms.MessageBoxButtons.YesNoCancel : System.Windows.Forms.MessageBoxButtons.YesNo);
            msgBox.Caption = string.Empty;
            msgBox.Text = message;
            msgBox.Icon = MessageBoxExIcon.Question;

            var window = System.Windows.Application.Current.MainWindow as MainWindow;
            return GetResult(msgBox.Show(window));
        }
        
        string IMessageBoxService.OpenFileDialog(string extension, string filter)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog {DefaultExt = extension, Filter = filter};

            var result = dlg.ShowDialog(System.Windows.Application.Current.MainWindow);
            // ShowDialog yields a nullable bool; GetValueOrDefault treats both null and false as a
            // cancelled choice, reported as an empty string.
            if (!result.GetValueOrDefault())
            {
                return string.Empty;
            }

            return dlg.FileName;
        }
        string IMessageBoxService.SaveFileDialog(string extension, string filter, string defaultName, string defaultDirectory)
        {
            // defaultName and defaultDirectory pre-fill the dialog; DefaultExt is the extension
            // added when the typed name has none.
            var dlg = new Microsoft.Win32.SaveFileDialog { FileName = defaultName, InitialDirectory = defaultDirectory, DefaultExt = extension, Filter = filter };

            var result = dlg.ShowDialog(System.Windows.Application.Current.MainWindow);
            if (!result.GetValueOrDefault())
            {
                return string.Empty;
            }

            return dlg.FileName;
        }
        string IMessageBoxService.SelectFolderDialog(string defaultDirectory)
        {
            // Browsing is rooted at the Desktop with defaultDirectory preselected, and the user
            // may create new folders.
            var dlg = new System.Windows.Forms.FolderBrowserDialog { ShowNewFolderButton = true, RootFolder = Environment.SpecialFolder.Desktop, SelectedPath = defaultDirectory };

            // The cast requires the main window to be a MainWindow; any result other than OK
            // counts as no selection.
            if (dlg.ShowDialog((MainWindow)System.Windows.Application.Current.MainWindow) != System.Windows.Forms.DialogResult.OK)
            {
                return string.Empty;
            }

            return dlg.SelectedPath;
        }

        /// <summary>
        /// Maps the library's button text to the service's enum by exact, case-sensitive
        /// comparison; any other text, such as "Close", or null, falls to the default and yields
        /// Cancel.
        /// </summary>
        private MessageBoxResult GetResult(string result)
        {
            switch (result)
            {
                case "Abort":
                    return MessageBoxResult.Abort;
                case "Cancel":
                    return MessageBoxResult.Cancel;
                case "Ignore":
                    return MessageBoxResult.Ignore;
                case "No":
                    return MessageBoxResult.No;
                case "Ok":
                    return MessageBoxResult.Ok;
                case "Retry":
                    return MessageBoxResult.Retry;
                case "Timeout":
                    return MessageBoxResult.Timeout;
                case "Yes":
                    return MessageBoxResult.Yes;
                default:
                    return MessageBoxResult.Cancel;
            }
        }
    }
}
