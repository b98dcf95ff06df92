/*
 * Supplies translated label text and a status line for the main window's bindings, starts two
 * external tools, and runs database backup and restore. Each label property reads a Resources
 * string on every get. StatusText and IsUpdateAllDevicesItemEnabled keep their own values and
 * raise PropertyChanged only when the value actually changes. Backup and both restore paths follow
 * one pattern: ask for a .pg file through IMessageBoxService, check the backup version (restore
 * only), and run the Utility call on a BackgroundWorker. A ModalLoading dialog blocks until the
 * completion handler closes it, and the method then returns a tri-state result in which null means
 * no file was chosen. The window's device jobs touch no WPF type and run on its worker threads:
 * refreshing device status, listing and downloading a device's records, and exporting a record's
 * fault lines to PDF.
 */
using LanreTor.Domain;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using LanreTor.Domain.Service;
using LanreTor.Useful.Enum;
using LanreTor.View;
using WelreNix.Useful;
using WelreNix.Util;
using WelreNix.Util.Properties;
using Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using NLog;
using Device = LanreTor.Domain.Model.Equipment.Equipment;
using Record = LanreTor.Domain.Model.Comtrade.Comtrade;

namespace LanreTor.ViewModel
{
    /// <summary>
    /// ViewModel responsible for the main window.
    /// </summary>
    internal class MainWindowViewModel : ControlViewModelBase
    {
        /// <summary>
        /// Set once in the constructor from the caller's instance and never replaced.
        /// </summary>
        private readonly PoolManager poolManager;
        /// <summary>
        /// Created once in the constructor; ExecuteGooseConfigurator and
        /// GetGooseConfiguratorProcess both go through this same instance.
        /// </summary>
        private GooseConfigurator gooseConfigurator;
        /// <summary>
        /// Created once in the constructor and used only by ExecuteConfTool.
        /// </summary>
        private ConfigurationTool confTool;
        /// <summary>
        /// Backing field for StatusText; the constructor writes it directly, so its first value
        /// raises no PropertyChanged.
        /// </summary>
        private string statusText;
        /// <summary>
        /// Performs the backup, restore and version reads for the three file methods; each of those
        /// methods passes it the class logger.
        /// </summary>
        private Utility utility;
        private bool isUpdateAllDevicesItemEnabled;

        /// <summary>
        /// Shared by all instances and passed into every Utility call, so database errors and the
        /// version-mismatch message go to the same NLog logger.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every label property below reads Resources on each get and stores nothing, so a binding
        /// that re-reads it gets whatever Resources returns at that moment.
        /// </summary>
        public string About { get { return Resources.About; } }

        public string Auto { get { return Resources.Auto; } }

        public string Alarm { get { return Resources.Alarm; } }

        public string Alarms { get { return Resources.Alarms; } }

        public string Altitude { get { return Resources.Altitude; } }

        public string Antenna { get { return Resources.Antenna; } }

        public string Azimuth { get { return Resources.Az_degrees; } }

        public string AutoPolling { get { return Resources.Auto_Polling; } }

        public string AccessWebConfiguration { get { return Resources.Access_Web_Configuration; } }

        public string AllData { get { return Resources.All_Data; } }

        public string Browser { get { return Resources.Browser; } }

        public string BackupData { get { return Resources.Backup_Data; } }

        public string Cause { get { return Resources.Cause; } }

        public string Coefficients { get { return Resources.Coefficients; } }

        public string Configuration { get { return Resources.Configuration; } }

        public string Connect { get { return Resources.Connect; } }

        public string Contacts { get { return Resources.Contacts; } }

        public string ConfigurationTool { get { return Resources.Configuration_Tool; } }

        public string Database { get { return Resources.Database; } }

        public string Devices { get { return Resources.Devices; } }

        public string Disturbance { get { return Resources.Disturbance; } }

        public string Distance { get { return Resources.Distance; } }

        public string Duration { get { return Resources.Duration; } }

        public string DownloadedFiles { get { return Resources.Downloaded_Files; } }

        public string Elevation { get { return Resources.Elevation; } }

        public string Email { get { return Resources.E_mail; } }

        public string Exit { get { return Resources.Exit; } }

        public string Export { get { return Resources.Export; } }

        public string Equipment { get { return Resources.Equipment; } }

        public string Fault { get { return Resources.Fault; } }

        public string File { get { return Resources.File; } }

        public string FaultLocation { get { return Resources.Fault_Location; } }

        public string FaultInformation { get { return Resources.FaultInformation; } }

        public string FirmwareVersion { get { return Resources.Firmware_Version; } }

        public string FileProgress { get { return Resources.File_Progress; } }

