/*
 * A modal dialog that creates or edits one contact–installation link. The constructor builds a
 * WarningViewModel from the given repositories and objects, and notes the incoming contact's id.
 * Link checks that both combo boxes have a selection, copies the chosen ids and the three checkbox
 * flags into one ContactInstallation, and hands it to the view model with that original id. The
 * dialog closes with DialogResult true only when the view model reports success. Otherwise it
 * stays open for another try.
 */
using System.Windows;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using LanreTor.ViewModel;

namespace LanreTor.View
{
    /// <summary>
    /// Interaction logic for WarningView.xaml
    /// </summary>
    public partial class WarningView : Window
    {
        private readonly WarningViewModel warningViewModel;
        /// <summary>
        /// Captured before the user can pick another contact, so Link can give the view model the
        /// contact the dialog started with.
        /// </summary>
        private readonly int oldContactId;
        private ContactInstallation contactInstallation;

        public WarningView(IInstallationRepository installationRepository, IContactRepository contactRepository,
            IContactInstallationRepository contactInstallationRepository, Installation installation, Contact contact,
            bool insertOrEdit)
        {
            this.InitializeComponent();
            this.warningViewModel = new WarningViewModel(installationRepository, contactRepository,
                contactInstallationRepository, installation, contact, insertOrEdit);
            DataContext = this.warningViewModel;
            this.comboBoxInstallation.Focus();
            this.oldContactId = contact.Id;
            this.contactInstallation = new ContactInstallation(installationRepository, contactRepository);


            // In edit mode the installation cannot be changed, so only the contact and the flags
            // can be edited.
            if (insertOrEdit == false)
            {
                this.comboBoxInstallation.IsEnabled = false;
            }
        }

        private void Link(object sender, RoutedEventArgs e)
        {
            // Each missing selection shows its own message and returns before anything is written.
            if (this.comboBoxInstallation.SelectedItem == null)
            {
                this.warningViewModel.GetService<Services.IMessageBoxService>()
                    .ShowInfoMessage(WelreNix.Util.Properties.Resources.Please_define_installation);
                return;
            }

            if (this.comboBoxContact.SelectedItem == null)
            {
                this.warningViewModel.GetService<Services.IMessageBoxService>()
                    .ShowInfoMessage(WelreNix.Util.Properties.Resources.Please_define_contact);
                return;
            }

            var contact = (Contact)this.comboBoxContact.SelectedItem;
            var installation = (Installation)this.comboBoxInstallation.SelectedItem;

            // The same ContactInstallation instance is refilled on every Link attempt, not built
            // fresh each time.
            this.contactInstallation.InstallationId = installation.Id;
            this.contactInstallation.ContactId = contact.Id;
            this.contactInstallation.MailEquipmentAlarm = this.checkBoxEmailEquipmentAlarm.IsChecked.Value;
            this.contactInstallation.SendFault = this.checkBoxLineFaultInformation.IsChecked.Value;
            this.contactInstallation.AttachComtrade = this.checkBoxAttachComtrade.IsChecked.Value;


            if (this.warningViewModel.Link(installation, contact, this.contactInstallation, this.oldContactId))
            {
                // Set only when the view model's Link succeeds, so a failed save leaves the dialog
                // open with its inputs intact.
                this.DialogResult = true;
                this.Close();
            }
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
