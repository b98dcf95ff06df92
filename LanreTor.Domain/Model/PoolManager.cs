/*
 * Runs two timers over the configured fault recorders. The refresh timer reads each enabled
 * device's status, available records and alarms. The polling timer updates device info and then
 * starts one background worker per device to download the records not yet held locally. Both paths
 * rebuild the contact, mail and download lists from the repositories before they start. The
 * Downloading flag on each device's Download object stops one device from being downloaded twice
 * at once. Polling ends before any device is contacted when the drive holding the record folder is
 * over 95% used.
 */
using ComtradeService;
using NLog;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using LanreTor.Domain.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace LanreTor.Domain.Model
{
    /// <summary>
    /// One instance serves both timers, the background workers and the UI. Of its shared members,
    /// only the DownloadList assignment is guarded by downloadLock.
    /// </summary>
    public class PoolManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list of per-device download progress. Every rebuild replaces it as a whole; no
        /// code here edits it in place.
        /// </summary>
        private List<Download> downloadList;
        public List<Contact> ContactList;
        public List<ContactInstallation> ContactInstallationList;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each access queries the repository again and builds a new list, so reading the property
        /// twice gives two separate lists.
        /// </summary>
        public List<Installation> InstallationList => this.installationRepository.GetList().ToList<Installation>();
        public List<LanreTor.Domain.Model.Equipment.Equipment> EquipmentList => equipmentRepository.GetList().ToList<LanreTor.Domain.Model.Equipment.Equipment>();
        public List<LanreTor.Domain.Model.Equipment.Equipment> RPVList => equipmentRepository.GetRPVList().ToList<LanreTor.Domain.Model.Equipment.Equipment>();
        public List<Download> DownloadList
        {
            // Returns a copy, so callers can search or enumerate it while another thread swaps the
            // list. The Download objects inside it are still the shared ones whose progress the UI
            // reads.
            get => this.downloadList.ToList();
            set
            {
                lock (this.downloadLock)
                {
                    this.downloadList = value;
                }
            }
        }
        /// <summary>
        /// StartLoop creates both timers and StopLoop disposes them. Both are null until polling
        /// has started.
        /// </summary>
        private Timer AutoPollingTimer;
        private Timer AutoRefreshTimer;
        /// <summary>
        /// The delegates are built once in the constructor and reused each time StartLoop creates
        /// new timers.
        /// </summary>
        private TimerCallback callbackPolling;
        private TimerCallback callbackRefresh;
        public EquipmentPoolManagerConfig EquipmentPoolManagerConfig;
        /// <summary>
        /// Guards against re-entry. A tick that finds its flag already set logs a message and
        /// returns instead of overlapping the previous tick.
        /// </summary>
        private bool AutoPoolRunning;
        private bool AutoRefreshRunning;
        public bool StatusRunning;
        /// <summary>
        /// ExecuteLoop and the download workers check this flag between steps. StopLoop clears it
        /// so that both stop early.
        /// </summary>
        public bool AutoPollingEnabled = false;
        public List<int> ListOfChangedEquipments;
        private bool stopManualDownload;
        private bool updateViewGrid;
        private bool showDiskUsageMessage;
        /// <summary>
        /// Maximum record age in seconds, derived from the configured number of days.
        /// </summary>
        private int comtradeTime;
        public readonly System.Diagnostics.Process Process = System.Diagnostics.Process.GetCurrentProcess();
        public event PropertyChangedEventHandler PropertyChanged;

        public bool StopManualDownload
        {
            get => this.stopManualDownload;
            set
            {
                // Raises PropertyChanged only on a real change, so assigning the same value twice
                // notifies once.
                if (value != stopManualDownload)
                {
                    this.stopManualDownload = value;
                    OnPropertyChanged("StopManualDownload");
                }
            }
        }
        public bool UpdateViewGrid
        {
            get => updateViewGrid;
            set
            {
                // Only a true value notifies, even when the flag is already true, so each true
                // assignment asks for another grid redraw. Assigning false resets the flag without
                // telling listeners.
                updateViewGrid = value;
                if (value)
                {
                    OnPropertyChanged("UpdateViewGrid");
                }
            }
        }
        public bool ShowDiskUsageMessage
        {
            get => showDiskUsageMessage;
            set
            {
                // Like UpdateViewGrid, only a true value notifies, and it does so on every true
                // assignment. This means each pass that is blocked by disk usage asks the UI for
                // the warning again.
                showDiskUsageMessage = value;
                if (value)
                {
                    OnPropertyChanged("ShowDiskUsageMessage");
                }
            }
        }
        public int ComtradeTime
        {
            get => this.comtradeTime;
            set
            {
                // Notifies only when the number of seconds actually changes.
                if (value != this.comtradeTime)
                {
                    this.comtradeTime = value;
                    OnPropertyChanged("ComtradeTime");
                }
            }
        }
        public MailConfig MailConfig;
        /// <summary>
        /// Guards only the DownloadList setter. The getter takes its copy without taking this lock.
        /// </summary>
        private readonly object downloadLock = new object();
        public readonly Dictionary<int, int> EquipmentDownloadRequest = new Dictionary<int, int>();

        private readonly IComtradeRepository comtradeRecordsRepository;
        private readonly IAlarmRepository alarmRepository;
        private readonly IEquipmentRepository equipmentRepository;
        private readonly ILocationFaultLineRepository locationFaultLineRepository;
        private readonly IContactInstallationRepository contactInstallationRepository;
        private readonly IEquipmentPoolManagerConfigRepository equipmentPoolManagerConfigRepository;
        private readonly IRepository<Installation> installationRepository;
        private readonly IContactRepository contactRepository;
        private readonly IMailConfigRepository mailConfigRepository;
        private readonly IPowerlineRepository powerlineRepository;
        private readonly LanreTor.Domain.Service.Equipment equipmentService;
        public IFaultLocationRepository FaultLocationRepository;
        public FaultLocationAlgorithm BasicAlgorithm;
        public FaultLocationAlgorithm AdvancedAlgorithm;
        private readonly ServerModbusService serverModbusService;
        #region Constructors
        public PoolManager(
            IMailConfigRepository mailConfigRepository,
            IEquipmentRepository equipmentRepository,
            IComtradeRepository comtradeRepository,
            IAlarmRepository alarmRepository,
            IContactInstallationRepository contactInstallationRepository,
            IEquipmentPoolManagerConfigRepository equipmentPoolManagerConfigRepository,
            IContactRepository contactRepository,
            ILocationFaultLineRepository locationFaultLineRepository,
            IRepository<Installation> installationRepository,
            IPowerlineRepository powerlineRepository,
            IFaultLocationRepository faultLocationRepository,
            LanreTor.Domain.Service.Equipment equipmentService,
            FaultLocationAlgorithm basicAlgorithm,
            FaultLocationAlgorithm advancedAlgorithm,
            ServerModbusService serverModbusService,
             bool autoPollingEnabled = false
            )
        {
            this.comtradeRecordsRepository = comtradeRepository;
            this.alarmRepository = alarmRepository;
            this.equipmentRepository = equipmentRepository;
            this.locationFaultLineRepository = locationFaultLineRepository;
            this.equipmentPoolManagerConfigRepository = equipmentPoolManagerConfigRepository;
            this.contactInstallationRepository = contactInstallationRepository;
            this.installationRepository = installationRepository;
            this.contactRepository = contactRepository;
            this.mailConfigRepository = mailConfigRepository;
            this.powerlineRepository = powerlineRepository;
            this.equipmentService = equipmentService;
            this.FaultLocationRepository = faultLocationRepository;
            this.BasicAlgorithm = basicAlgorithm;
            this.AdvancedAlgorithm = advancedAlgorithm;
            this.serverModbusService = serverModbusService;
            // The configuration and mail settings are read once here. ExecuteLoop and
            // LoadEquipmentStatus read the configuration again into locals, but this field is not
            // reloaded by them or by UpdateLists.
            EquipmentPoolManagerConfig = equipmentPoolManagerConfigRepository.GetConfig();
            MailConfig = mailConfigRepository.Get();
            callbackPolling = new TimerCallback(AutoPollingTimeEvent);
            callbackRefresh = new TimerCallback(AutoRefreshTimeEvent);
            // Converts days to seconds. For example, an age of 30 days gives 30 * 86400 =
            // 2,592,000.
            ComtradeTime = EquipmentPoolManagerConfig.AutoPollingComtradeTime * 86400;

            // The lists are filled before the timers can start, because the first ticks fire 150
            // ms after StartLoop and read them.
            ContactInstallationList = Service.Populate.PopulateContactInstallation(contactInstallationRepository);
            ContactList = Service.Populate.PopulateContacts(contactRepository);
            DownloadList = Service.Populate.PopulateDownloadList(EquipmentList, EquipmentPoolManagerConfig, MailConfig, ComtradeTime);

            // The field already defaults to false, so this assignment raises no PropertyChanged.
            StopManualDownload = false;

            // Polling starts here only when both the stored setting and the caller's argument ask
            // for it. With the default argument of false, construction never starts the timers.
            if (EquipmentPoolManagerConfig.StartAutoPollingOnInitEnabled & autoPollingEnabled)
            {
                StartLoop();
            }
            ListOfChangedEquipments = new List<int>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Polling timer callback, run on a thread-pool thread. ExecuteLoop returns as soon as it
        /// has queued the background downloads, so AutoPoolRunning only covers the setup phase.
        /// Overlapping downloads for one device are prevented by Download.Downloading instead.
        /// </summary>
        private void AutoPollingTimeEvent(object state)
        {

            if (!AutoPoolRunning)
            {
                try
                {
                    AutoPoolRunning = true;
                    Logger.Debug("Executing auto polling.");
                    ExecuteLoop(EquipmentList);
                }
                catch (Exception e)
                {
                    // The exception is logged and swallowed, so the timer keeps firing and the
                    // next tick tries again.
                    Logger.Error("Error executing auto polling. Reason: {0}", e.Message);
                }
                finally
                {
                    AutoPoolRunning = false;
                }
            }
            else
            {
                Logger.Debug("Still running auto polling, waiting.");
            }
        }
        /// <summary>
        /// Refresh timer callback. It reloads the status of every device with AutoRefreshEnabled,
        /// one after another on the timer thread.
        /// </summary>
        private void AutoRefreshTimeEvent(object state)
        {
            if (!AutoRefreshRunning)
            {
                try
                {
                    AutoRefreshRunning = true;
                    Logger.Debug("Executing auto refreshing.");
                    foreach (LanreTor.Domain.Model.Equipment.Equipment equipment in this.EquipmentList)
                    {
                        if (equipment.AutoRefreshEnabled)
                        {
                            // LoadEquipmentStatus catches its own errors, so one unreachable
                            // device does not end the loop for the others.
                            LoadEquipmentStatus(equipment);
                            // The grid is asked to redraw after each refreshed device, not once at
                            // the end.
                            this.UpdateViewGrid = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Error executing auto refreshing. Reason: {0}", e.Message);
                }
                finally
                {
                    AutoRefreshRunning = false;
                }
            }
            else
            {
                Logger.Debug("Still running auto polling, waiting.");
            }
        }
        /// <summary>
        /// Returns the used fraction, from 0 to 1, of the drive that holds the record folder.
        /// GetPathRoot turns C:\Records into C:\, which matches DriveInfo.Name. For example, 500 GB
        /// total with 20 GB free gives 480 / 500 = 0.96, above the 0.95 cut-off. When no drive
        /// matches, such as for a network share path, it returns 0, and disk space never stops
        /// polling.
        /// </summary>
        public float GetDiskSpaceUsage()
        {
            var stringDrive = Path.GetPathRoot(EquipmentPoolManagerConfig.ComtradeDirectory);
            var rootDrive = DriveInfo.GetDrives().FirstOrDefault(o => o.Name == stringDrive);
            if (rootDrive != null)
            {
                // The byte counts are subtracted as longs and stored as float, so the ratio below
                // is a floating-point division rather than integer division, which would always
                // give 0.
                float used = rootDrive.TotalSize - rootDrive.TotalFreeSpace;
                float totalSize = rootDrive.TotalSize;
                return used / totalSize;
            }
            return 0;
        }
        /// <summary>
        /// Marks polling as enabled and creates both timers. Each timer first fires after 150 ms
        /// and then repeats every configured number of minutes. For example, an AutoPollingInterval
        /// of 5 gives a polling tick every 5 minutes.
        /// </summary>
        public void StartLoop()
        {
            Logger.Debug("****************");
            Logger.Debug("Starting Auto Polling");
            Logger.Debug("Setting records age to: " + EquipmentPoolManagerConfig.AutoPollingComtradeTime.ToString(CultureInfo.InvariantCulture));
            AutoPollingEnabled = true;

            TimeSpan intervalPolling = TimeSpan.FromMinutes(EquipmentPoolManagerConfig.AutoPollingInterval);
            TimeSpan intervalRefresh = TimeSpan.FromMinutes(EquipmentPoolManagerConfig.AutoRefrehInterval);

            AutoPollingTimer = new Timer(callbackPolling, null, new TimeSpan(0, 0, 0, 0, 150), intervalPolling);
            AutoRefreshTimer = new Timer(callbackRefresh, null, new TimeSpan(0, 0, 0, 0, 150), intervalRefresh);
        }
        /// <summary>
        /// First clears AutoPollingEnabled, so a running pass and its workers stop at their next
        /// check. Then it disposes the timers so no new ticks arrive, and kills any download in
        /// progress on the given devices. StartLoop must have run first, because the timers are
        /// created there.
        /// </summary>
        public void StopLoop(List<LanreTor.Domain.Model.Equipment.Equipment> equipments)
        {
            AutoPollingEnabled = false;
            AutoPollingTimer.Dispose();
            AutoRefreshTimer.Dispose();
            Logger.Debug("Stopping Auto Polling");
            foreach (LanreTor.Domain.Model.Equipment.Equipment equipment in equipments.ToList())
            {
                equipment.KillDownload();
            }
        }
        /// <summary>
        /// Runs one polling pass. It checks disk space and refreshes the shared lists. Then, for
        /// each eligible device, it updates the device info and starts a BackgroundWorker that
        /// downloads the missing records, oldest first. It returns once every worker is queued, so
        /// downloads run in parallel across devices.
        /// </summary>
        private void ExecuteLoop(IEnumerable<LanreTor.Domain.Model.Equipment.Equipment> equipments)
        {
            if (equipments == null)
            {
                Logger.Info("Executing auto polling: no equipment to read.");
                return;
            }
            //GET THE CURRENT CONFIG
            EquipmentPoolManagerConfig equipmentPoolManagerConfig =
                equipmentPoolManagerConfigRepository.GetConfig();
            // The alarms to mail and the faulted records are read once per pass. Every device
            // started in this pass shares them in its completion handler. The local config read
            // above supplies the folder, the format and the distance flag, while the record
            // listing still uses the constructor's config.
            List<Alarm> alarmActivatedList = alarmRepository.GetListToSendEmail();
            List<Comtrade.Comtrade> comtradeHasFault = comtradeRecordsRepository.GetHasFaultRecords();
            SendAlarms sendAlarms = new SendAlarms(alarmRepository, comtradeRecordsRepository);
            //CHECK THE DISK SPACE USAGE

            var diskSpaceUsage = GetDiskSpaceUsage();

            // Above 95% used, the pass ends before any device is contacted and the UI is asked to
            // show a warning. The next tick checks again, so polling resumes by itself once space
            // is freed.
            if (diskSpaceUsage > 0.95)
            {
                ShowDiskUsageMessage = true;
                Logger.Info($"Stopping executing auto polling because disk space usage is greater than {diskSpaceUsage}.");
                return;
            }

            UpdateLists();
            // Process caches its counters, so Refresh is needed before WorkingSet64 reports the
            // current value.
            Process.Refresh();

            // WorkingSet64 is in bytes, so dividing by 1024 logs kilobytes. For example,
            // 104,857,600 bytes is logged as 102400 kBytes.
            Logger.Debug("Memory usage: " + (Process.WorkingSet64 / 1024).ToString() + " kBytes");


            // StopLoop may have run while the lists were being refreshed. In that case the pass
            // stops here, before contacting any device.
            if (!AutoPollingEnabled)
            {
                Logger.Debug("Breaking ExecLoop in rpv loop!");
                return;
            }
            foreach (LanreTor.Domain.Model.Equipment.Equipment equipment in equipments.ToList())
            {
                // The limit is applied to every device, including those skipped just below.
                equipment.Limit = EquipmentPoolManagerConfig.WebServiceLimit;
                if (!equipment.AutoPollingEnabled)
                {
                    Logger.Debug("The auto polling for equipment '{0}' is disabled.", equipment.Name);
                    continue;
                }
                // A device whose previous worker has not finished is skipped, so at most one
                // worker runs per device at a time.
                if (equipment.Download.Downloading)
                {
                    Logger.Info($"Already downloading from equipment {equipment.HostOrIp}, will try again next loop.");
                    continue;
                }

                //UPDATE EQUIPMENT INFO
                try
                {
                    // An empty answer means the info could not be read. The device is then skipped
                    // for this pass without being marked as downloading.
                    var packetFileInfo = equipmentService.GetEquipmentInfo(equipment);
                    if (!string.IsNullOrEmpty(packetFileInfo))
                    {
                        // When the info has changed, the transmission line is checked and the
                        // download list is rebuilt. The Download looked up below therefore comes
                        // from the new list.
                        if (this.equipmentService.UpdateEquipmentInfo(equipment, packetFileInfo))
                        {
                            Service.PowerLineService.CheckAndUpdateTransmissionLine(this.powerlineRepository, equipment);
                            this.DownloadList = Service.Populate.PopulateDownloadList(EquipmentList, EquipmentPoolManagerConfig, MailConfig, ComtradeTime);
                        }
                    }
                    else
                        continue;
                }
                catch (Exception e)
                {
                    // A failure to fetch or apply the info skips only this device. The rest of the
                    // pass continues.
                    Logger.Error(
                        $"Error getting XML configuration from: {equipment.Name},{equipment.HostOrIp}. Reason: {e.Message}");
                    continue;
                }


                // The worker lambdas capture this per-iteration variable, so each worker keeps its
                // own device even after the foreach moves on.
                var equipmentDownloading = equipments.ToList().FirstOrDefault(o => o.Id == equipment.Id);

                // Searches a copy of DownloadList, but the Download found is the shared object
                // that the UI reads progress from.
                Download download = DownloadList.Find(o => o.Equipment.Id == equipmentDownloading.Id);
                // Reset and Downloading are set on the polling thread before the worker starts. A
                // tick that arrives before the worker runs therefore already sees the device as
                // busy.
                download.Reset();
                download.Downloading = true;
                // The worker writes this flag and its completion handler reads it. True means a
                // record download returned null and the device's remaining records were abandoned.
                var stopDownload = false;
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (s, args) =>
                {
                    try
                    {
                        // Returns records keyed by record type. When the result is null, nothing
                        // is downloaded and TotalFiles is left as Reset left it.
                        var availableComtradeRecords = equipmentService.ListAvailableComtradeRecords(equipmentDownloading,
                            EquipmentPoolManagerConfig, ComtradeTime);
                        if (availableComtradeRecords != null)
                        {
                            int totalFiles = 0;

                            //CONSTRUCT LIST WITH RECORDS TO DOWNLOAD
                            foreach (string recordType in availableComtradeRecords.Keys
                                .Where(recordType => availableComtradeRecords[recordType] != null).ToList())
                            {
                                // Counts only records not yet stored locally. For example, 10
                                // listed records of which 4 are local add 6.
                                totalFiles += availableComtradeRecords[recordType]
                                    .Count(record => !record.LocalData);

                                // Sorting ascending by Trigger makes the oldest records download
                                // first.
                                availableComtradeRecords[recordType].Sort((c1, c2) => c1.Trigger.CompareTo(c2.Trigger));

                                if (!AutoPollingEnabled)
                                {
                                    Logger.Debug("Breaking ExecLoop in download records!");
                                    break;
                                }

                                // ToList builds the list at once. So the AutoPollingEnabled check
                                // in TakeWhile and the LocalData filter apply only when the list
                                // is made, not between downloads.
                                foreach (var record in availableComtradeRecords[recordType].TakeWhile(record => AutoPollingEnabled)
                    .Where(record => !record.LocalData)
                    .ToList())
                                {
                                    // The UI shows this name while the record downloads, and it is
                                    // cleared afterwards.
                                    download.FileName = record.Name;
                                    // DR60 devices use the overload without contacts, distance
                                    // calculation or Modbus service. Other models pass all of
                                    // these. Both overloads receive true for the format flag only
                                    // when BinaryOrAscii is 1.
                                    if (equipmentDownloading.DeviceModel == "DR60")
                                    {
                                        if (this.equipmentService.DownloadAndEvaluateComtradeRecord(
                                                record,
                                                equipmentDownloading,
                                                equipmentPoolManagerConfig.ComtradeDirectory,
                                                equipmentPoolManagerConfig.BinaryOrAscii == WelreNix.Util.Constants.DAT_FILE_ASCII) == null)
                                        {
                                            // A null result stops this record type. The check
                                            // after the inner loop then skips the remaining types.
                                            stopDownload = true;
                                            break;
                                        }

                                    }
                                    else
                                    {
                                        if (this.equipmentService.DownloadAndEvaluateComtradeRecord(
                                                record,
                                                equipmentDownloading,
                                                ContactList,
                                                ContactInstallationList,
                                                equipmentPoolManagerConfig.ComtradeDirectory,
                                                equipmentPoolManagerConfig.AutomaticallyCalculateDistanceComtrade,
                                                equipmentPoolManagerConfig.BinaryOrAscii == WelreNix.Util.Constants.DAT_FILE_ASCII,
                                                this.serverModbusService
) == null)
                                        {
                                            stopDownload = true;
                                            break;
                                        }

                                    }

                                    // Progress counts only records that ended up stored locally
                                    // after the download call.
                                    if (record.LocalData) download.OneFileDownloaded();

                                    download.FileName = string.Empty;
                                    // Each finished record asks the grid to redraw, because every
                                    // true assignment notifies.
                                    UpdateViewGrid = true;
                                }

                                if (stopDownload) break;
                            }
                            // TotalFiles is set only after the loop ends. After a stop, it counts
                            // only the record types reached so far.
                            download.TotalFiles = totalFiles;
                        }
                    }
                    catch (Exception e)
                    {
                        // The error is logged here and not rethrown, so RunWorkerCompleted still
                        // runs and clears Downloading.
                        Logger.Error(
                            $"Error downloading records from equipment {equipmentDownloading.HostOrIp}. Reason: {e.Message}");
                    }
                };
                // Runs after DoWork, including after a logged error. RunWorkerAsync is called from
                // a timer thread with no synchronization context, so this handler runs on a
                // thread-pool thread.
                backgroundWorker.RunWorkerCompleted += (s, args) =>
                {
                    download.Downloading = false;
                    // E-mails are sent only when no record download returned null and the device's
                    // InstallationId is positive.
                    if (!stopDownload && equipmentDownloading.InstallationId > 0)
                    {
                        sendAlarms.SendAlarmsToEmail(equipmentDownloading, equipmentPoolManagerConfig, alarmActivatedList, comtradeHasFault, ContactList, ContactInstallationList);
                    }
                };
                // Returns immediately, so the foreach moves on to the next device while this one
                // downloads.
                backgroundWorker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Refreshes one device's status. Communication starts as false and becomes true once the
        /// device answers, and then the available records are listed. For non-DR60 models it also
        /// compares the configuration, updates line data, checks alarms and sends mail.
        /// StatusRunning is true while the method runs.
        /// </summary>
        public void LoadEquipmentStatus(LanreTor.Domain.Model.Equipment.Equipment equipment)
        {
            UpdateLists();
            StatusRunning = true;
            // Communication stays false if any step below throws before reaching its assignment.
            equipment.Communication = false;
            try
            {
                // The config is read fresh on each call, so the record folder and settings passed
                // to the mail code follow the stored configuration.
                EquipmentPoolManagerConfig config = equipmentPoolManagerConfigRepository.GetConfig();

                // For DR60 devices, status is judged only by a non-empty info answer. Alarms and
                // e-mails are not handled on this path.
                if (equipment.DeviceModel == "DR60")
                {
                    //UPDATE EQUIPMENT DATA
                    if (!string.IsNullOrEmpty(equipmentService.GetEquipmentInfo(equipment)))
                    {
                        equipment.Communication = true;
                        equipment.AvailableRecords =
                            equipmentService.ListAvailableComtradeRecords(equipment, ComtradeTime);
                    }
                }
                else
                {
                    // If this throws, Communication stays false and one of the catch blocks below
                    // handles the error.
                    LanreTor.Domain.Service.ReadXml.LoadEquipmentStatus(equipment);
                    equipment.Communication = true;
                    equipment.AvailableRecords = equipmentService.ListAvailableComtradeRecords(equipment, ComtradeTime);

                    // The mail settings are re-read from the repository on every call.
                    equipment.MailConfig = this.mailConfigRepository.Get();
                    //Check alarms if equipment is communicating
                    if (equipment.Date != default(DateTime))
                    {
                        //UPDATE EQUIPMENT DATA
                        var packetFileInfo = equipmentService.GetEquipmentInfo(equipment);

                        // These steps run only when the status carried a date, meaning Date is not
                        // its default. The configuration comparison runs before the info answer is
                        // tested, so it happens even when that answer is empty. A changed
                        // configuration is saved as the copy the next comparison reads.
                        equipmentService.CompareRemoteConfiguration(equipment, config.ComtradeDirectory);
                        if (equipment.ConfigurationHasChanged)
                        {
                            equipmentService.SaveConfiguration(equipment, config);
                        }

                        if (!string.IsNullOrEmpty(packetFileInfo))
                        {
                            if (this.equipmentService.UpdateEquipmentInfo(equipment, packetFileInfo))
                            {
                                Service.PowerLineService.CheckAndUpdateTransmissionLine(this.powerlineRepository,
                                    equipment);
                            }
                        }
                        // Alarms are checked before the mail lists below are read.
                        Service.Alarm.CheckAlarms(
                            comtradeRecordsRepository,
                            alarmRepository,
                            equipment);
                    }

                    //SEND ALARMS TO EMAIL, IF ENABLED
                    if (equipment.Date != default(DateTime) && equipment.InstallationId > 0)
                    {
                        // These lists are fetched per call after CheckAlarms, unlike ExecuteLoop,
                        // which shares one set across a whole pass.
                        List<Comtrade.Comtrade> comtradeHasFault = comtradeRecordsRepository.GetHasFaultRecords();
                        List<Alarm> alarmActivatedList = alarmRepository.GetListToSendEmail();
                        SendAlarms sendAlarms = new SendAlarms(this.alarmRepository, this.comtradeRecordsRepository);

                        sendAlarms.SendAlarmsToEmail(equipment, config, alarmActivatedList, comtradeHasFault, ContactList, ContactInstallationList);
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                // On a WebException, the device's communication-failure alarm (a new one when its
                // list lacks it) is switched on and passed to the alarm logic. Alarms are left
                // alone when the device has no AlarmList.
                if (equipment.AlarmList != null)
                {
                    Alarm alarm = equipment.AlarmList.Find(o => o.Type == (int)Enum.AlarmNames.CommunicationError)
                        ?? new Alarm { Type = (int)Enum.AlarmNames.CommunicationError, EquipmentId = equipment.Id };
                    alarm.State = true;
                    Service.Alarm.AlarmLogic(alarmRepository, alarm, equipment);
                }
                Logger.Error($"Error Communicating with Equipment Name: {equipment.Name}, Address: {equipment.HostOrIp}. Reason: {e.Message}", e);
            }
            catch (Exception e)
            {
                Logger.Error($"Error loading status. Equipment Name: {equipment.Name}, Equipment Address: {equipment.HostOrIp}. Reason: {e.Message}", e);
            }
            // Reached after the try block or either handler completes, so StatusRunning is cleared
            // on both success and logged failure.
            StatusRunning = false;

        }

        // Function to update lists according to changes in database
        public void UpdateLists()
        {
            // Reloads the contacts, contact-installation links and mail settings, then rebuilds
            // DownloadList from the current device list. The pool configuration field itself is
            // not reloaded.
            this.ContactList = Service.Populate.PopulateContacts(this.contactRepository);
            this.ContactInstallationList = Service.Populate.PopulateContactInstallation(this.contactInstallationRepository);
            this.MailConfig = this.mailConfigRepository.Get();
            this.DownloadList = Service.Populate.PopulateDownloadList(EquipmentList, EquipmentPoolManagerConfig, MailConfig, ComtradeTime);
        }

        private void OnPropertyChanged(string propertyName)

        {

            // The null-conditional call does nothing when no handler is attached. Handlers run on
            // the thread that set the property, often a timer or worker thread, so UI subscribers
            // must marshal to their dispatcher themselves.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
        #endregion
    }
}