        public string FileName { get { return Resources.File_Name; } }

        public string GooseConfigurator { get { return Resources.Goose_Configurator; } }

        public string Help { get { return Resources.Help; } }

        public string Host { get { return Resources.Host; } }

        public string Import { get { return Resources.Import; } }

        public string Installations { get { return Resources.Installations; } }

        public string ImportCOMTRADERecords { get { return Resources.Import_COMTRADE_Records; } }

        public string Latitude { get { return Resources.Latitude; } }

        public string LoadRemoteComtradeList { get { return Resources.Load_Remote_Comtrade_List; } }

        public string LocalTime { get { return Resources.Local_time; } }

        public string Longitude { get { return Resources.Longitude; } }

        public string LastPowerUp { get { return Resources.Last_Power_Up; } }

        public string LineName { get { return Resources.Line_Name; } }

        public string Location { get { return Resources.Location; } }

        public string Manual { get { return Resources.Manual; } }

        public string Method { get { return Resources.Method; } }

        public string Name { get { return Resources.Name; } }

        public string OpenComtradeFolder { get { return Resources.Open_COMTRADE_Folder; } }

        public string OnlySettings { get { return Resources.Only_Settings; } }

        public string Polling { get { return Resources.Polling; } }

        public string Position { get { return Resources.Position; } }

        public string PluginsManagement { get { return Resources.Plugins_Management; } }

        /// <summary>
        /// Returns the same resource as Title, and the constructor uses it as the first status
        /// text.
        /// </summary>
        public string LanreTor { get { return Resources.Reason_DR_Manager; } }

        public string LanreTorConfiguration { get { return Resources.Reason_DR_Manager_Configuration; } }

        public string ReceiverChannels { get { return Resources.Receiver_Channels; } }

        public string RecordsHistory { get { return Resources.Records_History; } }

        public string RecordSearch { get { return Resources.Records_Search; } }

        public string RecordReport { get { return Resources.Records_Report; } }

        public string RefreshActivatedDevices { get { return Resources.Refresh_Activated_Devices; } }

        public string RefreshAllDevices { get { return Resources.Refresh_All_Devices; } }

        public string Refresh { get { return Resources.Refresh; } }

        public string Rate { get { return Resources.Rate; } }

        public string RestoreFromBackup { get { return Resources.Restore_from_Backup; } }

        public string SatelliteNumber { get { return Resources.Satellite; } }

        public string SequenceOfEvents { get { return Resources.Sequence_of_Events; } }

        public string Settings { get { return Resources.Settings; } }

        public string Setup { get { return Resources.Setup; } }

        public string SignalLevel { get { return Resources.Signal_Level; } }

        public string StartDate { get { return Resources.Start_Date; } }

        public string Status { get { return Resources.Status; } }

        public string SteadyState { get { return Resources.Steady_state; } }

        public string SystemMonitor { get { return Resources.System_Monitor; } }

        public string State { get { return Resources.State; } }

        public string StatusDate { get { return Resources.Status_Date; } }

        public string Time { get { return Resources.Time; } }

        public string TimeOffset { get { return Resources.Time_offset; } }

        public string Timezone { get { return Resources.Timezone; } }

        public string Title { get { return Resources.Reason_DR_Manager; } }

        public string Tools { get { return Resources.Tools; } }

        public string TravelingWave { get { return Resources.Traveling_Wave; } }

        public string TravelingWaveDistance { get { return Resources.Traveling_Wave_Distance; } }

        public string TravelingWaveFaultLocation { get { return Resources.Manual_Traveling_Wave_Fault_Location; } }

        public string TransmissionLines { get { return Resources.Transmission_Lines; } }
        
        public string Temperature { get { return Resources.Temperature; } }

        public string Terminal { get { return Resources.Terminal; } }

        public string TimeQuality { get { return Resources.Time_Quality; } }

        public string TriggerLocal { get { return Resources.Trigger_Local; } }

        public string TriggerUTC { get { return Resources.Trigger_UTC; } }

        public string Type { get { return Resources.Type; } }

        public string TotalFiles { get { return Resources.Total_Files; } }

        public string Transfered { get { return Resources.Transfered; } }

        /// <summary>
        /// Builds the tooltip for a full restore as the Restore word followed by a comma-separated
        /// list of three items, for example "Restore Settings, Records, Fault Location" in whatever
        /// language Resources supplies.
        /// </summary>
        public string ToolTipAllData { get { return string.Format("{0} {1}, {2}, {3}", Resources.Restore, Resources.Settings, Resources.Records, Resources.Fault_Location); } }

