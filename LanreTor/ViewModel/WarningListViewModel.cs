/*
 * Lists which contacts get the mails of which installation, one row per link with the columns
 * contactId, installationId, installation, contact and alarmQuantity; the view reads the two ids
 * of the selected row to edit or remove it.
 */
using System.Data;
using LanreTor.Domain.Repository;
using WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
    public class WarningListViewModel : ControlViewModelBase
    {
        private readonly IContactInstallationRepository contactInstallationRepository;

        public WarningListViewModel(IContactInstallationRepository contactInstallationRepository)
        {
            this.contactInstallationRepository = contactInstallationRepository;
        }

        public string Title => Resources.Warnings;
        public string Installation => Resources.Installation;
        public string Contact => Resources.Contact;
        public string AlarmQuantity => Resources.Alarm_Quantity;

        public DataTable ContactInstallationList => contactInstallationRepository.GetContactInstallationList();
    }
}
