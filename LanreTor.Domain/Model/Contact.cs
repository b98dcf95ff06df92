/*
 * A person who receives the alarm and fault mails of the installations linked to them.
 */
using LanreTor.Domain.Repository;

namespace LanreTor.Domain.Model
{
    public class Contact
    {
        private readonly IContactInstallationRepository contactInstallationRepository;

        public int Id { get; set; }
        public string Name { get; set; }
        public string Telephone { get; set; }
        public string Email { get; set; }

        public Contact(IContactInstallationRepository contactInstallationRepository)
        {
            this.contactInstallationRepository = contactInstallationRepository;
        }
    }
}
