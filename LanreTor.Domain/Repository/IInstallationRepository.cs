/*
 * Declares the Installation repository: a name-based existence check, the installation for a given
 * equipment id, and setters that supply the equipment and contact-installation repositories.
 */
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;

namespace LanreTor.Domain.Repository
{
    public interface IInstallationRepository : IRepository<Installation>
    {
        bool InstallationExists(string name);
        Installation GetInstallationByEquipment(int equipmentId);

        void SetEquipmentRepository(IEquipmentRepository equipmentRepository);
        void SetContactInstallationRepository(IContactInstallationRepository contactInstallationRepository);

    }
}
