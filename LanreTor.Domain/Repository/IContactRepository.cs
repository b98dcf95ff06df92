/*
 * Declares Contact storage plus a setter that supplies the contact-installation repository after
 * construction.
 */
using LanreTor.Domain.Model;

namespace LanreTor.Domain.Repository
{
    public interface IContactRepository : IRepository<Contact>
    {
        void SetContactInstallationRepository(IContactInstallationRepository contactInstallationRepository);
    }
}
