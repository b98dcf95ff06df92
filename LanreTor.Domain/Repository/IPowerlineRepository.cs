/*
 * Declares the Powerline repository; a powerline pairs a side-A device with a side-B device, each
 * with a terminal. Lookups go by either side's equipment id, optionally with its terminal.
 */
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using System.Collections.Generic;

namespace LanreTor.Domain.Repository
{
    public interface IPowerlineRepository : IRepository<Powerline>
    {
        Powerline GetByEquipmentA(int id);
        Powerline GetByEquipmentB(int id);

        /// <summary>
        /// Returns only a bool from two device ids; the list-returning overload below also matches
        /// terminals and circuit names.
        /// </summary>
        bool VerifyIfPowerlineExists(int deviceAId, int deviceBId);
        bool EquipmentExists(int equipmentId);

        List<Powerline> GetListByEquipmentId(int equipmentId);

        /// <summary>
        /// Counts matches instead of returning them.
        /// </summary>
        int CountPowerline(int deviceAId, string terminalA, int deviceBId, string terminalB);
        List<Powerline> VerifyIfPowerlineExists(int deviceAId, string terminalA, string circuitNameA, int deviceBId,
            string terminalB, string circuitNameB);

        List<Powerline> GetByEquipmentAAndTerminalA(int equipmentId, string terminal);
        List<Powerline> GetByEquipmentBAndTerminalB(int equipmentId, string terminal);
    }
}
