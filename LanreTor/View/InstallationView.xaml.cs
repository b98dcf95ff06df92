/*
 * Dialog that creates a new installation or renames an existing one. The constructor sets a fresh
 * view model as the data context, which Add and its error handler use for message boxes. It also
 * keeps the repository and the installation object and fills the name box when editing. Add
 * validates the trimmed name, rejects duplicates through the repository, writes the name onto the
 * given object, then persists it with Create or Update and closes with a positive dialog result.
 */
using NLog;
using WelreNix.Util.Properties;
using System;
using System.Windows;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using LanreTor.ViewModel;
using Services;

namespace LanreTor.View
{
    public partial class InstallationView : Window
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly LanreTor.Domain.Repository.IInstallationRepository installationRepository;
        private readonly Installation installation;
        public bool HasChanged = false;
        private readonly bool insertMode;
        private readonly InstallationViewModel installationViewModel;

        public InstallationView(LanreTor.Domain.Repository.IInstallationRepository installationRepository, Installation installation, bool insertMode)
        {
            InitializeComponent();

            installationViewModel = new InstallationViewModel();
            this.DataContext = installationViewModel;
            this.installationRepository = installationRepository;
            this.insertMode = insertMode;
            this.installation = installation;
            this.textBoxInstallationName.Focus();

            // In insert mode the name box is left empty so the user types a new name.
            if (!insertMode)
            {
                this.textBoxInstallationName.Text = installation.Name;
            }
        }

        private void Add(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trimming first means a name of only spaces counts as empty and is rejected
                // below.
                string installationName = this.textBoxInstallationName.Text.Trim();
                if (string.IsNullOrEmpty(installationName))
                {
                    installationViewModel.GetService<IMessageBoxService>().ShowInfoMessage(WelreNix.Util.Properties.Resources.Please_define_installation_name);
                    Logger.Debug("Invalid parameter for installation name.");
                    return;
                }
                var exists = installationRepository.InstallationExists(installationName);

                // Inserting rejects any existing name, while editing rejects it only when the name
                // has changed, so saving "Alpha" unchanged over an existing "Alpha" passes.
                if (insertMode & exists || (!insertMode && installationName != installation.Name & exists))
                {
                    installationViewModel.GetService<IMessageBoxService>().ShowInfoMessage(string.Format(WelreNix.Util.Properties.Resources.Installation_already_exists, installationName));
                    Logger.Debug("Installation already exists - " + installationName + "!");
                    return;
                }
                installation.Name = installationName;
                if (insertMode)
                {
                    installationRepository.Create(installation);
                }
                else
                {
                    installationRepository.Update(installation);
                }

                // Setting this tells the ShowDialog caller that the save succeeded; Cancel closes
                // without it, so ShowDialog returns false.
                DialogResult = true;

                this.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Error adding new installation. Reason: {0}", ex.Message));
                installationViewModel.GetService<IMessageBoxService>().ShowErrorMessage(ex.Message);
            }
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
