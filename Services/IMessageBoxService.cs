/*
 * The dialogs that view models ask for; each program registers its own implementation.
 */
namespace Services
{
    /// <summary>
    /// These are the answers the dialogs can return; ShowConfirmationMessage and
    /// ShowQuestionMessage report the button chosen as one of these values.
    /// </summary>
    public enum MessageBoxResult
    {
        Abort,
        Cancel,
        Ignore,
        No,
        Ok,
        Retry,
        Timeout,
        Yes
    }

    public interface IMessageBoxService
    {
        void ShowErrorMessage(string message);

        void ShowInfoMessage(string message);

        MessageBoxResult ShowConfirmationMessage(string message);

        MessageBoxResult ShowQuestionMessage(string message, bool cancelbutton);

        /// <summary>
        /// Returns the chosen file's path; the COMTRADE import treats an empty string as nothing
        /// chosen and adds no file.
        /// </summary>
        string OpenFileDialog(string extension, string filter);

        string SaveFileDialog(string extension, string filter, string defaultName, string defaultDirectory);

        string SelectFolderDialog(string defaultDirectory);
    }
}
