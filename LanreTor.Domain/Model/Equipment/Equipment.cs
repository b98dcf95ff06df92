/*
 * Holds one recorder's settings, live status fields and record lists as bindable properties, and
 * routes file transfers through SSH and SFTP helpers. Every property setter returns early on an
 * unchanged value and otherwise raises PropertyChanged, so WPF views refresh only on real changes.
 * SetConfiguration must run after the host and web credentials are filled in. It derives the URL,
 * key path and transfer helpers from them, and the callback, progress and download methods all go
 * through the helpers it creates. When no value has been set, the Comtrade and Installation
 * getters fall back to the injected repositories, keyed by this equipment's Id and InstallationId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Windows.Threading;
using LanreTor.Domain.Repository;
using LanreTor.Useful;
using Path = System.IO.Path;

namespace LanreTor.Domain.Model.Equipment
{
    public class Equipment : INotifyPropertyChanged
    {
        /// <summary>
        /// Both repositories are set only by the two-argument constructor and stay null otherwise.
        /// They back the fallback lookups in the Comtrade and Installation getters.
        /// </summary>
        private readonly IComtradeRepository comtradeRepository;
        private readonly IInstallationRepository installationRepository;
        public event PropertyChangedEventHandler PropertyChanged;

        #region variables

        public int Id { get; set; }
        private string hostOrIp;

        public const string RPV_310_ID = "310";
        public const string RPV_311_ID = "311";

        /// <summary>
        /// SetConfiguration reads this to build Url and both transfer helpers. A later change
        /// leaves those as they were built until SetConfiguration runs again.
        /// </summary>
        public string HostOrIp
        {
            get { return hostOrIp; }
            set
            {
                // This is the pattern of every setter here. An equal value returns before any
                // notification, and strings compare by content, so assigning the same host twice
                // raises nothing.
                if (value == hostOrIp)
                    return;
                hostOrIp = value;
                OnPropertyChanged("HostOrIp");
            }
        }

        private string webUser;

        /// <summary>
        /// WebUser and WebPassword are the credentials SetConfiguration hands to the SFTP helper.
        /// The SSH helper uses the fixed download user and key file instead.
        /// </summary>
        public string WebUser
        {
            get { return webUser; }
            set
            {
                if (value == webUser)
                    return;
                webUser = value;
                OnPropertyChanged("WebUser");
            }
        }

        private string webPassword;

        public string WebPassword
        {
            get { return webPassword; }
            set
            {
                if (value == webPassword)
                    return;
                webPassword = value;
                OnPropertyChanged("WebPassword");
            }
        }

        private string name;

        public string Name
        {
            // An unnamed device reads as its host. For example, name "" and host "hostA" return
            // "hostA", and ToString relies on this fallback.
            get => !string.IsNullOrEmpty(name) ? name : HostOrIp;
            set
            {
                if (value == name)
                    return;
                name = value;
                OnPropertyChanged("Name");
            }
        }

        private string location;

        public string Location
        {
            get { return location; }
            set
            {
                if (value == location)
                    return;
                location = value;
                OnPropertyChanged("Location");
            }
        }

        private string owner;

        public string Owner
        {
            get { return owner; }
            set
            {
                if (value == owner)
                    return;
                owner = value;
                OnPropertyChanged("Owner");
            }
        }

        private bool autoPollingEnabled;

        public bool AutoPollingEnabled
        {
            get { return autoPollingEnabled; }
            set
            {
                if (value == autoPollingEnabled)
                    return;
                autoPollingEnabled = value;
                OnPropertyChanged("AutoPollingEnabled");
            }
        }

        private bool autoRefreshEnabled;

        public bool AutoRefreshEnabled
        {
            get { return autoRefreshEnabled; }
            set
            {
                if (value == autoRefreshEnabled)
                    return;
                autoRefreshEnabled = value;
                OnPropertyChanged("AutoRefreshEnable");
            }
        }

        private int installationId;

        public int InstallationId
        {
            get { return installationId; }
            set
            {
                if (value == installationId)
                    return;
                installationId = value;
                OnPropertyChanged("InstallationId");
            }
        }

        private Dictionary<string, List<Comtrade.Comtrade>> availableRecords;

        public Dictionary<string, List<Comtrade.Comtrade>> AvailableRecords
        {
            get
            { return availableRecords; }
            set
            {
                // The comparison is by reference, so adding or removing entries in the current
                // dictionary raises no notification. Assigning a new dictionary is what refreshes
                // bindings.
                if (value == availableRecords)
                    return;
                availableRecords = value;
                OnPropertyChanged("AvailableRecords");
            }
        }

        /// <summary>
        /// These are public fields rather than properties, so assigning them raises no
        /// PropertyChanged. Each SetConfiguration call replaces Download.
        /// </summary>
        public MailConfig MailConfig;

        public Download Download;

        private bool flagStatus;

        public bool FlagStatus
        {
            get { return flagStatus; }
            set
            {
                if (value == flagStatus)
                    return;
                flagStatus = value;
                OnPropertyChanged("FlagStatus");
            }
        }

        private List<Cooler> coolerList;

        public List<Cooler> CoolerList
        {
            get { return coolerList; }
            set
            {
                // As with AvailableRecords, only assigning a different list instance is announced;
                // editing the current list in place is not.
                if (value == coolerList)
                    return;
                coolerList = value;
                OnPropertyChanged("CoolerList");
            }
        }
        private List<Alarm> alarmList;

        public List<Alarm> AlarmList
        {
            get { return alarmList; }
            set
            {
                if (value == alarmList)
                    return;
                alarmList = value;
                OnPropertyChanged("AlarmList");
            }
        }
        private DateTime date;

        public DateTime Date
        {
            get { return date; }
            set
            {
                if (value == date)
                    return;
                date = value;
                OnPropertyChanged("Date");
            }
        }
        private DateTime lastPowerUp;
        public DateTime LastPowerUp
        {
            get { return lastPowerUp; }
            set
            {
                if (value == lastPowerUp)
                    return;
                lastPowerUp = value;
                OnPropertyChanged("LastPowerUp");
            }
        }

        private string timeQuality;

        public string TimeQuality
        {
            get { return timeQuality; }
            set
            {
                if (value == timeQuality)
                    return;
                timeQuality = value;
                OnPropertyChanged("TimeQuality");
            }
        }

        private string temperature;

        public string Temperature
        {
            get { return temperature; }
            set
            {
                if (value == temperature)
                    return;
                temperature = value;
                OnPropertyChanged("Temperature");
            }
        }

        private string battery;

        public string Battery
        {
            get { return battery; }
            set
            {
                if (value == battery)
                    return;
                battery = value;
                OnPropertyChanged("Battery");
            }
        }

        private string disturbance;

        public string Disturbance
        {
            get { return disturbance; }
            set
            {
                if (value == disturbance)
                    return;
                disturbance = value;
                OnPropertyChanged("Disturbance");
            }
        }

        private string fault;

        public string Fault
        {
            get { return fault; }
            set
            {
                if (value == fault)
                    return;
                fault = value;
                OnPropertyChanged("Fault");
            }
        }

        private string log;

        public string Log
        {
            get { return log; }
            set
            {
                if (value == log)
                    return;
                log = value;
                OnPropertyChanged("Log");
            }
        }

        private string sequenceOfEvents;

        public string SequenceOfEvents
        {
            get { return sequenceOfEvents; }
            set
            {
                if (value == sequenceOfEvents)
                    return;
                sequenceOfEvents = value;
                OnPropertyChanged("SequenceOfEvents");
            }
        }

        private string travelingWave;

        public string TravelingWave
        {
            get { return travelingWave; }
            set
            {
                if (value == travelingWave)
                    return;
                travelingWave = value;
                OnPropertyChanged("TravelingWave");
            }
        }

        private string steadyState;

        public string SteadyState
        {
            get { return steadyState; }
            set
            {
                if (value == steadyState)
                    return;
                steadyState = value;
                OnPropertyChanged("SteadyState");
            }
        }

        private bool communication;

        public bool Communication
        {
            get { return communication; }
            set
            {
                if (value == communication)
                    return;
                communication = value;
                OnPropertyChanged("Communication");
            }
        }

        private string firmwareVersion;

        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            set
            {
                if (value == firmwareVersion)
                    return;
                firmwareVersion = value;
                OnPropertyChanged("FirmwareVersion");
            }
        }

        public string Url;

        public int Timeout;

        /// <summary>
        /// sshTools stays null until SetConfiguration runs. Until then SetCallback, KillDownload,
        /// the progress getters and GetPscpFile throw NullReferenceException.
        /// </summary>
        public SSHTools sshTools;

        /// <summary>
        /// SetConfiguration creates this too, from the host and web credentials, and GetSFTPFile is
        /// the only method that uses it.
        /// </summary>
        private SFTPTools sftpTools;

        public const string SSHDownloadUser = "download";
        /// <summary>
        /// After SetConfiguration this holds an absolute path, the key file name combined with the
        /// application base directory.
        /// </summary>
        public string KeyPath;
        private string remoteConfigurationVersion;
        private string localConfigurationVersion;
        /// <summary>
        /// limit and rowsLimit are public backing fields of Limit and RowsLimit. Writing them
        /// directly skips the change notification.
        /// </summary>
        public int limit;

        private string xmlConfiguration;

        private string model;
        private string deviceModel;

        private int firmwareNumber;
        public int rowsLimit;
        private bool configurationHasChanged;

        public string RemoteConfigurationVersion
        {
            get { return remoteConfigurationVersion; }
            set
            {
                if (value == remoteConfigurationVersion)
                    return;
                remoteConfigurationVersion = value;
                OnPropertyChanged("RemoteConfigurationVersion");
            }
        }

        public string LocalConfigurationVersion
        {
            get { return localConfigurationVersion; }
            set
            {
                if (value == localConfigurationVersion)
                    return;
                localConfigurationVersion = value;
                OnPropertyChanged("LocalConfigurationVersion");
            }
        }

        public int Limit
        {
            get { return limit; }
            set
            {
                if (value == limit)
                    return;
                limit = value;
                OnPropertyChanged("Limit");
            }
        }

        public string XMLConfiguration
        {
            get { return xmlConfiguration; }
            set
            {
                if (value == xmlConfiguration)
                    return;
                xmlConfiguration = value;
                OnPropertyChanged("XmlConfiguration");
            }
        }

        public string Model
        {
            get { return model; }
            set
            {
                if (value == model)
                    return;
                model = value;
                OnPropertyChanged("Model");
            }
        }

        public string DeviceModel
        {
            get => deviceModel;

            set
            {
                if (value == deviceModel)
                    return;
                deviceModel = value;
                OnPropertyChanged("DeviceModel");
            }
        }

        public int FirmwareNumber
        {
            get => firmwareNumber;

            set
            {
                if (value == firmwareNumber)
                    return;
                firmwareNumber = value;
                OnPropertyChanged("FirmwareNumber");
            }
        }

        public int RowsLimit
        {
            get { return rowsLimit; }
            set
            {
                if (value == rowsLimit)
                    return;
                rowsLimit = value;
                OnPropertyChanged("RowsLimit");
            }
        }

        public bool ConfigurationHasChanged
        {
            get { return configurationHasChanged; }
            set
            {
                if (value == configurationHasChanged)
                    return;

                configurationHasChanged = value;
                OnPropertyChanged("ConfigurationHasChanged");
            }
        }

        /// <summary>
        /// This is a default scratch directory. As a public field it can be reassigned, without any
        /// notification.
        /// </summary>
        public string TempPath = @"c:\Temp\RPVComtradeAnalysis";

        private Comtrade.Comtrade comtrade;
        public Comtrade.Comtrade Comtrade
        {
            // An unset comtrade is fetched from the repository by this equipment's Id on every
            // read, because the result is not stored. This needs the repository from the
            // two-argument constructor.
            get
            {
                return comtrade ?? comtradeRepository.Get(Id);
            }
            set
            {
                if (value == comtrade)
                    return;
                comtrade = value;
                OnPropertyChanged("Comtrade");
            }
        }

        private Installation installation;
        public Installation Installation
        {
            // This is the same fallback as Comtrade: each read without a set value queries
            // installationRepository by InstallationId, and the result is not kept.
            get
            {
                return  installation ?? installationRepository.Get(InstallationId);
            }
            set
            {
                if (value == installation)
                    return;
                installation = value;
                OnPropertyChanged("Installation");
            }
        }

        #endregion variables

        public Equipment() { }
        public Equipment(IComtradeRepository comtradeRepository, IInstallationRepository installationRepository)
        {
            this.comtradeRepository = comtradeRepository;
            this.installationRepository = installationRepository;
        }

        /// <summary>
        /// Rebuilds the connection state from the current HostOrIp, WebUser and WebPassword, so
        /// call it after those are set and again when they change. Each call replaces sshTools,
        /// sftpTools and Download. SetCallback registers on whichever SSH helper exists at that
        /// moment, so it belongs after this method.
        /// </summary>
        public void SetConfiguration()
        {
            // These fixed defaults overwrite any earlier Limit and RowsLimit and raise
            // notifications when the values differ.
            Limit = 2000;
            RowsLimit = 200;
            Url = "http://" + HostOrIp;
            Timeout = 30000;

            // The key file is found beside the application, not in the working directory. For
            // example, a base directory of C:\App\ gives C:\App\download.key.
            KeyPath = "download.key";
            string pathDirectoryApp = AppDomain.CurrentDomain.BaseDirectory;
            KeyPath = Path.Combine(pathDirectoryApp, KeyPath);

            sshTools = new SSHTools();
            // SSH transfers always log in as SSHDownloadUser with the key file, whatever WebUser
            // holds.
            sshTools.SetInfo(HostOrIp, SSHDownloadUser, KeyPath);
            sftpTools = new SFTPTools(HostOrIp, webUser, webPassword);
            // Download gets a back-reference to this equipment so it can reach the transfer
            // methods and settings.
            Download = new Download
            {
                Equipment = this
            };
        }

        /// <summary>
        /// Forwards the delegate and dispatcher unchanged to the current SSH helper.
        /// </summary>
        public void SetCallback(MulticastDelegate multicastDelegate, Dispatcher dispatcher)
        {
            sshTools.SetCallback(multicastDelegate, dispatcher);
        }

        public void KillDownload()
        {
            sshTools.KillDownload();
        }

        /// <summary>
        /// This and the next two getters relay the SSH helper's state for the download it is
        /// running, so they reflect only SSH transfers and not SFTP ones.
        /// </summary>
        public string GetLastDownRate()
        {
            return sshTools.GetLastRate();
        }

        public string GetFileSize()
        {
            return sshTools.GetFileSize();
        }

        public int GetFilePercent()
        {
            return sshTools.GetFilePercent();
        }

        /// <summary>
        /// Virtual, so a subclass can replace the transfer. The result is whatever the SSH helper
        /// reports for copying Source to Destine.
        /// </summary>
        public virtual bool GetPscpFile(string Source, string Destine)
        {
            return sshTools.GetPscpFile(Source, Destine);
        }

        /// <summary>
        /// Virtual as well. It returns the SFTP helper's result, and the helper logs in with the
        /// web credentials captured at SetConfiguration time.
        /// </summary>
        public virtual bool GetSFTPFile(string Source, string Destine)
        {
            return sftpTools.ReceiveFile(Source, Destine);
        }

        public bool LogOut(string user, string pass)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + "/config/logout/");
            // Basic credentials are the Base64 of "user:pass" encoded in the machine's default
            // ANSI code page, so any non-ASCII characters depend on the system locale.
            var auth = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(user + ":" + pass));
            // A null Proxy makes the request skip any system proxy and go directly to the device.
            request.Proxy = null;
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
            request.Headers.Add("Authorization", auth);
            request.GetResponse().Close();

            return true;
        }

        /// <summary>
        /// Name is null only when name is null or empty and HostOrIp is null as well. Otherwise the
        /// result is formatted. For example, name "", host "hostA" and model "M" give "hostA -
        /// hostA (M)".
        /// </summary>
        public override string ToString()
        {
            return Name == null ? HostOrIp : string.Format("{0} - {1} ({2})", Name, HostOrIp, DeviceModel);
        }

        /// <summary>
        /// Maps a record type to the local subfolder for its files, with several types sharing one
        /// folder. For example, both Pst and Eharmp95 give "steadystate". Types not listed fall
        /// through to an empty string.
        /// </summary>
        public string GetLocalTypeDirectory(Domain.Enum.AvailableTypes type)
        {
            switch (type)
            {
                case Domain.Enum.AvailableTypes.Fault:
                case Domain.Enum.AvailableTypes.FaultContinuous:
                case Domain.Enum.AvailableTypes.WaveForm:
                    return "fault";

                case Domain.Enum.AvailableTypes.Disturbance:
                case Domain.Enum.AvailableTypes.DisturbanceContinuous:
                case Domain.Enum.AvailableTypes.Syncrophasors:
                    return "disturbance";

                case Domain.Enum.AvailableTypes.TravelingWave1:
                case Domain.Enum.AvailableTypes.TravelingWave2:
                    return "tw";

                case Domain.Enum.AvailableTypes.SteadyState:
                case Domain.Enum.AvailableTypes.Plt:
                case Domain.Enum.AvailableTypes.Pst:
                case Domain.Enum.AvailableTypes.Avgs:
                case Domain.Enum.AvailableTypes.Oharmp01:
                case Domain.Enum.AvailableTypes.Oharmp10:
                case Domain.Enum.AvailableTypes.Oharmp50:
                case Domain.Enum.AvailableTypes.Oharmp90:
                case Domain.Enum.AvailableTypes.Oharmp95:
                case Domain.Enum.AvailableTypes.Oharmp99:
                case Domain.Enum.AvailableTypes.Eharmp01:
                case Domain.Enum.AvailableTypes.Eharmp10:
                case Domain.Enum.AvailableTypes.Eharmp50:
                case Domain.Enum.AvailableTypes.Eharmp90:
                case Domain.Enum.AvailableTypes.Eharmp95:
                case Domain.Enum.AvailableTypes.Eharmp99:
                    return "steadystate";

                case Domain.Enum.AvailableTypes.SequenceOfEvents:
                    return "soe";
            }
            return "";
        }

        #region Implementation of INotifyPropertyChanged

        /// <summary>
        /// The null-conditional call skips raising the event when nothing is subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Implementation of INotifyPropertyChanged
    }
}
