/*
 * A window that lists contact–installation warning links in a data grid and lets the user add,
 * edit or delete them. New and edit both open a modal WarningView: new passes fresh Installation
 * and Contact objects with the insert flag true, and edit loads both from their repositories by
 * the selected row's ids with the flag false. After each dialog closes, and after each confirmed
 * delete, a new WarningListViewModel is built and set as DataContext, which reloads the grid from
 * the repository. Grid rows are DataRowView objects, and their contactId and installationId
 * columns identify the link.
 */
using System;
using System.Data;
using System.Windows;
using Services;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using LanreTor.ViewModel;
using WelreNix.Util.Properties;

namespace LanreTor.View
{
    public partial class WarningListView
    {
        private readonly IInstallationRepository installationRepository;
        private readonly IContactRepository contactRepository;
        private readonly IContactInstallationRepository contactInstallationRepository;
        /// <summary>
        /// Not readonly, because it is replaced after every change so the grid reloads.
        /// </summary>
        private WarningListViewModel warningListViewModel;

        public WarningListView(IInstallationRepository installationRepository, IContactRepository contactRepository,
            IContactInstallationRepository contactInstallationRepository)
        {
            this.InitializeComponent();
            this.warningListViewModel = new WarningListViewModel(contactInstallationRepository);
            DataContext = this.warningListViewModel;
            this.installationRepository = installationRepository;
            this.contactRepository = contactRepository;
            this.contactInstallationRepository = contactInstallationRepository;
        }

        /// <summary>
        /// The model is rebuilt even when the dialog was cancelled, because the DialogResult is not
        /// checked.
        /// </summary>
        public void NewClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var newInstallation = new Installation();
            var newContact = new Contact(this.contactInstallationRepository);
            // The final true puts WarningView in insert mode, which leaves the installation combo
            // box enabled.
            var warningView = new WarningView(this.installationRepository, this.contactRepository,
                                    this.contactInstallationRepository, newInstallation, newContact, true)
            {
                Owner = this
            };
            warningView.ShowDialog();
            this.warningListViewModel = new WarningListViewModel(this.contactInstallationRepository);
            DataContext = this.warningListViewModel;
        }

        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, so nothing is asked or deleted.
            if (this.dataGridWarning.SelectedIndex < 0)
            {
                return;
            }

            var result = this.warningListViewModel.GetService<IMessageBoxService>().ShowQuestionMessage(WelreNix.Util.Properties.Resources.Are_you_sure_you_want_to_delete_this_item, false);
            if (result == Services.MessageBoxResult.Yes)
            {
                var row = (DataRowView)this.dataGridWarning.SelectedItem;
                // Only the two id columns are filled, because they are all the repository's Delete
                // is given to identify the link.
                var contactInstallation = new ContactInstallation(this.installationRepository, this.contactRepository)
                {
                    ContactId = (int)row.Row["contactId"],
                    InstallationId = (int)row.Row["installationId"]
                };
                this.contactInstallationRepository.Delete(contactInstallation);
                this.warningListViewModel = new WarningListViewModel(this.contactInstallationRepository);
                DataContext = this.warningListViewModel;
            }
        }

        /// <summary>
        /// Shared by the Edit button and a double-click on the grid, so both open the same dialog
        /// for the selected row.
        /// </summary>
        private void Edit()
        {
            if (this.dataGridWarning.SelectedIndex > -1)
            {
                var row = (DataRowView)this.dataGridWarning.SelectedItem;
                // The cells are turned into strings and then parsed with Convert.ToInt32, so any
                // cell whose text is an integer is accepted.
                var contactId = row.Row["contactId"].ToString();
                var installationId = row.Row["installationId"].ToString();

                var contact = this.contactRepository.Get(Convert.ToInt32(contactId));
                var installation = this.installationRepository.Get(Convert.ToInt32(installationId));
                this.contactInstallationRepository.GetList();
                // false opens WarningView in edit mode, where the installation combo box is
                // disabled.
                var warningView = new WarningView(this.installationRepository, this.contactRepository,
                                                this.contactInstallationRepository, installation, contact, false)
                {
                    Owner = this
                };
                warningView.ShowDialog();
                this.warningListViewModel = new WarningListViewModel(this.contactInstallationRepository);
                DataContext = this.warningListViewModel;
            }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void dataGridWarningMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Edit();
        }

        private void EditClick(object sender, RoutedEventArgs e)
        {
            Edit();
        }
    }
}
