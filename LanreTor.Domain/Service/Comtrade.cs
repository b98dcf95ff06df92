/*
 * Static helpers for fault-recorder records. They build a record's local path, which deletion and
 * header reading use to find it on disk. CheckLocationFaultLine reads header fault lines, stores
 * them, flags the record and mails contacts. DeleteRecords removes records from disk and database,
 * and GetRecordsHistory lists stored ones. LocateFault pairs a traveling-wave record with matching
 * records from the other end of its power line and runs the advanced algorithm, falling back to
 * the basic one. A second LocateFault overload runs only the timestamp algorithm on given
 * timestamp strings.
 */
#region Using
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using WelreNix.Util;
using WelreNix.Util.Properties;
using Timestamp;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;


// Platform Libraries
using ComtradeService;

#endregion Using

namespace LanreTor.Domain.Service
{
    public class Comtrade
    {
	    static readonly Logger Logger = LogManager.GetCurrentClassLogger();

	    public static string GetLocalComtradeRecordPath(Model.Equipment.Equipment equipment, Model.Comtrade.Comtrade record, string recordsPath)
	    {
		    // The path is recordsPath, then "Location,Name" of the unit, then the unit's directory
		    // for the record type. For example, a unit with Location "North" and Name "R1" under
		    // "C:\rec" starts at "C:\rec\North,R1".
		    string subPath = Path.Combine(GetLocalEquipmentPath(equipment, recordsPath), equipment.GetLocalTypeDirectory(record.Type));

		    // DR60 records use the bare record name, which DeleteRecords may find as a directory;
		    // other models use "<name>.zic".
		    if (equipment.DeviceModel == "DR60")
		    {
			    return Path.Combine(subPath, record.Name);
		    }

		    return Path.Combine(subPath, $"{record.Name}.zic");
	    }

        public static string GetLocalEquipmentPath(Model.Equipment.Equipment equipment, string recordsPath)
        {
            string subPath = equipment.Location + "," + equipment.Name;
            return Path.Combine(recordsPath, subPath);
        }

        public static void CheckLocationFaultLine(IComtradeRepository comtradeRepository, ILocationFaultLineRepository locationFaultLineRepository,
            Model.Equipment.Equipment equipment, Model.Comtrade.Comtrade comtrade, List<ContactInstallation> contactInstallationItems,
            List<Contact> contactItems, string comtradeRecordLocalPath)
        {
            // The parsed list is attached to the record even when it is empty, before the early
            // return.
            var locationFaultLineList = LocationFaultLine.GetZicLocationFaultLine(equipment, comtrade, comtradeRecordLocalPath);
            comtrade.LocationFaultLineList = locationFaultLineList;
            if (locationFaultLineList == null || locationFaultLineList.Count <= 0) return;
            locationFaultLineRepository.InsertFaultLocationInfo(comtrade);
            // An Id still 0 after the insert is treated as a failed insert. It is logged and stops
            // the method before the fault alarm update and any mail.
            if (comtrade.LocationFaultLineList.Exists(o => o.Id == 0))
            {
                Logger.Error($"Unable to find comtrade '{comtrade.Name}' on database during checking location fault line.");
                return;
            }
            comtradeRepository.UpdateComtradeFaultAlarm(comtrade, equipment.Id);
            {
                // When no mail is attempted, for example because no linked contact has SendFault
                // set, this stays true and the record is still marked as sent.
                var allMailSent = true;
                // Only contacts linked to this unit's installation are considered. Contacts with
                // SendFault off, or with a ContactId missing from contactItems, are skipped
                // without affecting allMailSent.
                var items = contactInstallationItems.Where(o => o.InstallationId == equipment.InstallationId).ToList();
                foreach (var contactInstallation in items)
                {
                    if (!contactInstallation.SendFault) continue;
                    var textToSend = string.Format(Resources.Fault_location_found, equipment.Name);
                    var rpvContact = contactItems.FirstOrDefault(o => o.Id == contactInstallation.ContactId);
                    if (rpvContact == null) continue;

                    if (!Mail.SendEmail(equipment, comtradeRecordLocalPath, textToSend, contactInstallation.AttachComtrade, rpvContact.Email))
                    {
                        allMailSent = false;
                    }
                }

                // Marking happens only if every attempted mail succeeded. One failure leaves the
                // record unmarked.
                if (allMailSent)
                {
                    comtradeRepository.MarkComtradeWithFaultAsSent(comtrade);
                }
            }
        }

