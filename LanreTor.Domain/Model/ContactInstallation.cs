/*
 * Links a contact to an installation and says which mails the contact gets for it: fault location
 * (SendFault, with the record attached when AttachComtrade) and equipment alarms.
 */
using LanreTor.Domain.Repository;

namespace LanreTor.Domain.Model
{
    public class ContactInstallation
    {
        private readonly IInstallationRepository installationRepository;
        private readonly IContactRepository contactRepository;

        public int ContactId { get; set; }
        public int InstallationId { get; set; }
        public bool SendFault { get; set; }
        public bool MailEquipmentAlarm { get; set; }
        public bool AttachComtrade { get; set; }

        public ContactInstallation(IInstallationRepository installationRepository, IContactRepository contactRepository)
        {
            this.installationRepository = installationRepository;
            this.contactRepository = contactRepository;
        }
    }
}
