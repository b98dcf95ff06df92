/*
 * Runs one of three fault location algorithms for a pair of traveling-wave records on a powerline
 * and turns the located faults into FaultLocation items. The first constructor stores timestamp
 * lists for LocateByTimestampAlgorithm. The second builds terminals from equipment and keeps a
 * reader service for LocateByBasicAlgorithm, and the third also keeps the wave-form records that
 * LocateByAdvancedAlgorithm loads. Fields a constructor does not set stay null. Each entry method
 * builds an IFaultLocator and hands it to Locate, which runs the calculation with the line's
 * section data, clamps distances to the line and drops near duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ComtradeService;
using ComtradeService.Interfaces;
using ComtradeService.Models;
using FaultLocator;
using FaultLocator.Exceptions;
using FaultLocator.Methods;
using FaultLocator.Utility;
using Timestamp;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Model.Equipment;
using NLog;

namespace LanreTor.Domain.Service
{
    public class FaultLocationService
    {
        /// <summary>
        /// Tolerance in km beyond either end of the line: distances within it are snapped to the
        /// nearer end, and distances past it are discarded.
        /// </summary>
        private const int DISTANCE_OFFSET = 2;
        private IComtradeReaderService comtradeReaderService;
        private Model.Comtrade.Comtrade travelingWaveSourceRecord;
        private Model.Comtrade.Comtrade travelingWaveTargetRecord;
        private Model.Comtrade.Comtrade waveFormSourceRecord;
        private Model.Comtrade.Comtrade waveFormTargetRecord;
        private ITerminal sourceTerminal;
        private ITerminal targetTerminal;
        private List<NanoDateTime> sourceTimestamp;
        private List<NanoDateTime> targetTimestamp;
        private Powerline powerTransmissionLine;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public FaultLocationService(Model.Comtrade.Comtrade travelingWaveSourceRecord, Model.Comtrade.Comtrade travelingWaveTargetRecord,
            List<NanoDateTime> sourceTimestamp, List<NanoDateTime> targetTimestamp, Powerline powerTransmissionLine)
        {
            this.travelingWaveSourceRecord = travelingWaveSourceRecord;
            this.travelingWaveTargetRecord = travelingWaveTargetRecord;
            this.sourceTimestamp = sourceTimestamp;
            this.targetTimestamp = targetTimestamp;
            this.powerTransmissionLine = powerTransmissionLine;
        }

        public FaultLocationService(Model.Comtrade.Comtrade travelingWaveSourceRecord,
            Model.Comtrade.Comtrade travelingWaveTargetRecord,
            Model.Equipment.Equipment sourceEquipment,
            Model.Equipment.Equipment targetEquipment,
            Powerline powerTransmissionLine,
            IComtradeReaderService comtradeReaderService)
        {
            this.travelingWaveSourceRecord = travelingWaveSourceRecord;
            this.travelingWaveTargetRecord = travelingWaveTargetRecord;
            sourceTerminal = CreateTerminal(sourceEquipment);
            targetTerminal = CreateTerminal(targetEquipment);
            this.comtradeReaderService = comtradeReaderService;
            this.powerTransmissionLine = powerTransmissionLine;
        }

        public FaultLocationService(Model.Comtrade.Comtrade travelingWaveSourceRecord,
            Model.Comtrade.Comtrade travelingWaveTargetRecord,
            Model.Comtrade.Comtrade sourceWaveFormRecord,
            Model.Comtrade.Comtrade targetWaveFormRecord,
            Model.Equipment.Equipment sourceEquipment,
            Model.Equipment.Equipment targetEquipment,
            Powerline powerTransmissionLine,
            IComtradeReaderService comtradeReaderService)
        {
            this.travelingWaveSourceRecord = travelingWaveSourceRecord;
            this.travelingWaveTargetRecord = travelingWaveTargetRecord;
            this.waveFormSourceRecord = sourceWaveFormRecord;
            this.waveFormTargetRecord = targetWaveFormRecord;
            sourceTerminal = CreateTerminal(sourceEquipment);
            targetTerminal = CreateTerminal(targetEquipment);
            this.comtradeReaderService = comtradeReaderService;
            this.powerTransmissionLine = powerTransmissionLine;
        }

        /// <summary>
        /// The reader service finds records by terminal, so the station name comes from the
        /// equipment's Location and the device identifier from its Name.
        /// </summary>
        private ITerminal CreateTerminal(Model.Equipment.Equipment equipment)
        {
            return new Terminal()
            {
                StationName = equipment.Location,
                RecordingDeviceIdentifier = equipment.Name
            };
        }

        /// <summary>
        /// Lists the records of the given type for the terminal and loads the first one whose Id
        /// contains recordName as a substring. It logs and returns null when the list is null or
        /// nothing matches, and only a found record is loaded.
        /// </summary>
        private IComtradeRecord LoadRecord(ITerminal terminal, ComtradeRecordType recordType, string recordName)
        {
            List<IComtradeRecord> comtradeRecords = comtradeReaderService.ListRecords(terminal, recordType);
            if (comtradeRecords == null)
            {
                Logger.Info(String.Format("Error loading record '{0}'. Reason: records list is null.", recordName));
                return null;
            }

            IComtradeRecord comtradeRecord = comtradeRecords.FirstOrDefault(element => element.Id.IndexOf(recordName) >= 0);
            if (comtradeRecord != null)
            {
                comtradeReaderService.LoadRecord(comtradeRecord);
            }
            else
            {
                Logger.Info(String.Format("Record file was not found in records folder [{0}].", recordName));
            }

            return comtradeRecord;
        }

        /// <summary>
        /// Returns the Index of each analog channel whose circuit component name equals the given
        /// name, in header order, skipping neutral channels (phase "N"). An empty array means no
        /// match, and LocateByAdvancedAlgorithm treats that as a failure.
        /// </summary>
        private int[] ObtainCurrentCircuitChannelsIdentifiers(IComtradeRecord waveFormRecord, String circuitComponentName)
        {
            List<int> channelsIndexes = new List<int>();
            List<AnalogInputChannelHeader> currentChannels = waveFormRecord.Configuration.AnalogInputChannelHeaders.
                Where(ch => ch.CircuitComponentName == circuitComponentName && ch.PhaseName != "N").ToList();

            foreach (AnalogInputChannelHeader ch in currentChannels)
            {
                channelsIndexes.Add(ch.Index);
            }

            return channelsIndexes.ToArray();
        }

        private List<FaultLocation> Locate(IFaultLocator faultLocator, FaultLocationAlgorithm faultLocationAlgorithm)
        {
            List<FaultLocation> faultLocations = new List<FaultLocation>();

            // First segment distance
            double lengthA = (double) powerTransmissionLine.LengthSectionA;
            // Travelling speed constant of the traveling wave in the monitored EHV transmission line 
            double ksectionA = (double) powerTransmissionLine.KSectionA;
            // Total line length used for the range checks below; a single-section line keeps just
            // the length of section A.
            double connectivityDistance = lengthA;

            try
            {
                // A positive KSectionB marks a two-section line and selects the four-argument
                // calculation; zero or a negative value uses section A alone.
                if (powerTransmissionLine.KSectionB > 0)
                {
                    //Second segment distance
                    double lengthB = (double) powerTransmissionLine.LengthSectionB;

                    //Travelling speed constant of the traveling wave in the monitored EHV transmission line
                    double ksectionB = (double) powerTransmissionLine.KSectionB;

                    //Distance between both segments
                    connectivityDistance = lengthA + lengthB;

                    faultLocator.Calculate(lengthA, ksectionA, lengthB, ksectionB);
                }
                else
                {
                    faultLocator.Calculate(lengthA, ksectionA);
                }

                // When no faults are found the result is an empty list. A FaultLocatorException is
                // logged and also yields an empty list, so callers cannot tell the two cases apart
                // from the result.
                if (faultLocator.NumberOfFaults < 1)
                {
                    return faultLocations;
                }
            }
            catch (FaultLocatorException ex)
            {
                Logger.ErrorException("Error while running fault locator service.", ex);
                return faultLocations;
            }

            // Iterates over a copy of FaultsList, while the snapping below writes into the fault
            // objects themselves. Example with connectivityDistance 51: -3 is discarded, -1.5
            // becomes 0 from source and 51 from target, 52 becomes 51 and 0, 54 is discarded
            // because it exceeds 53, and 20 is kept as calculated.
            foreach (FaultBase fault in faultLocator.FaultsList.ToList())
            {
                if (fault.distanceFromSource < -DISTANCE_OFFSET)
                {
                    Logger.Debug(String.Format("The value of the calculated distance occurred before Terminal A. Distance: {0} km.", fault.distanceFromSource));
                    continue;
                }
                else
                if (fault.distanceFromSource > connectivityDistance + DISTANCE_OFFSET)
                {
                    Logger.Debug(String.Format("The value of the calculated distance is greater than line length (length + 2 km). Distance: {0} km.", fault.distanceFromSource));
                    continue;
                }
                else
                if (fault.distanceFromSource < 0 && fault.distanceFromSource >= -DISTANCE_OFFSET) //Ex.: -2 >= -2
                {
                    fault.distanceFromSource = 0; //manda o ponto para o A
                    fault.distanceFromTarget = connectivityDistance;
                }
                else
                if (fault.distanceFromSource >= connectivityDistance && fault.distanceFromSource <= connectivityDistance + DISTANCE_OFFSET) //Ex.: 51 < 52 < 52+2
                {
                    fault.distanceFromSource = connectivityDistance; //manda o ponto para o B
                    fault.distanceFromTarget = 0;
                }

                // Removes duplicate faults (if there is less than 0.5 km of difference between them)
                if (faultLocations.Any(savedFault => Math.Abs(savedFault.DistanceFromSource - fault.distanceFromSource) < 0.5))
                {
                    // Only the first fault in list order is kept. The comparison uses the snapped
                    // distances, so several faults snapped to the same end merge into one.
                    continue;
                }

                // A null algorithm is stored with id 0. The profile type is stored as an int in
                // FaultType, which FaultLocationResultService compares with SWITCH_ON.
                FaultLocation faultLocation = new FaultLocation(fault.distanceFromSource,
                        fault.distanceFromTarget,
                        fault.timestampFromSource,
                        fault.timestampFromTarget,
                        powerTransmissionLine.Id,
                        travelingWaveSourceRecord.Id,
                        travelingWaveTargetRecord.Id,
                        faultLocationAlgorithm != null ? faultLocationAlgorithm.Id : 0,
                        (int)fault.profile.Type);

                faultLocations.Add(faultLocation);

                Logger.Info(String.Format("Fault located at [from source: {0} km; from target: {1} km]; Profile: {2}; Algorithm: {3}; Timestamp for source TW record [{4}]: {5}; Timestamp for target TW record [{6}]: {7};",
                        fault.distanceFromSource,
                        fault.distanceFromTarget,
                        Constants.ProfileAbbreviations[fault.profile.Type],
                        Constants.AlgoritmhsAbbreviations[fault.profile.Algorithm.Type],
                        travelingWaveSourceRecord.Name, fault.timestampFromSource.ToString(),
                        travelingWaveTargetRecord.Name, fault.timestampFromTarget.ToString()));
            }

            return faultLocations;
        }

        /// <summary>
        /// Needs one of the constructors that take equipment. Both traveling-wave records are
        /// looked up by name and handed to FaultLocatorBasic together with the threshold.
        /// </summary>
        public List<FaultLocation> LocateByBasicAlgorithm(FaultLocationAlgorithm basicAlgorithm, double threshold)
        {
            IComtradeRecord source = LoadRecord(sourceTerminal, ComtradeRecordType.TravelingWave, travelingWaveSourceRecord.Name);
            IComtradeRecord target = LoadRecord(targetTerminal, ComtradeRecordType.TravelingWave, travelingWaveTargetRecord.Name);

            IFaultLocator faultLocator = new FaultLocatorBasic(source, target, threshold);
            return Locate(faultLocator, basicAlgorithm);
        }

        /// <summary>
        /// Needs the constructor with wave-form records. The source wave-form record is checked
        /// before the target one is loaded, and either missing record logs and returns an empty
        /// list. The source channels come from CurrentCircuitNameA and the target channels from
        /// CurrentCircuitNameB.
        /// </summary>
        public List<FaultLocation> LocateByAdvancedAlgorithm(FaultLocationAlgorithm advancedAlgorithm)
        {
            List<FaultLocation> faultLocations = new List<FaultLocation>();

            string recordNotFoundMessage = "Unable to locate fault by advanced algorithm because the wave form {0} record was not found in records folder.";

            IComtradeRecord travelingWaveSourceComtradeRecord = LoadRecord(sourceTerminal, ComtradeRecordType.TravelingWave, travelingWaveSourceRecord.Name);
            IComtradeRecord travelingWaveTargetComtradeRecord = LoadRecord(targetTerminal, ComtradeRecordType.TravelingWave, travelingWaveTargetRecord.Name);
            IComtradeRecord sourceComtradeRecord = LoadRecord(sourceTerminal, ComtradeRecordType.WaveForm, waveFormSourceRecord.Name);

            if (sourceComtradeRecord == null)
            {
                Logger.Info(string.Format(recordNotFoundMessage, "source"));
                return faultLocations;
            }

            IComtradeRecord targetComtradeRecord = LoadRecord(targetTerminal, ComtradeRecordType.WaveForm, waveFormTargetRecord.Name);

            if (targetComtradeRecord == null)
            {
                Logger.Info(string.Format(recordNotFoundMessage, "target"));
                return faultLocations;
            }

            int[] sourceChannelsIndexes = ObtainCurrentCircuitChannelsIdentifiers(sourceComtradeRecord, powerTransmissionLine.CurrentCircuitNameA);
            int[] targetChannelsIndexes = ObtainCurrentCircuitChannelsIdentifiers(targetComtradeRecord, powerTransmissionLine.CurrentCircuitNameB);

            if (sourceChannelsIndexes.Length == 0 || targetChannelsIndexes.Length == 0)
            {
                Logger.Info("Unable to locate fault by advanced algorithm because the current circuit indexes were not found.");
                return faultLocations;
            }

            // The fault parameters are built from the line's AdvancedParameters at call time.
            IFaultLocator faultLocator = new FaultLocatorAdvanced(travelingWaveSourceComtradeRecord,
                travelingWaveTargetComtradeRecord, sourceComtradeRecord, targetComtradeRecord, sourceChannelsIndexes,
                targetChannelsIndexes, powerTransmissionLine.AdvancedParameters.CreateFaultParameters());

            return Locate(faultLocator, advancedAlgorithm);
        }

        /// <summary>
        /// Needs the constructor with timestamp lists. No records are loaded, and the
        /// traveling-wave records only supply the ids stored on each result.
        /// </summary>
        public List<FaultLocation> LocateByTimestampAlgorithm(FaultLocationAlgorithm timestampAlgorithm)
        {
            IFaultLocator faultLocator = new FaultLocatorTimestamp(sourceTimestamp, targetTimestamp);
            return Locate(faultLocator, timestampAlgorithm);
        }
    }
}