        public static bool DeleteRecords(IComtradeRepository comtradeRepository, IList comtradeRecords, List<Model.Equipment.Equipment> equipments, EquipmentPoolManagerConfig equipmentPoolManagerConfig)
        {
            try
            {
                // The selection is copied first and cast to records; an item of another type makes
                // Cast throw, which the catch turns into false.
                var toDelete = new List<Model.Comtrade.Comtrade>(comtradeRecords.Cast<Model.Comtrade.Comtrade>());
                foreach (var comtradeRecord in toDelete)
                {
                    var equipment = equipments.FirstOrDefault(o => o.Id == comtradeRecord.EquipmentId);
                    // A record whose unit is not in equipments is skipped entirely and stays in
                    // the database.
                    if (equipment == null) continue;
                    var file = GetLocalComtradeRecordPath(equipment, comtradeRecord, equipmentPoolManagerConfig.ComtradeDirectory);
                    // Either a file or a directory is removed, depending on what exists at the
                    // path. The database row is deleted even when neither exists.
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                        Logger.Debug("Deleted file on the disk: " + file);
                    }
                    else if (Directory.Exists(file))
                    {
                        Directory.Delete(file, true);
                        Logger.Debug("Deleted directory on the disk: " + file);
                    }

                    comtradeRepository.Delete(comtradeRecord);
                    Logger.Debug("Deleted from database: " + file);
                }
                return true;
            }
            catch (Exception ex)
            {
                // An exception stops the loop. Records already handled stay deleted, and the
                // method returns false.
                Logger.ErrorException("Error while deleting comtrade record!", ex);
                return false;
            }
        }

        public static List<Model.Comtrade.Comtrade> GetRecordsHistory(IComtradeRepository comtradeRepository, IEquipmentPoolManagerConfigRepository equipmentPoolManagerConfigRepository)
        {
            try
            {
                var equipmentPoolManagerConfig = equipmentPoolManagerConfigRepository.GetConfig();
                // The history size is bounded by the configured SqlLimit. Any error, including a
                // failed config read, yields null.
                return comtradeRepository.GetRecordsHistory(equipmentPoolManagerConfig.SqlLimit);
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error while gathering comtrade records history!", ex);
                return null;
            }
        }

        public static List<FaultLocation> LocateFault(IComtradeRepository comtradeRepository, IPowerlineRepository powerlineRepository, IFaultLocationRepository faultLocationRepository,
            Model.Comtrade.Comtrade travelingWaveRecord, FaultLocationAlgorithm basicAlgorithm, FaultLocationAlgorithm advancedAlgorithm, string recordsRepositoryPath, Powerline powerTransmissionLine = null)
        {
            Logger.Info("Fault location: started for {0}.", travelingWaveRecord.Name);

            var faultLocationListPl = new List<FaultLocation>();
            var comtradeReaderService = new ComtradeReaderService(new ComtradeService.Repository.FileSystemComtradeRepository(recordsRepositoryPath));

            Powerline powerLine = powerTransmissionLine;
            // Without a given line, the line is resolved from the record. When none is found, the
            // result is an empty list.
            if (powerTransmissionLine == null)
            {
                powerLine = PowerLineService.GetPowerlineByTwRecord(powerlineRepository, travelingWaveRecord);

                if (powerLine == null)
                {
                    return faultLocationListPl;
                }
            }

            var equipmentSource = powerLine.EquipmentA;
            var equipmentTarget = powerLine.EquipmentB;

            var recordFinder = new RecordFinder();
            // sameSource tells whether the record came from end A. The search then looks for
            // traveling-wave records from the opposite terminal, using the window value 200000000.
            // A null EquipmentA makes this throw.
            var sameSource = travelingWaveRecord.EquipmentId == equipmentSource.Id;
            var twRecordTargetList = recordFinder.MatchTwRecordList(comtradeRepository, travelingWaveRecord, travelingWaveRecord.Type, sameSource ? powerLine.TerminalB : powerLine.TerminalA, 200000000L).ToList();

            // With no matching record from the other end, nothing is located and the empty list is
            // returned.
            if (twRecordTargetList.Count < 1)
            {
                Logger.Info("Fault location: traveling wave record from target not found.");

                return faultLocationListPl;
            }

            // The source wave form is matched to end A's traveling-wave record: the given record
            // when it is from A, otherwise the first match. The target wave form is then matched
            // to that source wave form.
            var waveFormSource = recordFinder.MatchRecord(comtradeRepository, sameSource ? travelingWaveRecord : twRecordTargetList[0],
                AvailableTypes.WaveForm, equipmentSource.Id, 5000000000L);
            var waveFormTarget = recordFinder.MatchRecord(comtradeRepository, waveFormSource, AvailableTypes.WaveForm, equipmentTarget.Id, 5000000000L);
            // hasEvent persists across loop iterations. It is set when a target record already has
            // a stored switch-on fault location, or when an earlier iteration found a switch-on.
            // While it is set, distance-less switch-on events are not kept.
            var hasEvent = false;
            foreach (var twRecordTarget in twRecordTargetList)
            {
                var twRecordSource = sameSource ? travelingWaveRecord : twRecordTarget;
                var twRecordTarget2 = sameSource ? twRecordTarget : travelingWaveRecord;

                if (faultLocationRepository.GetByFaultType(twRecordTarget.Id, (int)Model.Comtrade.Comtrade.CoherentWaveFaultTypeSpecification.SWITCH_ON).Count > 0)
                {
                    hasEvent = true;
                }

                var faultLocationService = new FaultLocationService(twRecordSource, twRecordTarget2, waveFormSource,
                    waveFormTarget, equipmentSource, equipmentTarget, powerLine, comtradeReaderService);

                var faultLocationList = new List<FaultLocation>();
                var faultLocationEvent = new List<FaultLocation>();

                // The advanced algorithm runs only when both wave forms were found. An exception
                // is logged and leaves the list empty.
                if (waveFormSource != null && waveFormTarget != null)
                {
                    Logger.Info("Fault location: advanced algorithm.");
                    try
                    {
                        faultLocationList = faultLocationService.LocateByAdvancedAlgorithm(advancedAlgorithm);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("An exception has occurred during Advanced fault location of record {0}: " + ex.Message, twRecordSource.Name);
                    }
                }
                else
                {
                    Logger.Info("Fault location: wave form record pair not found.");
                }

                if (!hasEvent)
                {
                    // Keeps entries with a NaN distance and a SWITCH_ON type, that is, switch-on
                    // events without a location.
                    faultLocationEvent = GetSwitchOnEventsOnly(faultLocationList);
                }

                // Entries with a NaN distance are removed. Only when nothing remains does the
                // basic algorithm run, using the line's Threshold as its fault radius.
                faultLocationList = GetAllFaultsWithoutEvents(faultLocationList);
                if (faultLocationList.Count < 1)
                {
                    Logger.Info("Fault location: basic algorithm.");
                    double basicFaultRadius = Convert.ToDouble(powerLine.Threshold);
                    try
                    {
                        faultLocationList = faultLocationService.LocateByBasicAlgorithm(basicAlgorithm, basicFaultRadius);
                    }
                    catch (Exception exception)
                    {
                        Logger.Error("An exception has occurred during basic fault location: " + exception.Message);
                    }
                }

                // When distance-less switch-on events were kept, the first located fault is
                // relabelled SWITCH_ON. With no located faults, the events themselves become the
                // result.
                if (faultLocationEvent.Count > 0)
                {
                    if (faultLocationList.Count > 0)
                    {
                        faultLocationList.First().FaultType = (int)Model.Comtrade.Comtrade.CoherentWaveFaultTypeSpecification.SWITCH_ON;
                    }
                    else
                    {
                        faultLocationList = faultLocationEvent;
                    }
                }

                if (faultLocationList.Any(o => o.FaultType == (int)Model.Comtrade.Comtrade.CoherentWaveFaultTypeSpecification.SWITCH_ON))
                {
                    Logger.Info("Fault location: Switch-on Event detected ");
                    hasEvent = true;
                }

                // The count excludes NaN-distance entries and is used only for the log. The full
                // list, events included, is added to the result.
                var faultLocationListWithoutEvent = GetAllFaultsWithoutEvents(faultLocationList);

                var faultLocationListNotEmptyCount = faultLocationListWithoutEvent.Count;
                Logger.Info(string.Format("Number of faults located: {0}", faultLocationListNotEmptyCount));
                faultLocationListPl.AddRange(faultLocationList);
            }
            Logger.Info("Fault location: finished.");
            return faultLocationListPl;
        }

