/*
 * Decides which alarms each fault-recorder unit should have and keeps the alarm repository in
 * step, and lists active or past alarms for a set of units. CheckAlarms builds candidate alarms
 * and passes each to AlarmLogic. These are the communication alarm, the unit's own reported alarms
 * and the two record-count alarms. AlarmLogic compares each candidate with the matching stored
 * active alarm. It disables the stored one when the candidate is off and creates one when the
 * candidate is on and none exists. The two lookup methods filter repository results by equipment
 * Id.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;

namespace LanreTor.Domain.Service
{
    public class Alarm
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A count above this raises AboutToLoseLogsAlarm: 71 records raises it, 70 does not.
        /// </summary>
        private const int MAX_NUMBER_OF_RECORDS = 70;

        public static void CheckAlarms(IComtradeRepository comtradeRepository, IAlarmRepository alarmRepository, Model.Equipment.Equipment equipment)
        {
            try
            {
                if (equipment == null)
                {
                    Logger.Error("Null equipment checking alarms!");
                    return;
                }

                // Runs before any evaluation, so it also happens for a unit that has lost
                // communication.
                alarmRepository.ClearOldAlarms(equipment);

                if (!equipment.Communication)
                {
                    // State is always true here, because this branch runs only when Communication
                    // is false.
                    var communicationAlarm = new Model.Alarm
                    {
                        Type = (int)Enum.AlarmNames.CommunicationError,
                        State = !equipment.Communication,
                        EquipmentId = equipment.Id
                    };
                    AlarmLogic(alarmRepository, communicationAlarm, equipment);
                    // Returning early means reported and record-count alarms are not evaluated
                    // while communication is lost.
                    return;
                }

                if (equipment.AlarmList == null)
                    return;
                   
                foreach (var alarm in equipment.AlarmList.ToList())
                {
                    // Stamps each reported alarm with this unit's Id so AlarmLogic matches and
                    // stores it against the right unit.
                    alarm.EquipmentId = equipment.Id;
                    AlarmLogic(alarmRepository, alarm, equipment);
                }

                var numberOfComtrades = comtradeRepository.CheckFaultAndManyRecords(equipment);

                // Both start off so every check either raises or clears them: 0 records raises
                // OldCapacityAlarm, 71 or more raises AboutToLoseLogsAlarm, and 1 to 70 clears
                // both.
                var oldCapacityAlarm = new Model.Alarm
                {
                    Type = (int)Enum.AlarmNames.NoRecordsInPeriod,
                    State = false,
                    EquipmentId = equipment.Id
                };
                var aboutToLoseLogsAlarm = new Model.Alarm
                {
                    Type = (int)Enum.AlarmNames.TooManyRecordsInPeriod,
                    State = false,
                    EquipmentId = equipment.Id
                };
                if (numberOfComtrades > MAX_NUMBER_OF_RECORDS)
                {
                    aboutToLoseLogsAlarm.State = true;
                }
                else if (numberOfComtrades == 0)
                {
                    oldCapacityAlarm.State = true;
                }

                AlarmLogic(alarmRepository, oldCapacityAlarm, equipment);
                AlarmLogic(alarmRepository, aboutToLoseLogsAlarm, equipment);

            }
            catch (Exception e)
            {
                Logger.ErrorException("Error checking alarms.", e);
                // Rethrows after logging, so callers still see the failure.
                throw;
            }
        }

        public static void AlarmLogic(IAlarmRepository alarmRepository, Model.Alarm alarm, Model.Equipment.Equipment equipment)
        {
            // A non-null result is treated as the stored active alarm matching this candidate.
            var alarmOn = alarmRepository.HasAlarmOn(alarm);
            if(alarmOn != null)
            {
                if (!alarm.State)
                {
                    Logger.Debug($"Disable alarm: {alarmOn.NameAlarm}");
                    alarmOn.State = false;
                    alarmRepository.Disable(alarmOn);
                }
                // An active alarm that is still on is left unchanged, so no duplicate is created.
                return;
            }

            if (alarm.State)
            {
                Logger.Debug($"Enable alarm: {alarm.NameAlarm}");
                alarmRepository.Create(alarm);
                // An Id still 0 after Create is treated as a failed insert and only logged, not
                // thrown.
                if (alarm.Id == 0)
                {
                    Logger.Error(
                        $"Unable to find equipment ID '{equipment.Id}' ('{equipment.Name}') " +
                        $"on database during creating alarm '{alarm.NameAlarm}'");
                }
            }
        }

        public static List<Model.Alarm> GetAlarmHistory(IAlarmRepository alarmRepository,
            List<Model.Equipment.Equipment> equipmentList)
        {
            try
            {
                // The inner join keeps only alarms whose EquipmentId matches a listed unit. A unit
                // listed twice yields its alarms twice. Any error yields null rather than an empty
                // list.
                return alarmRepository.GetHistory().Join(equipmentList,
                    alarm => alarm.EquipmentId,
                    equipment => equipment.Id,
                    (alarm, equipment) => alarm).ToList();
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error getting alarms history.", e);
                return null;
            }
        }

        public static List<Model.Alarm> GetAlarmOn(IAlarmRepository alarmRepository,
            List<Model.Equipment.Equipment> equipmentList)
        {
            try
            {
                return alarmRepository.GetOn().Join(equipmentList,
                    alarm => alarm.EquipmentId,
                    equipment => equipment.Id,
                    (alarm, equipment) => alarm).ToList();
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error getting alarms ON.", e);
                return null;
            }
        }
    }
}
