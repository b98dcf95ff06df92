/*
 * Keeps power-line terminal strings in step with equipment data and maps traveling-wave records to
 * power lines. Terminal strings have the form "Location,Name,Terminal", and both static methods
 * build or rewrite that form. One method rewrites the first two fields when equipment changes; the
 * other builds the same string from a record to look up its line.
 */
using System;
using System.Linq;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Model.Equipment;
using NLog;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Repository;

namespace LanreTor.Domain.Service
{
    public class PowerLineService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public PowerLineService()
        {
        }

        /// <summary>
        /// Rewrites the terminal string on the side of each line that refers to this equipment,
        /// then saves that line through the repository. It does nothing when the repository reports
        /// no lines for the equipment.
        /// </summary>
        public static void CheckAndUpdateTransmissionLine(IPowerlineRepository powerlineRepository, Model.Equipment.Equipment equipment)
        {
            if (powerlineRepository.EquipmentExists(equipment.Id))
            {
                foreach (var transmissionLine in powerlineRepository.GetListByEquipmentId(equipment.Id))
                {
                    // Any line whose side A is not this equipment is treated as side B.
                    if (transmissionLine.EquipmentAId == equipment.Id)
                    {
                        // Keeps the third comma-separated field, the terminal, and replaces
                        // location and name. For example, "Old,Relay,T1" becomes
                        // "NewLoc,NewName,T1".
                        transmissionLine.TerminalA = string.Format("{0},{1},{2}",
                            equipment.Location, equipment.Name, transmissionLine.TerminalA.Split(',')[2]);
                    }
                    else
                    {
                        transmissionLine.TerminalB = string.Format("{0},{1},{2}",
                            equipment.Location, equipment.Name, transmissionLine.TerminalB.Split(',')[2]);
                    }
                    powerlineRepository.Update(transmissionLine);
                }
            }
        }

        /// <summary>
        /// Returns null for non-traveling-wave record types, when no line matches, or when any
        /// exception is thrown. Exceptions are logged and not rethrown.
        /// </summary>
        public static Powerline GetPowerlineByTwRecord(IPowerlineRepository powerlineRepository, Model.Comtrade.Comtrade travelingWaveRecord)
        {
            try
            {
                if(travelingWaveRecord.Type != AvailableTypes.TravelingWave1 &&
                    travelingWaveRecord.Type != AvailableTypes.TravelingWave2)
                {
                    return null;
                }
                
                var terminal = GetTerminalName(travelingWaveRecord);
                
                // Side A is searched first, and side B only when side A yields nothing.
                var powerlineList = powerlineRepository.GetByEquipmentAAndTerminalA(travelingWaveRecord.EquipmentId, terminal);
                if(powerlineList.Count == 0)
                {
                    powerlineList = powerlineRepository.GetByEquipmentBAndTerminalB(travelingWaveRecord.EquipmentId, terminal);
                }

                if (powerlineList.Count < 1)
                {
                    logger.Error(
                        $"Power Line corresponding to selected Traveling Wave record not found");
                    return null;
                }

                if (powerlineList.Count > 1)
                {
                    logger.Warn("Selected Traveling Wave record has more than one corresponding Powerline (should be unique). Using the first instance.");
                }

                return powerlineList.First();
            }
            catch (Exception ex)
            {
                logger.Error(String.Format("Power Line corresponding to selected Traveling Wave record not found: [{0}]",
                    ex.Message));
                return null;
            }
        }

        private static string GetTerminalName(Model.Comtrade.Comtrade record)
        {
            // Builds the same three-field form stored in line terminals, so it must match that
            // format exactly for lookups to succeed.
            return string.Format("{0},{1},{2}", record.Equipment.Location, record.Equipment.Name, record.Terminal) ?? string.Empty;
        }
    }
}
