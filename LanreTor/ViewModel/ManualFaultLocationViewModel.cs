/*
 * Drives a manual traveling-wave fault location between terminal A and terminal B of a chosen
 * power line, and optionally stores the result. Setting the line, either record, or the timestamp
 * toggle raises a change name that HandlePropertyChanged, subscribed in the constructor, answers
 * by recomputing selection flags, record lists and default timestamps, and by clearing stale
 * distances and the method name. LocateFault runs either the timestamp algorithm on the entered
 * timestamps or the record-based service with the basic and advanced algorithms. It fills the
 * display lists and keeps the raw results in faultLocations. SaveFaultLocationResults then writes
 * those kept results, so it relies on a prior successful LocateFault.
 */
using NLog;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Repository;
using LanreTor.Infrastructure;
using WelreNix.Util.Properties;
using Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Timestamp;

namespace LanreTor.ViewModel
{
    public class ManualFaultLocationViewModel : ControlViewModelBase
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each constant equals the name of the property that raises it and is also a case key in
        /// HandlePropertyChanged, so renaming a property or constant on one side only silently
        /// breaks the reload cascade for that property.
        /// </summary>
        private const string POWER_TRANSMISSION_LINE_EVENT_NAME = "PowerTransmissionLine";
        private const string TRAVELING_WAVE_RECORD_ITEMS_FROM_SOURCE_EVENT_NAME = "TravelingWaveRecordItemsFromSource";
        private const string TRAVELING_WAVE_RECORD_ITEMS_FROM_TARGET_EVENT_NAME = "TravelingWaveRecordItemsFromTarget";
        private const string TRAVELING_WAVE_RECORD_FROM_SOURCE_EVENT_NAME = "TravelingWaveRecordFromSource";
        private const string TRAVELING_WAVE_RECORD_FROM_TARGET_EVENT_NAME = "TravelingWaveRecordFromTarget";
        private const string POWER_TRANSMISSION_LINE_COLLECTION_EVENT_NAME = "PowerTransmissionLineCollection";
        private const string TIMESTAMP_FROM_SOURCE_EVENT_NAME = "TimestampFromSource";
        private const string TIMESTAMP_FROM_TARGET_EVENT_NAME = "TimestampFromTarget";
        private const string DISTANCE_FROM_SOURCE_EVENT_NAME = "DistanceFromSource";
        private const string DISTANCE_FROM_TARGET_EVENT_NAME = "DistanceFromTarget";
        private const string SAVE_RESULTS_EVENT_NAME = "SaveResults";
        private const string POWER_TRANSMISSION_LINE_SELECTED_EVENT_NAME = "PowerTransmissionLineSelected";
        private const string TRAVELING_WAVE_RECORDS_SELECTED_EVENT_NAME = "TravelingWaveRecordsSelected";
        private const string TIMESTAMP_INPUT_ENABLED_EVENT_NAME = "TimestampInputEnabled";
        private const string ALGORITHM_NAME_EVENT_NAME = "AlgorithmName";
        private const string INFO_MESSAGE_EVENT_NAME = "InfoMessage";

        private readonly IPowerlineRepository powerTransmissionLineRepository;
        private readonly IFaultLocationRepository faultLocationRepository;
        private readonly IComtradeRepository comtradeRecordsRepository;

        /// <summary>
        /// Backing fields; faultLocations holds the unfiltered output of the last LocateFault call
        /// and is the only input SaveFaultLocationResults reads.
        /// </summary>
        private ObservableCollection<Powerline> powerTransmissionLineCollection;
        private List<Comtrade> travelingWaveRecordItemsFromSource;
        private List<Comtrade> travelingWaveRecordItemsFromTarget;
        private Comtrade travelingWaveRecordFromSource;
        private Comtrade travelingWaveRecordFromTarget;
        private Powerline powerTransmissionLine;
        private FaultLocationAlgorithm advancedAlgorithm;
        private FaultLocationAlgorithm basicAlgorithm;
        private FaultLocationAlgorithm timestampAlgorithm;
        private List<FaultLocation> faultLocations;
        private string comtradeRecordsLocalPath;
        private List<string> timestampFromSource;
        private List<string> timestampFromTarget;
        private string algorithmName;
        private string infoMessage;
        private List<double> distanceFromSource;
        private List<double> distanceFromTarget;
        private bool saveResults;
        private bool timestampInputEnabled;
        private bool powerTransmissionLineSelected;
        private bool travelingWaveRecordsSelected;

