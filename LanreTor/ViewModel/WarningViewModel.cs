/*
 * Links a contact to an installation with the mails the contact gets for it. The lists offer every
 * stored installation and contact; when editing, the given pair is preselected and the check boxes
 * start from the stored link. Link refuses a pair that is already linked, unless an edit keeps the
 * contact it started with, and otherwise creates the link or updates the one of oldContactId.
 */
using System.Collections.Generic;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using Services;
using WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
    public class WarningViewModel : ControlViewModelBase
    {
        private readonly IContactInstallationRepository contactInstallationRepository;
        private readonly bool insertOrEdit;

        /// <summary>
        /// insertOrEdit is true for a new link and false for an edit.
        /// </summary>
        public WarningViewModel(IInstallationRepository installationRepository, IContactRepository contactRepository,
            IContactInstallationRepository contactInstallationRepository, Installation installation, Contact contact,
            bool insertOrEdit)
        {
            this.contactInstallationRepository = contactInstallationRepository;
            this.insertOrEdit = insertOrEdit;

            Installations = installationRepository.GetList();
            Contacts = contactRepository.GetList();
            SelectedInstallation = Installations.Find(o => o.Id == installation.Id);
            SelectedContact = Contacts.Find(o => o.Id == contact.Id);

            if (!insertOrEdit)
            {
                ContactInstallation stored = contactInstallationRepository.GetList()
                    .Find(o => o.InstallationId == installation.Id && o.ContactId == contact.Id);
                if (stored != null)
                {
                    MailEquipmentAlarm = stored.MailEquipmentAlarm;
                    SendFault = stored.SendFault;
                    AttachComtrade = stored.AttachComtrade;
                }
            }
        }

        public string Title => Resources.Warning;

        public List<Installation> Installations { get; }

        public List<Contact> Contacts { get; }

        public Installation SelectedInstallation { get; set; }

        public Contact SelectedContact { get; set; }

        public bool MailEquipmentAlarm { get; set; }

        public bool SendFault { get; set; }

        public bool AttachComtrade { get; set; }

        /// <summary>
        /// Returns false, after a message, when the pair is already linked or saving fails; true
        /// once saved.
        /// </summary>
        public bool Link(Installation installation, Contact contact, ContactInstallation contactInstallation, int oldContactId)
        {
            if ((insertOrEdit || contact.Id != oldContactId) && contactInstallationRepository.Verify(contact, installation))
            {
                GetService<IMessageBoxService>().ShowInfoMessage(Resources.This_configuration_already_exists_in_the_database_Please_define_another_contact_or_installation);
                return false;
            }

            try
            {
                if (insertOrEdit)
                {
                    contactInstallationRepository.Create(contactInstallation);
                }
                else
                {
                    contactInstallationRepository.Update(contactInstallation, oldContactId);
                }
            }
            catch (System.Exception e)
            {
                GetService<IMessageBoxService>().ShowErrorMessage(e.Message);
                return false;
            }
            return true;
        }
    }
}