        static List<FaultLocation> GetSwitchOnEventsOnly(List<FaultLocation> faultLocationList)
        {
            return faultLocationList.FindAll(fault => (double.IsNaN(fault.DistanceFromSource) && fault.FaultType == (int)Model.Comtrade.Comtrade.CoherentWaveFaultTypeSpecification.SWITCH_ON));
        }

        static List<FaultLocation> GetAllFaultsWithoutEvents(List<FaultLocation> faultLocationList)
        {
            // Keeps every entry whose distance is a number, regardless of its fault type.
            return faultLocationList.FindAll(fault => (!double.IsNaN(fault.DistanceFromSource)));
        }

        #region For Scheduled Task

        public static List<FaultLocation> LocateFault(Model.Comtrade.Comtrade travelingWaveSourceRecord, Model.Comtrade.Comtrade travelingWaveTargetRecord,
            Powerline powerTransmissionLine, FaultLocationAlgorithm timestampAlgorithm, List<string> timestampFromSource, List<string> timestampFromTarget)
        {
            // Each timestamp string is parsed into a NanoDateTime. An unparsable string fails the
            // whole call, since nothing here catches it.
            var timestampsSource = timestampFromSource.Select(ts => new NanoDateTime(ts, false)).ToList();
            var timestampsTarget = timestampFromTarget.Select(ts => new NanoDateTime(ts, false)).ToList();

            // This path uses no repositories or wave forms: only the two records, the line and the
            // parsed timestamps reach the timestamp algorithm.
            var faultLocationService = new FaultLocationService(travelingWaveSourceRecord, travelingWaveTargetRecord, timestampsSource, timestampsTarget, powerTransmissionLine);
            return faultLocationService.LocateByTimestampAlgorithm(timestampAlgorithm);
        }

        #endregion For Scheduled Task
    }
}