        /// <summary>
        /// Display labels read from localized resources on every access; most append a colon to the
        /// resource text.
        /// </summary>
        public string Title => Resources.Manual_Traveling_Wave_Fault_Location;
        public string SourceTerminalLabel => $"{Resources.Terminal_A}:";
        public string TargetTerminalLabel => $"{Resources.Terminal_B}:";
        public string LineNameLabel => $"{Resources.Line_Name}:";
        public string TimestampFromSourceLabel => $"{Resources.Timestamp_A}:";
        public string TimestampFromTargetLabel => $"{Resources.Timestamp_B}:";
        public string DistanceFromSourceLabel => $"{Resources.Distance_from_Terminal_A}:";
        public string DistanceFromTargetLabel => $"{Resources.Distance_from_Terminal_B}:";
        public string KmLabel => Resources.km;
        public string LocateLabel => Resources.Locate;
        public string EnableTimestampLabel => $"{Resources.Enable_fault_location_by_Timestamp}";
        public string AlgorithmNameLabel => $"{Resources.Method}:";
        public string InfoMessageLabel => $"{Resources.Info_message}:";


        public Powerline PowerTransmissionLine
        {
            get => powerTransmissionLine;
            set
            {
                powerTransmissionLine = value;
                OnPropertyChanged(POWER_TRANSMISSION_LINE_EVENT_NAME);
            }
        }

        /// <summary>
        /// Records available at terminal A for the chosen line.
        /// </summary>
        public List<Comtrade> TravelingWaveRecordItemsFromSource
        {
            get
            {
                // Every read re-queries the repository and overwrites the field, so the setter's
                // stored value is replaced on the next read; with no line selected this also
                // clears the selected source record, which raises its own change and reload.
                travelingWaveRecordItemsFromSource = ObtainTravelingWaveRecordItemsFromSource();
                return travelingWaveRecordItemsFromSource;
            }
            set
            {
                // A null assignment is ignored and raises no change.
                if (value != null)
                {
                    travelingWaveRecordItemsFromSource = value;
                    OnPropertyChanged(TRAVELING_WAVE_RECORD_ITEMS_FROM_SOURCE_EVENT_NAME);
                }
            }
        }

        /// <summary>
        /// Same as the terminal A list but for terminal B, clearing the target record when no line
        /// is selected.
        /// </summary>
        public List<Comtrade> TravelingWaveRecordItemsFromTarget
        {
            get
            {
                travelingWaveRecordItemsFromTarget = ObtainTravelingWaveRecordItemsFromTarget();
                return travelingWaveRecordItemsFromTarget;
            }
            set
            {
                if (value != null)
                {
                    travelingWaveRecordItemsFromTarget = value;
                    OnPropertyChanged(TRAVELING_WAVE_RECORD_ITEMS_FROM_TARGET_EVENT_NAME);
                }
            }
        }

        public Comtrade TravelingWaveRecordFromSource
        {
            get => travelingWaveRecordFromSource;
            set
            {
                travelingWaveRecordFromSource = value;
                OnPropertyChanged(TRAVELING_WAVE_RECORD_FROM_SOURCE_EVENT_NAME);
            }
        }

        public Comtrade TravelingWaveRecordFromTarget
        {
            get => travelingWaveRecordFromTarget;
            set
            {
                travelingWaveRecordFromTarget = value;
                OnPropertyChanged(TRAVELING_WAVE_RECORD_FROM_TARGET_EVENT_NAME);
            }
        }

        /// <summary>
        /// Every read rebuilds the collection from the repository; the setter copies the given
        /// sequence into a new collection rather than keeping it.
        /// </summary>
        public ObservableCollection<Powerline> PowerTransmissionLineCollection
        {
            get
            {
                powerTransmissionLineCollection = new ObservableCollection<Powerline>(powerTransmissionLineRepository.GetList());
                return powerTransmissionLineCollection;
            }
            set
            {
                powerTransmissionLineCollection = new ObservableCollection<Powerline>(value);
                OnPropertyChanged(POWER_TRANSMISSION_LINE_COLLECTION_EVENT_NAME);
            }
        }


