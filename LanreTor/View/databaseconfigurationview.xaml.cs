/*
 * Dialog for the export folder and the database connection settings. The constructor copies the
 * stored application settings into the fields. OK writes every field back, saves and closes, while
 * Cancel closes with nothing written. The folder button lets the view model fill in the directory
 * box.
 */
using Microsoft.Win32;
using LanreTor.ViewModel;
using WelreNix.Domain.Properties;
using System.Windows;

namespace LanreTor.View
{
    /// <summary>
    /// Interação lógica para DatabaseConfigurationView.xaml
    /// </summary>
    public partial class DatabaseConfigurationView : Window
    {
        //Intancia do DatabaseConfigurationViewModel
        private readonly DatabaseConfigurationViewModel databaseConfigurationViewModel;

        public DatabaseConfigurationView()
        {
            this.InitializeComponent();
            databaseConfigurationViewModel = new DatabaseConfigurationViewModel();
            DataContext = databaseConfigurationViewModel;
            // Fields are filled from settings directly, not through bindings, even though the data
            // context is set.
            textBoxDbIp.Text = Settings.Default.dataBaseIp;
            textBoxDbUser.Text = Settings.Default.dataBaseUser;
            textBoxDbPass.Password = Settings.Default.dataBasePassword;
            textBoxDirectory.Text = Settings.Default.directoryExport;
            textBoxPort.Text = Settings.Default.dataBasePort;
            textBoxDirectory.Focus();
        }
        //Envia os parametros para o Settings e fecha a janela
        private void Add(object sender, RoutedEventArgs e)
        {
            // The settings of a previous version are taken over before the new values are set, so
            // the values typed here are the ones saved.
            Settings.Default.Upgrade();
            Settings.Default.dataBaseIp = textBoxDbIp.Text;
            Settings.Default.dataBaseUser = textBoxDbUser.Text;
            Settings.Default.dataBasePassword = textBoxDbPass.Password;
            Settings.Default.directoryExport = textBoxDirectory.Text;
            Settings.Default.dataBasePort = textBoxPort.Text;
            // Until Save runs, the new values exist only in memory. Saving persists all five
            // together.
            Settings.Default.Save();
            this.Close();
        }
        //Fecha a janela
        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //Abre a interface do sistema para seleção de diretorios
        private void FileDialogClick(object sender, RoutedEventArgs e)
        {
            // The text box itself is handed over so the view model can write the chosen path into
            // it.
            databaseConfigurationViewModel.FileDialog(this.textBoxDirectory);
        }
    }
}
