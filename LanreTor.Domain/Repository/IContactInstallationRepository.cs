/*
 * Declares the contact-installation link contract, which does not extend IRepository. It offers
 * lookups in both directions, a DataTable view, a Verify check on a contact and installation pair,
 * and bulk delete by installation.
 */
using System.Collections.Generic;
using System.Data;
using LanreTor.Domain.Model;

namespace LanreTor.Domain.Repository
{
    public interface IContactInstallationRepository
    {
        List<ContactInstallation> GetList();
        void Create(ContactInstallation contactInstallation);
        /// <summary>
        /// The previous contact id is passed separately from the updated link.
        /// </summary>
        void Update(ContactInstallation contactInstallation, int oldContactId);
        void Delete(ContactInstallation contactInstallation);
        List<Installation> GetInstallationListByContact(int contactId);
        List<Contact> GetContactListByInstallation(int installationId);
        DataTable GetContactInstallationList();
        bool Verify(Contact contact, Installation installation);
        void DeleteByInstallation(Installation installation);
    }
}