        /// <summary>
        /// A change is raised only for a non-null list whose contents differ from the current one,
        /// so reassigning an equal list, such as empty over empty, triggers nothing; the field must
        /// never be null because SequenceEqual reads it.
        /// </summary>
        public List<string> TimestampFromSource
        {
            get => timestampFromSource;
            set
            {
                if (value != null && !value.SequenceEqual(timestampFromSource))
                {
                    timestampFromSource = value;
                    OnPropertyChanged(TIMESTAMP_FROM_SOURCE_EVENT_NAME);
                }
            }
        }

        public List<string> TimestampFromTarget
        {
            get => timestampFromTarget;
            set
            {
                if (value != null && !value.SequenceEqual(timestampFromTarget))
                {
                    timestampFromTarget = value;
                    OnPropertyChanged(TIMESTAMP_FROM_TARGET_EVENT_NAME);
                }
            }
        }

        /// <summary>
        /// Same content-based change check as the timestamp lists; clearing an already empty
        /// distance list raises no event.
        /// </summary>
        public List<double> DistanceFromSource
        {
            get => distanceFromSource;
            set
            {
                if (value != null && !value.SequenceEqual(distanceFromSource))
                {
                    distanceFromSource = value;
                    OnPropertyChanged(DISTANCE_FROM_SOURCE_EVENT_NAME);
                }
            }
        }


        public List<double> DistanceFromTarget
        {
            get => distanceFromTarget;
            set
            {
                if (value != null && !value.SequenceEqual(distanceFromTarget))
                {
                    distanceFromTarget = value;
                    OnPropertyChanged(DISTANCE_FROM_TARGET_EVENT_NAME);
                }
            }
        }

        public string AlgorithmName
        {
            get => algorithmName;
            set
            {
                algorithmName = value;
                OnPropertyChanged(ALGORITHM_NAME_EVENT_NAME);
            }
        }

        public bool SaveResults
        {
            get => saveResults;
            set
            {
                saveResults = value;
                OnPropertyChanged(SAVE_RESULTS_EVENT_NAME);
            }
        }

        public bool TimestampInputEnabled
        {
            get => timestampInputEnabled;
            set
            {
                timestampInputEnabled = value;
                OnPropertyChanged(TIMESTAMP_INPUT_ENABLED_EVENT_NAME);
            }
        }

        public bool PowerTransmissionLineSelected
        {
            get => powerTransmissionLineSelected;
            set
            {
                powerTransmissionLineSelected = value;
                OnPropertyChanged(POWER_TRANSMISSION_LINE_SELECTED_EVENT_NAME);
            }
        }

        public bool TravelingWaveRecordsSelected
        {
            get => travelingWaveRecordsSelected;
            set
            {
                travelingWaveRecordsSelected = value;
                OnPropertyChanged(TRAVELING_WAVE_RECORDS_SELECTED_EVENT_NAME);
            }
        }

        public string InfoMessage
        {
            get => infoMessage;
            set
            {
                infoMessage = value;
                OnPropertyChanged(INFO_MESSAGE_EVENT_NAME);
            }
        }

        /// <summary>
        /// The three algorithms are fetched once here and reused by every LocateFault call; the
        /// four lists start empty and non-null because the setters compare against them.
        /// Subscribing last means the initial assignments above raise nothing.
        /// </summary>
        public ManualFaultLocationViewModel(IPowerlineRepository powerTransmissionLineRepository, IFaultLocationRepository faultLocationRepository, IFaultLocationAlgorithmRepository faultLocationAlgorithmRepository, IComtradeRepository comtradeRecordsRepository, string comtradeRecordsLocalPath)
        {
            this.powerTransmissionLineRepository = powerTransmissionLineRepository;
            this.faultLocationRepository = faultLocationRepository;
            this.comtradeRecordsRepository = comtradeRecordsRepository;

            advancedAlgorithm = faultLocationAlgorithmRepository.GetAdvancedAlgorithm();
            basicAlgorithm = faultLocationAlgorithmRepository.GetBasicAlgorithm();
            timestampAlgorithm = faultLocationAlgorithmRepository.GetTimestampAlgorithm();

            this.comtradeRecordsLocalPath = comtradeRecordsLocalPath;
            distanceFromSource = new List<double>();
            distanceFromTarget = new List<double>();
            timestampFromSource = new List<string>();
            timestampFromTarget = new List<string>();
            faultLocations = new List<FaultLocation>();

            PropertyChanged += HandlePropertyChanged;
        }

