/*
 * Wraps the tool's dialogs behind IMessageBoxService. The message methods build a new MessageBoxEx
 * with buttons, an empty caption, text and an icon, and show it over the application's main
 * window. The confirmation and question prompts turn the returned button name into a
 * MessageBoxResult through GetResult. The file and folder pickers are owned by the same window and
 * return the chosen path, or an empty string when the user backs out. No state is kept between
 * calls.
 */
using Microsoft.Win32;
using System;
using Utils.LibMessageBox;
using Services;
using LanreTor.View;

namespace LanreTor
{
	/// <summary>
	/// Members are explicit interface implementations, so they can be reached only through an
	/// IMessageBoxService reference, such as the one ServiceInjector registers.
	/// </summary>
	class MessageBoxService : IMessageBoxService
	{
        MessageBoxResult IMessageBoxService.ShowConfirmationMessage(string message)
		{
            MessageBoxEx messageBox = MessageBoxExManager.CreateMessageBox(null);
            messageBox.AddButtons(System.Windows.Forms.MessageBoxButtons.OKCancel);
            messageBox.Caption = String.Empty;
            messageBox.Text = message;
            messageBox.Icon = MessageBoxExIcon.Question;

            // The as-cast yields null when the main window is not a MainWindow, and here the owner
            // is passed on without a null check.
            MainWindow owner = System.Windows.Application.Current.MainWindow as MainWindow;
            return GetResult(messageBox.Show(owner));
        }

        MessageBoxResult IMessageBoxService.ShowQuestionMessage(string message, bool showCancel)
		{
            MessageBoxEx messageBox = MessageBoxExManager.CreateMessageBox(null);
            // With showCancel false, only Yes and No are offered, and anything else comes back as
            // Cancel through GetResult's fallback.
            messageBox.AddButtons(showCancel ? System.Windows.Forms.MessageBoxButtons.YesNoCancel : System.Windows.Forms.MessageBoxButtons.YesNo);
            messageBox.Caption = String.Empty;
            messageBox.Text = message;
            messageBox.Icon = MessageBoxExIcon.Question;

            MainWindow owner = System.Windows.Application.Current.MainWindow as MainWindow;
            return GetResult(messageBox.Show(owner));
        }

        string IMessageBoxService.OpenFileDialog(string extension, string filter)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				DefaultExt = extension,
				Filter = filter
			};

			// ShowDialog returns a nullable bool, so comparing with true sends both false and null
			// to the empty-string return.
			if (openFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
			{
				return openFileDialog.FileName;
			}
			return String.Empty;
		}
		
		string IMessageBoxService.SaveFileDialog(string extension, string filter, string defaultName, string defaultDirectory)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				FileName = defaultName,
				InitialDirectory = defaultDirectory,
				DefaultExt = extension,
                Filter = filter,
			};
			if (saveFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
			{
				return saveFileDialog.FileName;
			}
			return String.Empty;
		}

		string IMessageBoxService.SelectFolderDialog(string defaultDirectory)
		{
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
			{
				ShowNewFolderButton = true,
				RootFolder = Environment.SpecialFolder.Desktop,
				SelectedPath = defaultDirectory
			};

			// This direct cast throws if the main window is not a MainWindow instead of yielding
			// null. OK is the only result that returns a path.
			if (folderBrowserDialog.ShowDialog((MainWindow)System.Windows.Application.Current.MainWindow) == System.Windows.Forms.DialogResult.OK)
			{
				return folderBrowserDialog.SelectedPath;
			}
			return String.Empty;
		}

        void IMessageBoxService.ShowErrorMessage(string message)
        {
            MessageBoxEx messageBox = MessageBoxExManager.CreateMessageBox(null);
            messageBox.AddButtons(System.Windows.Forms.MessageBoxButtons.OK);
            messageBox.Caption = String.Empty;
            messageBox.Text = message;
            messageBox.Icon = MessageBoxExIcon.Error;

            MainWindow owner = System.Windows.Application.Current.MainWindow as MainWindow;
            // When the main window is missing or not a MainWindow, the message is dropped without
            // being shown, and ShowInfoMessage follows the same rule.
            if (owner != null)
            {
                messageBox.Show(owner);
            }
        }

        void IMessageBoxService.ShowInfoMessage(string message)
        {
            MessageBoxEx messageBox = MessageBoxExManager.CreateMessageBox(null);
            messageBox.AddButtons(System.Windows.Forms.MessageBoxButtons.OK);
            messageBox.Caption = String.Empty;
            messageBox.Text = message;
            messageBox.Icon = MessageBoxExIcon.Information;

            MainWindow owner = System.Windows.Application.Current.MainWindow as MainWindow;
            if (owner != null)
            {
                messageBox.Show(owner);
            }
        }

        /// <summary>
        /// Matches the button name case-sensitively, and any other text, including null, falls
        /// through to Cancel. For example, "Yes" gives Yes while "yes" gives Cancel.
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
            }

            return MessageBoxResult.Cancel;
        }
    }
}
