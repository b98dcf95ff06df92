/*
 * Shows a given message with Yes and No buttons whose texts, like the title, bind to
 * WarningViewModel, and records in accept whether Yes was clicked.
 */
using System.Windows;
using System.Resources;
using System.Windows.Controls;

using WelreNix.InstallerWizard.ViewModel;

namespace WelreNix.InstallerWizard.View
{
    /// <summary>
    /// Lógica de interacción para Warning.xaml
    /// </summary>
    public partial class Warning : Window
    {
        /// <summary>
        /// Stays false unless Yes is clicked, so closing by No or the title bar reads as a refusal
        /// to whoever checks it after the window closes.
        /// </summary>
        public bool accept;
        private WarningViewModel warningViewModel;

        public Warning(string message)
        {
            InitializeComponent();

            warningViewModel = new WarningViewModel();
            DataContext = warningViewModel;

            textBlock_Warning.Text = message;
            // Starts with focus on No, so a keyboard press on the focused button does not accept.
            button_No.Focus();

        }

        private void button_Yes_Click(object sender, RoutedEventArgs e)
        {
            accept = true;
            Close();
        }

        private void button_No_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
