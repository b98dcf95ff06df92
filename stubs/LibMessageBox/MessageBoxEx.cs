/*
 * STAND-IN: a small replacement for the outside library Utils.LibMessageBox, which no package
 * registry serves. Written from the programs' own calls (MessageBoxService in the main program and
 * the installer wizard): a named message box with buttons, caption, text and icon, shown over an
 * optional owner, that returns the name of the clicked button ("Ok", "Cancel", "Yes", "No",
 * "Abort", "Retry", "Ignore"). It shows a plain Windows Forms message box.
 */
using System.Windows.Forms;

namespace Utils.LibMessageBox
{
    public enum MessageBoxExIcon
    {
        None,
        Error,
        Information,
        Question
    }

    public static class MessageBoxExManager
    {
        public static MessageBoxEx CreateMessageBox(string name)
        {
            return new MessageBoxEx();
        }
    }

    public class MessageBoxEx
    {
        private MessageBoxButtons buttons = MessageBoxButtons.OK;

        public string Caption { get; set; }

        public string Text { get; set; }

        public MessageBoxExIcon Icon { get; set; }

        public void AddButtons(MessageBoxButtons buttons)
        {
            this.buttons = buttons;
        }

        public string Show(IWin32Window owner)
        {
            DialogResult result = owner == null
                ? MessageBox.Show(Text, Caption, buttons, ToIcon(Icon))
                : MessageBox.Show(owner, Text, Caption, buttons, ToIcon(Icon));
            switch (result)
            {
                case DialogResult.OK:
                    return "Ok";
                case DialogResult.None:
                    return null;
                default:
                    return result.ToString();
            }
        }

        private static MessageBoxIcon ToIcon(MessageBoxExIcon icon)
        {
            switch (icon)
            {
                case MessageBoxExIcon.Error:
                    return MessageBoxIcon.Error;
                case MessageBoxExIcon.Information:
                    return MessageBoxIcon.Information;
                case MessageBoxExIcon.Question:
                    return MessageBoxIcon.Question;
            }
            return MessageBoxIcon.None;
        }
    }
}
