/*
 * Lists installations and opens a modal InstallationView to add or edit one. After each dialog or
 * delete attempt the list is refreshed by building a new InstallationListViewModel and assigning
 * it as the DataContext. Removing is refused while any equipment refers to the installation.
 * Otherwise, after confirmation, its contact links are deleted and then the installation itself.
 */
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using LanreTor.ViewModel;
using WelreNix.Util.Properties;
using System.Windows;
using System.Windows.Input;

namespace LanreTor.View
{
    /// <summary>
    /// Interaction logic for InstallationListView.xaml
    /// </summary>
    public partial class InstallationListView : Window
    {
        private readonly IInstallationRepository installationRepository;
        private readonly IEquipmentRepository equipmentRepository;
        private readonly IContactInstallationRepository contactInstallationRepository;
        /// <summary>
        /// Not readonly because every refresh replaces it with a fresh instance.
        /// </summary>
        private InstallationListViewModel installationListViewModel;

        public InstallationListView(IInstallationRepository installationRepository,
                                    IEquipmentRepository equipmentRepository,
                                    IContactInstallationRepository contactInstallationRepository)
        {
            this.InitializeComponent();
            this.installationListViewModel = new InstallationListViewModel(installationRepository);
            DataContext = this.installationListViewModel;

            this.installationRepository = installationRepository;
            this.equipmentRepository = equipmentRepository;
            this.contactInstallationRepository = contactInstallationRepository;
        }

        private void New(object sender, RoutedEventArgs e)
        {
            // The new Installation is not stored yet; the InstallationView flag true marks it as
            // an insert.
            Installation installation = new Installation(this.equipmentRepository, this.contactInstallationRepository);
            InstallationView view = new InstallationView(this.installationRepository, installation, true) { Owner = this };
            view.ShowDialog();
            // A new view model rereads the repository, whether or not the dialog saved anything.
            this.installationListViewModel = new InstallationListViewModel(this.installationRepository);
            DataContext = this.installationListViewModel;
        }
        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            if (this.dataGridInstallation.SelectedIndex > -1)
            {
                // Here grid items are Installation objects, unlike the DataRowView rows of the
                // device list.
                Installation installation = (Installation)this.dataGridInstallation.SelectedItem;

                if (this.equipmentRepository.InstallationExists(installation.Id))
                {
                    this.installationListViewModel.GetService<Services.IMessageBoxService>().ShowInfoMessage(
                        WelreNix.Util.Properties.Resources.There_is_some_device_related_with_this_installation_This_installation_cannot_be_removed);
                }
                else
                {
                    Services.MessageBoxResult result = this.installationListViewModel.GetService<Services.IMessageBoxService>().ShowQuestionMessage(WelreNix.Util.Properties.Resources.Are_you_sure_you_want_to_delete_this_item, false);

                    if (result == Services.MessageBoxResult.Yes)
                    {
                        try
                        {
                            // Contact links go first; if deleting the installation then fails, the
                            // links stay deleted and the error text is shown.
                            this.contactInstallationRepository.DeleteByInstallation(installation);
                            this.installationRepository.Delete(installation);
                        }
                        catch (System.Exception ex)
                        {
                            this.installationListViewModel.GetService<Services.IMessageBoxService>().ShowErrorMessage(ex.Message);
                        }
                        // The list is refreshed even after a failed delete, so it shows what was
                        // actually removed.
                        this.installationListViewModel = new InstallationListViewModel(this.installationRepository);
                        DataContext = this.installationListViewModel;
                    }
                }
            }
        }
        private void Edit()
        {
            if (this.dataGridInstallation.SelectedIndex > -1)
            {
                Installation installation = (Installation)this.dataGridInstallation.SelectedItem;
                // The selected object itself goes to the dialog rather than a copy reloaded from
                // the repository.
                InstallationView view = new InstallationView(this.installationRepository, installation, false) { Owner = this };
                view.ShowDialog();
                this.installationListViewModel = new InstallationListViewModel(this.installationRepository);
                DataContext = this.installationListViewModel;
            }
        }
        private void Close(object sender, RoutedEventArgs e)
        {
            // This handler overloads Window.Close, so base.Close is called to close the window.
            base.Close();
        }


        private void Edit(object sender, RoutedEventArgs e)
        {
            this.Edit();
        }
        private void dataGridInstallationMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.Edit();
        }
    }
}