        /// <summary>
        /// Lists the eight kinds of data that RestoreOnlySettings brings back, after the Restore
        /// word, in the same "{0} {1}, {2}, ..." shape as ToolTipAllData.
        /// </summary>
        public string ToolTipOnlySettings { get { return string.Format("{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}", Resources.Restore, Resources.Installations, Resources.Devices, Resources.Transmission_Lines, Resources.Contacts, Resources.Warnings, Resources.Alarms, Resources.Polling_Configuration, Resources.Mail_Configuration); } }

        public string UTCTime { get { return Resources.UTC_time; } }

        public string Warnings { get { return Resources.Warnings; } }

        public string Window { get { return Resources.Window; } }

        public string ExportSelectedFault { get { return Resources.Export_Selected_Fault; } }

        public string GetAll { get { return Resources.Get_All; } }

        public string GetSelected { get { return Resources.Get_Selected; } }

        public bool IsUpdateAllDevicesItemEnabled
        {
            get
            {
                return isUpdateAllDevicesItemEnabled;
            }
            set
            {
                // Skipping equal values avoids raising PropertyChanged, and so avoids rebinding,
                // when a caller sets the value it already has.
                if (isUpdateAllDevicesItemEnabled != value)
                {
                    isUpdateAllDevicesItemEnabled = value;
                    OnPropertyChanged("IsUpdateAllDevicesItemEnabled");
                }
            }
        }

        public string StatusText
        {
            get
            {
                return this.statusText;
            }
            set
            {
                // String comparison here is by value, so setting the same text again raises no
                // notification.
                if (this.statusText != value)
                {
                    this.statusText = value;
                    this.OnPropertyChanged("StatusText");
                }
            }
        }

        /// <summary>
        /// Handlers receive the language as the single element of the ParameterEventArgs object
        /// array.
        /// </summary>
        public event EventHandler<ParameterEventArgs> OnLanguageChanged;


        /// <summary>
        /// Initializes a new instance of the MainWindowViewModel class.
        /// </summary>
        /// <param name="poolManager">Pool manager of the application</param>
        public MainWindowViewModel(PoolManager poolManager)
        {
            this.poolManager = poolManager;
            this.gooseConfigurator = new WelreNix.Useful.GooseConfigurator();
            this.confTool = new WelreNix.Useful.ConfigurationTool();
            // Goes through the setter, so this raises PropertyChanged during construction because
            // the field starts out false.
            IsUpdateAllDevicesItemEnabled = true;
            statusText = LanreTor;
            utility = new Utility();
        }

        public string ExecuteGooseConfigurator()
        {
            // Returns whatever string the GooseConfigurator instance returns; this class does not
            // inspect it.
            return this.gooseConfigurator.Execute();
        }

        /// <summary>
        /// Returns the process object held by the same GooseConfigurator instance that
        /// ExecuteGooseConfigurator starts.
        /// </summary>
        public Process GetGooseConfiguratorProcess()
        {
            return this.gooseConfigurator.GetProcess();
        }

        public string ExecuteConfTool()
        {
            return this.confTool.Execute();
        }      

        protected virtual void RaiseLanguageChanged(String lang)
        {
            // Without this check, raising the event with no subscribers would throw a
            // NullReferenceException.
            if (OnLanguageChanged != null)
            {
                OnLanguageChanged(this, new ParameterEventArgs(new object[] { lang }));
            }

            // Runs whether or not the event has subscribers, so Mediator colleagues hear of the
            // language change even when no direct handler is attached.
            Mediator.NotifyColleagues(ViewModelMessages.LanguageChanged, lang);
        }

