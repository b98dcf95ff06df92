/*
 * Declares the Equipment repository, adding lookups by installation id or name, existence checks
 * by installation and by host or IP, a joined equipment-and-installation DataTable, and delete by
 * id.
 */
using LanreTor.Domain.Model.Equipment;
using System.Collections.Generic;
using System.Data;

namespace LanreTor.Domain.Repository
{
    public interface IEquipmentRepository : IRepository<Equipment>
    {
        bool InstallationExists(int installationId);
        List<Equipment> GetListByInstallation(int installationId);
        List<Equipment> GetListByInstallation(string name);
        List<Equipment> GetRPVListByInstallation(string name);
        List<Equipment> GetRPVList();
        bool EquipmentExistsByIp(string hostOrIp);

        DataTable GetDataTableEquipmentAndInstallation();

        void Delete(int id);

        /// <summary>
        /// Equipment and installation repositories each expose a setter for the other, so their
        /// mutual link is set after both exist.
        /// </summary>
        void SetInstallationRepository(IInstallationRepository installationRepository);

    }
}