        /// <summary>
        /// Each handled name triggers a fixed chain of reloads; setters called inside the chain
        /// raise further names that fall through the switch unhandled, so the cascade stops after
        /// one level.
        /// </summary>
        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null)
            {
                switch (e.PropertyName)
                {
                    // The selection flag is refreshed first because the timestamp reloads read
                    // PowerTransmissionLineSelected; the record lists are reloaded before the
                    // timestamps because reading them can null the selected records.
                    case POWER_TRANSMISSION_LINE_EVENT_NAME:
                        ReloadPowerTransmissionLineSelection();
                        ReloadTravelingWaveRecordItems();
                        ReloadTimestampFromSource();
                        ReloadTimestampFromTarget();
                        ReloadAlgorithmName();
                        break;
                    // A new source record gives a fresh default timestamp A and makes both
                    // distances stale, since they came from the previous pair.
                    case TRAVELING_WAVE_RECORD_FROM_SOURCE_EVENT_NAME:
                        ReloadTravelingWaveRecordsSelection();
                        ReloadTimestampFromSource();
                        ReloadDistanceFromSource();
                        ReloadDistanceFromTarget();
                        ReloadAlgorithmName();
                        break;
                    case TRAVELING_WAVE_RECORD_FROM_TARGET_EVENT_NAME:
                        ReloadTravelingWaveRecordsSelection();
                        ReloadTimestampFromTarget();
                        ReloadDistanceFromSource();
                        ReloadDistanceFromTarget();
                        ReloadAlgorithmName();
                        break;
                    // Toggling timestamp entry either fills both timestamps from the selected
                    // records or empties them, and clears results of the other mode.
                    case TIMESTAMP_INPUT_ENABLED_EVENT_NAME:
                        ReloadTimestampFromSource();
                        ReloadTimestampFromTarget();
                        ReloadDistanceFromSource();
                        ReloadDistanceFromTarget();
                        ReloadAlgorithmName();
                        break;
                }
            }
        }

        private void ReloadDistanceFromTarget()
        {
            DistanceFromTarget = new List<double>();
        }

        private void ReloadDistanceFromSource()
        {
            DistanceFromSource = new List<double>();
        }

        /// <summary>
        /// True only when both terminals have a record; either one null gives false.
        /// </summary>
        private void ReloadTravelingWaveRecordsSelection()
        {
            TravelingWaveRecordsSelected = TravelingWaveRecordFromSource != null &&
                                           TravelingWaveRecordFromTarget != null;
        }

        private void ReloadPowerTransmissionLineSelection()
        {
            PowerTransmissionLineSelected = this.PowerTransmissionLine != null;
        }

        /// <summary>
        /// Gives a one-entry default list when timestamp entry is on and a line is selected,
        /// otherwise an empty list; a missing record still yields one empty-string entry via
        /// ObtainDefaultTimestamp.
        /// </summary>
        private void ReloadTimestampFromSource()
        {
            TimestampFromSource = TimestampInputEnabled && PowerTransmissionLineSelected ? ObtainDefaultTimestamp(TravelingWaveRecordFromSource) : new List<string>();
        }

        private void ReloadTimestampFromTarget()
        {
            TimestampFromTarget = TimestampInputEnabled && PowerTransmissionLineSelected ? ObtainDefaultTimestamp(TravelingWaveRecordFromTarget) : new List<string>();
        }

        private void ReloadAlgorithmName()
        {
            AlgorithmName = null;
        }

        /// <summary>
        /// Keeps the trigger time up to and including the first dot, dropping the fractional
        /// digits, e.g. "12:34:56.789012" becomes "12:34:56."; text without a dot, or with a dot
        /// only at position 0, is kept whole.
        /// </summary>
        private List<string> ObtainDefaultTimestamp(Comtrade travelingWaveRecord)
        {
            var defaultTimestampString = string.Empty;
            if (travelingWaveRecord != null)
            {
                defaultTimestampString = travelingWaveRecord.TriggerUtc;

                int index = defaultTimestampString.IndexOf(".");
                if (index > 0)
                    defaultTimestampString = defaultTimestampString.Substring(0, index + 1);
            }
            return new List<string> { defaultTimestampString };
        }

        private void ReloadTravelingWaveRecordItems()
        {
            TravelingWaveRecordItemsFromSource = ObtainTravelingWaveRecordItemsFromSource();
            TravelingWaveRecordItemsFromTarget = ObtainTravelingWaveRecordItemsFromTarget();
        }

        /// <summary>
        /// The terminal text is split on commas and its third field is used, so TerminalA needs at
        /// least three comma-separated fields, e.g. "x,y,T1" gives "T1"; the equipment's RowsLimit
        /// and Id bound and scope the record query.
        /// </summary>
        private List<Comtrade> ObtainTravelingWaveRecordItemsFromSource()
        {
            
            if (PowerTransmissionLine == null)
            {
                TravelingWaveRecordFromSource = null;
                return new List<Comtrade>();
            }

            var equipment = PowerTransmissionLine.EquipmentA;
            var terminal = PowerTransmissionLine.TerminalA.Split(',')[2];

            return comtradeRecordsRepository.ListTravelingWaveRecords(equipment.RowsLimit, equipment.Id, terminal);
        }

        /// <summary>
        /// Mirror of the source query using EquipmentB and the third comma-separated field of
        /// TerminalB.
        /// </summary>
        private List<Comtrade> ObtainTravelingWaveRecordItemsFromTarget()
        {
            if (PowerTransmissionLine == null)
            {
                TravelingWaveRecordFromTarget = null;
                return new List<Comtrade>();
            }

            var equipment = PowerTransmissionLine.EquipmentB;
            var terminal = PowerTransmissionLine.TerminalB.Split(',')[2];

            return comtradeRecordsRepository.ListTravelingWaveRecords(equipment.RowsLimit, equipment.Id, terminal);
        }

        private void LoadDefaultTimestampFromSource(Comtrade travelingWaveRecord)
        {
            TimestampFromSource = new List<string>() { travelingWaveRecord.TriggerUtc };
        }

        private void LoadDefaultTimestampFromTarget(Comtrade travelingWaveRecord)
        {
            TimestampFromTarget = new List<string>() { travelingWaveRecord.TriggerUtc };
        }

        /// <summary>
        /// ANDs DateTime.TryParse over every entry using the current culture, so one unparsable
        /// entry makes the list invalid; an empty list counts as valid, e.g. ["12:00:00.5", "abc"]
        /// gives false and [] gives true.
        /// </summary>
        private bool IsValidTimestamp(List<string> timestampList)
        {
            bool result = true;
            var tsList = timestampList.ToList();
            foreach (string ts in tsList)
            {
                result &= DateTime.TryParse(ts, out _);
            }
            return result;
        }

        /// <summary>
        /// Returns true only when at least one result has a non-NaN distance from terminal A; on
        /// false, InfoMessage explains the failure except in the missing-record case, which returns
        /// before any state is touched.
        /// </summary>
        public bool LocateFault()
        {
            if (TravelingWaveRecordFromSource == null || TravelingWaveRecordFromTarget == null)
                return false;

            // Both records are stamped with the line's equipment before either algorithm path uses
            // them.
            TravelingWaveRecordFromSource.Equipment = PowerTransmissionLine.EquipmentA;
            TravelingWaveRecordFromTarget.Equipment = PowerTransmissionLine.EquipmentB;

            if (TimestampInputEnabled)
            {
                // In timestamp mode the entered lists drive the algorithm; an unparsable entry
                // yields no results, which falls into the failure message below.
                if (IsValidTimestamp(TimestampFromSource) && IsValidTimestamp(TimestampFromTarget))
                    faultLocations = Domain.Service.Comtrade.LocateFault(TravelingWaveRecordFromSource, TravelingWaveRecordFromTarget, PowerTransmissionLine, timestampAlgorithm, TimestampFromSource, TimestampFromTarget);
                else
                    faultLocations = new List<FaultLocation>();
            }
            else
            {
                // The record-based path receives only the source record together with the
                // repositories and local path, and uses the basic and advanced algorithms.
                faultLocations = Domain.Service.Comtrade.LocateFault(comtradeRecordsRepository, powerTransmissionLineRepository, faultLocationRepository, TravelingWaveRecordFromSource, basicAlgorithm, advancedAlgorithm, comtradeRecordsLocalPath, PowerTransmissionLine);
            }
            SaveResults = false;
            // Distinct algorithm ids in result order; only the first one decides the displayed
            // method name, and it is indexed only after the empty check below guarantees at least
            // one result.
            var usedAlgorithms = faultLocations.Select(o => o.FaultLocationAlgorithmId).Distinct().ToList();

            if (faultLocations.Count < 1)
            {
                InfoMessage = Resources.Unable_to_locate_fault_Check_the_log_messages_file;
                return false;
            }

            InfoMessage = string.Empty;
            // A switch-on result adds a prefix to InfoMessage; a later failure message is appended
            // to it rather than replacing it.
            if (faultLocations.Any(fault => fault.FaultType == (int)Comtrade.CoherentWaveFaultTypeSpecification.SWITCH_ON))
            {
                InfoMessage = $"Switch-on Event detected. ";
            }

            // the rows with an invalid fault distance (NaN) or timestamp (MinValue) are left out
            DistanceFromSource = faultLocations.Select(fault => fault.DistanceFromSource).Where(distance => !double.IsNaN(distance)).ToList();
            // Distances and timestamps are filtered independently, so the four display lists can
            // differ in length from each other and from faultLocations.
            DistanceFromTarget = faultLocations.Select(fault => fault.DistanceFromTarget).Where(distance => !double.IsNaN(distance)).ToList();
            // Timestamps are compared as sortable strings against the minimum value's string, so
            // only results whose timestamp formats identically to the minimum are dropped.
            TimestampFromSource = faultLocations.Select(fault => fault.TimestampFromSource.ToSortableDateTimeString(false)).Where(ts => !string.Equals(ts, NanoDateTime.MinValue.ToSortableDateTimeString(false))).ToList();
            TimestampFromTarget = faultLocations.Select(fault => fault.TimestampFromTarget.ToSortableDateTimeString(false)).Where(ts => !string.Equals(ts, NanoDateTime.MinValue.ToSortableDateTimeString(false))).ToList();

            // An id matching neither the advanced nor the basic algorithm is shown as the
            // timestamp algorithm.
            if (usedAlgorithms[0] == advancedAlgorithm.Id)
            {
                AlgorithmName = advancedAlgorithm.Name;
            }
            else if ((usedAlgorithms[0] == basicAlgorithm.Id))
            {
                AlgorithmName = basicAlgorithm.Name;
            }
            else
            {
                AlgorithmName = timestampAlgorithm.Name;
            }

            // Saving is enabled once any result exists, even when every distance from terminal A
            // is NaN and the method then returns false.
            SaveResults = true;

            if (DistanceFromSource.Count < 1)
            {
                InfoMessage += Resources.Unable_to_locate_fault_Check_the_log_messages_file;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes faultLocations grouped by every source × target record id pair, reusing stored
        /// row ids by position. If any pair's new results use an algorithm the stored ones lack,
        /// the user is asked once; declining aborts, possibly after earlier pairs were already
        /// written.
        /// </summary>
        public void SaveFaultLocationResults()
        {
            bool confirmDeletePreviousResults = false;
            // Each result may carry its own record ids, so all distinct ids from both sides are
            // collected.
            var sourceComtradeRecordIdList = faultLocations.Select(o => o.SourceComtradeRecordId).Distinct().ToList();
            var targetComtradeRecordIdList = faultLocations.Select(o => o.TargetComtradeRecordId).Distinct().ToList();
            // Every stored result touching any of these source or target records, deduplicated
            // with FaultLocation's equality; this wider set is what a confirmed overwrite deletes.
            List<FaultLocation> anteriorFaultLocations = new List<FaultLocation>();
            foreach (var sourceComtradeRecordId in sourceComtradeRecordIdList)
            {
                anteriorFaultLocations.AddRange(faultLocationRepository.ListBySourceComtradeRecordId(sourceComtradeRecordId));
            }
            foreach (var targetComtradeRecordId in targetComtradeRecordIdList)
            {
                anteriorFaultLocations.AddRange(faultLocationRepository.ListByTargetComtradeRecordId(targetComtradeRecordId));
            }
            anteriorFaultLocations = anteriorFaultLocations.Distinct().ToList();

            foreach (var sourceComtradeRecordId in sourceComtradeRecordIdList)
            {
                foreach (var targetComtradeRecordId in targetComtradeRecordIdList)
                {
                    var savedFaultLocations = faultLocationRepository.GetList(sourceComtradeRecordId, targetComtradeRecordId);
                    var newFaultLocations = faultLocations.FindAll(fault => fault.SourceComtradeRecordId == sourceComtradeRecordId && fault.TargetComtradeRecordId == targetComtradeRecordId).ToList();
                    // Stored results are re-read per pair, so after a confirmed deletion later
                    // pairs see none and take the create path.
                    if (HasDifferentMethodOnFaultLocationResults(savedFaultLocations, newFaultLocations) && !confirmDeletePreviousResults)
                    {
                        var result = GetService<IMessageBoxService>().ShowQuestionMessage($"{Resources.A_fault_location_with_a_different_method_already_exists}\n" +
                                                                                          $"{Resources.All_related_faults_will_be_deleted_in_order_to_save_the_new_fault_location}\n" +
                                                                                          $"{Resources.Would_you_like_to_continue}", false);
                        // Set before the answer is checked: after a Yes no further pair prompts,
                        // and a No returns immediately.
                        confirmDeletePreviousResults = true;
                        if (result == MessageBoxResult.Yes)
                        {
                            anteriorFaultLocations.ForEach(fault =>
                            {
                                faultLocationRepository.Delete(fault);
                            });
                            // The pair is treated as having nothing stored, so every new result is
                            // created below.
                            savedFaultLocations = new List<FaultLocation>();
                            logger.Info($"Manual Fault Location: all previous Fault locations relate to source record ID '{sourceComtradeRecordId}' and target record ID '{targetComtradeRecordId}' were deleted.");
                        }
                        else
                        {
                            logger.Info($"Manual Fault Location: result was not saved.");
                            return;
                        }
                    }
                    // Rows are matched by list position: stored ids are copied onto new results
                    // and updated, extra new results are created, e.g. 3 new and 2 stored give 2
                    // updates and 1 create.
                    if (newFaultLocations.Count >= savedFaultLocations.Count)
                    {
                        for (int i = 0; i < savedFaultLocations.Count; i++)
                        {
                            newFaultLocations[i].Id = savedFaultLocations[i].Id;
                            faultLocationRepository.Update(newFaultLocations[i]);
                        }
                        newFaultLocations.Skip(savedFaultLocations.Count).ToList().ForEach(fault =>
                        {
                            faultLocationRepository.Create(fault);
                        });
                    }
                    else
                    {
                        // With fewer new results, each takes a stored id and the surplus stored
                        // rows are deleted, e.g. 1 new and 3 stored give 1 update and 2 deletes.
                        for (int i = 0; i < newFaultLocations.Count; i++)
                        {
                            newFaultLocations[i].Id = savedFaultLocations[i].Id;
                            faultLocationRepository.Update(newFaultLocations[i]);
                        }
                        savedFaultLocations.Skip(newFaultLocations.Count).ToList().ForEach(fault =>
                        {
                            faultLocationRepository.Delete(fault);
                        });
                    }
                }
            }
            // Reached only when every pair was written; saving is disabled until the next
            // LocateFault.
            SaveResults = false;
            logger.Info("Manual Fault Location: result saved.");
        }

        /// <summary>
        /// False when nothing is stored for the pair; otherwise true when any new algorithm id is
        /// absent from the stored ids, e.g. stored {basic} and new {advanced} gives true, while
        /// stored {basic, advanced} and new {basic} gives false because a subset counts as the same
        /// method.
        /// </summary>
        private bool HasDifferentMethodOnFaultLocationResults(List<FaultLocation> savedFaultLocations, List<FaultLocation> newFaultLocations)
        {
            if (savedFaultLocations.Count == 0)
                return false;

            var savedFaultLocationsAlgorithm = savedFaultLocations.Select(o => o.FaultLocationAlgorithmId).Distinct().ToList();
            return newFaultLocations.Select(o => o.FaultLocationAlgorithmId).Distinct().ToList().Where(o => !savedFaultLocationsAlgorithm.Contains(o)).ToList().Count > 0;
        }
    }
}