        /// <summary>
        /// Returns true or false for the backup's outcome, or null when no target path was chosen,
        /// so callers can tell a cancel from a failure.
        /// </summary>
        public bool? SaveBackupFile()
        {
            DateTime currentDate = DateTime.Now;
            var resultBackup = false;
            var bgWorker = new BackgroundWorker();
            // The default name is "DRManager", then the localized Backup word, then a 15-character
            // local timestamp (four-digit year, month, day, a literal T, hour, minute, second),
            // then ".pg". The timestamp keeps repeated backups from suggesting the same name.
            string filename = String.Format("{0}-{1}-{2}.pg", "DRManager", Resources.Backup, currentDate.ToString("yyyyMMddTHHmmss"));
            // Offers only .pg files and starts in the user's Personal (Documents) folder, with the
            // generated name filled in.
            String newDBPath = this.GetService<IMessageBoxService>().SaveFileDialog(".pg", "PostgreSQL Files |  *.pg", filename, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            var modalLoading = new ModalLoading(Resources.Backing_up_the_data);

            // An empty path from the dialog service skips the worker and the dialog entirely. The
            // ModalLoading built above is then never shown.
            if (newDBPath != string.Empty)
            {                
                bgWorker.DoWork += (s, args) =>
                {
                    // Runs on a worker thread, so the UI stays responsive while the database is
                    // written to newDBPath. The Boolean result travels back through args.Result.
                    args.Result = utility.BackupDatabase(newDBPath, logger);
                };

                bgWorker.RunWorkerCompleted += (s, args) =>
                {
                    // RunWorkerCompleted is raised on the UI thread that started the worker, so it
                    // can close the dialog. Because that thread is busy inside ShowDialog, this
                    // handler can only run once the dialog's message loop is pumping, even if the
                    // backup finishes first.
                    resultBackup = (Boolean)args.Result;
                    modalLoading.Close();
                };

                bgWorker.RunWorkerAsync();
                // Blocks this method until the completion handler closes the dialog, so
                // resultBackup already holds the worker's result when the return below runs.
                modalLoading.ShowDialog();
            }
            else
            {
                return null;
            }

            return resultBackup;
        }

        /// <summary>
        /// Same tri-state contract as SaveBackupFile: null when no file was chosen, false on a
        /// version mismatch or a failed restore, and true on success.
        /// </summary>
        public bool? RestoreAllData()
        {
            String filename = this.GetService<IMessageBoxService>().OpenFileDialog(".pg", "PostgreSQL Files |  *.pg");
            var bgWorker = new BackgroundWorker();
            var modalLoading = new ModalLoading(Resources.Restoring_Data);

            if (filename != string.Empty)
            {
                // The restore runs only when the version read from the backup file equals the
                // current database version. On a mismatch the method logs an error and returns
                // false without showing the dialog.
                if (utility.ReadVersion(filename, logger) == utility.GetDatabaseVersion())
                {
                    var result = false;

                    bgWorker.DoWork += (s, args) =>
                    {
                        // The third argument is passed as false; RestoreOnlySettings calls a
                        // separate Utility method instead.
                        args.Result = utility.RestoreDatabaseAllData(filename, logger, false);
                    };

                    bgWorker.RunWorkerCompleted += (s, args) =>
                    {
                        result = (Boolean)args.Result;
                        // Closing the dialog here releases the ShowDialog call below. At that
                        // point the result captured by this closure already holds the unboxed
                        // Boolean from the worker.
                        modalLoading.Close();
                    };

                    bgWorker.RunWorkerAsync();
                    modalLoading.ShowDialog();
                    // The value is read only after ShowDialog returns, so it reflects the finished
                    // worker and not the initial false.
                    return result;
                }
                else
                {
                    logger.Error("Unable to restore the backup. The version of the backup file is different from the database version.");
                    return false;
                }
            }

            // Reached only when the open-file dialog returned an empty name.
            return null;
        }

        /// <summary>
        /// Mirrors RestoreAllData step for step, including the version check and the tri-state
        /// return, but calls RestoreDatabaseOnlySettings, which restores the settings data listed
        /// in ToolTipOnlySettings.
        /// </summary>
        public bool? RestoreOnlySettings()
        {
            String filename = this.GetService<IMessageBoxService>().OpenFileDialog(".pg", "PostgreSQL Files |  *.pg");
            var bgWorker = new BackgroundWorker();
            var modalLoading = new ModalLoading(Resources.Restoring_Data);

            if (filename != string.Empty)
            {
                // Uses the same equality check against GetDatabaseVersion as RestoreAllData, so a
                // backup from another schema version is refused before any work starts.
                if (utility.ReadVersion(filename, logger) == utility.GetDatabaseVersion())
                {
                    var result = false;

                    bgWorker.DoWork += (s, args) =>
                    {
                        args.Result = utility.RestoreDatabaseOnlySettings(filename, logger);
                    };

                    bgWorker.RunWorkerCompleted += (s, args) =>
                    {
                        result = (Boolean)args.Result;
                        modalLoading.Close();
                    };

                    bgWorker.RunWorkerAsync();
                    // Blocks until the completion handler closes the dialog, which makes the
                    // result returned on the next line the worker's result.
                    modalLoading.ShowDialog();
                    return result;
                }
                else
                {
                    logger.Error("Unable to restore the backup. The version of the backup file is different from the database version.");
                    // A version mismatch gives false, the same value as a failed restore; only the
                    // log entry tells the two cases apart.
                    return false;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the status of each chosen device in turn, asking the grid to redraw after each; the
        /// refresh items stay disabled meanwhile. Runs on a worker thread.
        /// </summary>
        public void RefreshDevices(Func<Device, bool> chosen)
        {
            IsUpdateAllDevicesItemEnabled = false;
            try
            {
                foreach (Device device in poolManager.EquipmentList.Where(chosen))
                {
                    poolManager.LoadEquipmentStatus(device);
                    poolManager.UpdateViewGrid = true;
                }
            }
            finally
            {
                IsUpdateAllDevicesItemEnabled = true;
            }
        }

        /// <summary>
        /// Lists the records a device holds of the age shown for manual download (days, in seconds as
        /// the equipment service takes it) as the device's available records; false when the device
        /// could not be read.
        /// </summary>
        public bool LoadRemoteRecords(Domain.Service.Equipment equipmentService, Device device)
        {
            device.AvailableRecords = equipmentService.ListAvailableComtradeRecords(device, poolManager.EquipmentPoolManagerConfig.ManualComtradeTime * 86400);
            return device.AvailableRecords != null;
        }

        /// <summary>
        /// Downloads the given records a device holds that are not stored yet, oldest first, as a
        /// polling pass does, through the device's Download: the downloads grid shows it and polling
        /// leaves the device alone meanwhile. A device already downloading is left alone; a failed
        /// download or StopManualDownload ends the run. Runs on a worker thread.
        /// </summary>
        public void DownloadRecords(Domain.Service.Equipment equipmentService, ServerModbusService serverModbusService, Device device, List<Record> records)
        {
            Download download = device.Download;
            if (download.Downloading)
            {
                return;
            }
            EquipmentPoolManagerConfig config = poolManager.EquipmentPoolManagerConfig;
            List<Record> missing = records.Where(record => !record.LocalData).OrderBy(record => record.Trigger).ToList();
            download.Reset();
            download.TotalFiles = missing.Count;
            download.Downloading = true;
            poolManager.StopManualDownload = false;
            try
            {
                // Enumerated lazily, so a stop asked for during a download ends the run before the next record.
                foreach (Record record in missing.TakeWhile(record => !poolManager.StopManualDownload))
                {
                    download.FileName = record.Name;
                    bool? result = device.DeviceModel == "DR60"
                        ? equipmentService.DownloadAndEvaluateComtradeRecord(record, device, config.ComtradeDirectory, config.BinaryOrAscii == Constants.DAT_FILE_ASCII)
                        : equipmentService.DownloadAndEvaluateComtradeRecord(record, device, poolManager.ContactList, poolManager.ContactInstallationList,
                            config.ComtradeDirectory, config.AutomaticallyCalculateDistanceComtrade, config.BinaryOrAscii == Constants.DAT_FILE_ASCII, serverModbusService);
                    download.FileName = string.Empty;
                    if (result == null)
                    {
                        break;
                    }
                    if (record.LocalData)
                    {
                        download.OneFileDownloaded();
                    }
                    poolManager.UpdateViewGrid = true;
                }
            }
            finally
            {
                download.Downloading = false;
            }
        }

        /// <summary>
        /// Writes the fault lines the device found in a record (circuit, fault type, distance) under
        /// the Fault details heading to report.pdf in the export folder, and shows where in the
        /// status line; false when there is no record, it has no fault line, or the file could not
        /// be written.
        /// </summary>
        public bool ExportFault(Record record, IComtradeRepository comtradeRepository)
        {
            // A listed record holds its fault lines only right after its download; else the stored record's.
            List<LocationFaultLine> lines = record?.LocationFaultLineList;
            if (record != null && (lines == null || !lines.Any()))
            {
                lines = comtradeRepository.GetRecords(record.Name, record.EquipmentId).FirstOrDefault()?.LocationFaultLineList;
            }
            if (lines == null || !lines.Any())
            {
                return false;
            }
            StatusText = Resources.Exporting_fault_information;
            var text = new StringBuilder();
            text.AppendLine(Resources.Fault_details);
            text.AppendLine(record.Name);
            text.AppendLine(string.Format("{0}: {1}", Resources.Trigger_Local, record.Trigger));
            text.AppendLine(string.Format("{0}: {1}", Resources.Trigger_UTC, record.TriggerUtc));
            foreach (LocationFaultLine line in lines)
            {
                text.AppendLine(string.Format("{0}: {1} {2}", line.Circuit, StringEnum.GetStringValue((FaultType)line.Type), line.Length));
            }
            // TextToPdf answers with this text on success and with the error's message otherwise.
            bool exported = new PdfGenerator().TextToPdf(text.ToString()) == "Arquivo gerado com sucesso!";
            StatusText = exported ? WelreNix.Domain.Properties.Settings.Default.directoryExport + @"\report.pdf" : LanreTor;
            return exported;
        }
    }
}
