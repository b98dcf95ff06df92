/*
 * Edits the stored polling configuration. The check boxes, the record folder and the DAT file
 * choice bind to Configuration itself; the six numbers go through ValidateValue, which clamps a
 * value outside its range to the nearest limit after telling the user so. Save writes the
 * configuration and closes; ConfigurationHasChanged then tells whether any value had changed.
 * Cancel closes without saving.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Commands;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using Services;
using WelreNix.Util;
using WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
    public class PollingViewModel : ControlViewModelBase
    {
        private const int MINIMUM_VALUE = 1;
        private const int MAXIMUM_DAYS = 30;
        private const int MAXIMUM_MINUTES = 60;
        private const int MAXIMUM_SQL_LIMIT = 10000;
        private const int MAXIMUM_EQUIPMENT_REQUEST_LIMIT = 2000;

        private readonly IEquipmentPoolManagerConfigRepository equipmentPoolManagerConfigRepository;
        private bool edited;
        private ICommand saveCommand;

        public PollingViewModel(IEquipmentPoolManagerConfigRepository equipmentPoolManagerConfigRepository)
        {
            this.equipmentPoolManagerConfigRepository = equipmentPoolManagerConfigRepository;
            Configuration = equipmentPoolManagerConfigRepository.GetConfig();
            // The model raises PropertyChanged only for real changes.
            Configuration.PropertyChanged += (s, e) => edited = true;
        }

        public EquipmentPoolManagerConfig Configuration { get; }

        /// <summary>
        /// True once a save has stored a changed configuration.
        /// </summary>
        public bool ConfigurationHasChanged { get; private set; }

        public string Title => Resources.Polling_Configuration;
        public string ComtradeDirectory => Resources.COMTRADE_Directory;
        public string ComtradeDATFile => Resources.COMTRADE_DAT_File;
        public string StartAutoPollingOnInit => Resources.Start_Auto_Polling_on_Initiation;
        public string AutomaticFaultLocation => Resources.Automatic_Fault_Location;
        public string Manual => Resources.Manual;
        public string AutoPolling => Resources.Auto_Polling;
        public string Fault => Resources.Fault;
        public string Disturbance => Resources.Disturbance;
        public string TravelingWave => Resources.Traveling_Wave;
        public string SteadyState => Resources.Steady_state;
        public string SequenceOfEvents => Resources.Sequence_of_Events;

        /// <summary>
        /// The labels of the six numbers; ValidateValue tells them apart by these texts.
        /// </summary>
        public string SQLLimit => Resources.Display_Downloaded_COMTRADES_Limit;
        public string ManualComtradeAge => Resources.Display_Available_COMTRADE_Age_day;
        public string AutoRefreshingInterval => string.Format("{0} {1}", Resources.Refresh, Resources.Auto_Refreshing_Interval_min);
        public string AutoPollingInterval => string.Format("{0} {1}", Resources.Auto_Polling, Resources.Auto_Polling_COMTRADE_Interval_min);
        public string AutoPollingComtradeAge => string.Format("{0} {1}", Resources.Auto_Polling, Resources.Auto_Polling_COMTRADE_Age_day);
        public string EquipmentWebServiceLimit => Resources.Equipment_Request_Limit;

        public Dictionary<int, string> DatFileItemSource => new Dictionary<int, string>
        {
            { Constants.DAT_FILE_BINARY, Resources.Binary },
            { Constants.DAT_FILE_ASCII, Resources.ASCII }
        };

        /// <summary>
        /// The setters below notify on every assignment, so a clamped value that equals the stored
        /// one still replaces the text the user typed.
        /// </summary>
        public int RepositoryRequestLimit
        {
            get { return Configuration.SqlLimit; }
            set { Configuration.SqlLimit = value; OnPropertyChanged("RepositoryRequestLimit"); }
        }

        public int AgeOfAvailableComtradeRecordsForDisplay
        {
            get { return Configuration.ManualComtradeTime; }
            set { Configuration.ManualComtradeTime = value; OnPropertyChanged("AgeOfAvailableComtradeRecordsForDisplay"); }
        }

        public int AutoRefreshTimeInterval
        {
            get { return Configuration.AutoRefrehInterval; }
            set { Configuration.AutoRefrehInterval = value; OnPropertyChanged("AutoRefreshTimeInterval"); }
        }

        public int AutoPollingTimeInterval
        {
            get { return Configuration.AutoPollingInterval; }
            set { Configuration.AutoPollingInterval = value; OnPropertyChanged("AutoPollingTimeInterval"); }
        }

        public int AgeOfAvailableComtradeRecordsForAutomaticDownload
        {
            get { return Configuration.AutoPollingComtradeTime; }
            set { Configuration.AutoPollingComtradeTime = value; OnPropertyChanged("AgeOfAvailableComtradeRecordsForAutomaticDownload"); }
        }

        public int EquipmentRequestLimit
        {
            get { return Configuration.WebServiceLimit; }
            set { Configuration.WebServiceLimit = value; OnPropertyChanged("EquipmentRequestLimit"); }
        }

        public ICommand SaveCommand
        {
            get { return saveCommand ?? (saveCommand = new RelayCommand(param => SaveConfiguration())); }
        }

        /// <summary>
        /// Returns the typed number, or the limit of the label's range that it passes; an empty text
        /// counts as below the range and digits too many for an int as above it.
        /// </summary>
        public int ValidateValue(string label, string text)
        {
            int maximum;
            string range;
            if (label == SQLLimit)
            {
                maximum = MAXIMUM_SQL_LIMIT;
                range = string.Format("{0} {1}", Resources.The_downloaded_COMTRADE_limit_must_not_be_less_than_or_greater_than, maximum);
            }
            else if (label == EquipmentWebServiceLimit)
            {
                maximum = MAXIMUM_EQUIPMENT_REQUEST_LIMIT;
                range = string.Format("{0} {1}", Resources.The_equipment_request_limit_must_not_be_less_than_or_greater_than, maximum);
            }
            else if (label == AutoRefreshingInterval)
            {
                maximum = MAXIMUM_MINUTES;
                range = Resources.The_time_interval_for_auto_refresh_must_not_be_less_than_or_greater_than_minutes;
            }
            else if (label == AutoPollingInterval)
            {
                maximum = MAXIMUM_MINUTES;
                range = Resources.The_time_interval_for_auto_polling_must_not_be_less_than_or_greater_than_minutes;
            }
            else if (label == AutoPollingComtradeAge)
            {
                maximum = MAXIMUM_DAYS;
                range = Resources.The_age_of_available_COMTRADE_records_for_automatic_download_must_not_be_less_than_or_greater_than_days;
            }
            else
            {
                maximum = MAXIMUM_DAYS;
                range = Resources.The_age_of_available_COMTRADE_records_must_not_be_less_than_or_greater_than_days;
            }

            int value;
            if (!int.TryParse(text, out value))
            {
                value = string.IsNullOrEmpty(text) ? MINIMUM_VALUE - 1 : maximum + 1;
            }

            if (value < MINIMUM_VALUE)
            {
                GetService<IMessageBoxService>().ShowInfoMessage(range + "\n" + string.Format(Resources.The_value_of_will_be_configured_to_minimum_value, label));
                return MINIMUM_VALUE;
            }
            if (value > maximum)
            {
                GetService<IMessageBoxService>().ShowInfoMessage(range + "\n" + string.Format(Resources.The_value_of_will_be_configured_to_maximum_value, label));
                return maximum;
            }
            return value;
        }

        private void SaveConfiguration()
        {
            equipmentPoolManagerConfigRepository.Update(Configuration);
            ConfigurationHasChanged = edited;
            RaiseCloseRequested(true);
        }

        protected override void CancelClick()
        {
            RaiseCloseRequested(false);
        }
    }
}
