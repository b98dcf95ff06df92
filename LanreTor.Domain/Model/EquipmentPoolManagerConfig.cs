/*
 * Holds the settings for polling and downloading records from the equipment pool: times for
 * automatic and manual comtrade retrieval, which record kinds auto polling fetches, whether
 * polling starts at start-up, the comtrade directory, polling and refresh intervals, the SQL and
 * web service limits, the RtTimeStatus and RtTimeout values, the BinaryOrAscii choice and
 * automatic distance calculation. Every property except Id raises PropertyChanged only when the
 * new value differs from the stored one. No setter checks ranges, so zero or negative intervals,
 * times and limits are kept as given.
 */
using System.ComponentModel;

namespace LanreTor.Domain.Model
{
    public class EquipmentPoolManagerConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// A plain auto-property that raises no notification.
        /// </summary>
        public int Id { get; set; }

        private int autoPollingComtradeTime;
        public int AutoPollingComtradeTime
        {
            get { return autoPollingComtradeTime; }
            set
            {
                if (value != autoPollingComtradeTime)
                {
                    autoPollingComtradeTime = value;
                    // Several setters below raise a name other than their property's own, so
                    // handlers that filter by name must match that exact string.
                    OnPropertyChanged("AutoPollingComtradeTime");
                }
            }
        }

        private int manualComtradeTime;
        public int ManualComtradeTime
        {
            get { return manualComtradeTime; }
            set
            {
                if (value != manualComtradeTime)
                {
                    manualComtradeTime = value;
                    OnPropertyChanged("ManualComtradeTime");
                }
            }
        }

        private bool autoPollingFaultEnabled;
        public bool AutoPollingFaultEnabled {
            get { return autoPollingFaultEnabled; }
            set
            {
                if (value != autoPollingFaultEnabled)
                {
                    autoPollingFaultEnabled = value;
                    // The five record kind flags raise AutoPoolFault, AutoPoolDisturbance,
                    // AutoPoolTravelingWave, AutoPoolSteadyState and AutoPoolSequenceOfEvents, in
                    // that order.
                    OnPropertyChanged("AutoPoolFault");
                }
            }
        }

        private bool autoPollingDisturbanceEnabled;
        public bool AutoPollingDisturbanceEnabled {
            get { return autoPollingDisturbanceEnabled; }
            set
            {
                if (value != autoPollingDisturbanceEnabled)
                {
                    autoPollingDisturbanceEnabled = value;
                    OnPropertyChanged("AutoPoolDisturbance");
                }
            }
        }

        private bool autoPollingTravelingWaveEnabled;
        public bool AutoPollingTravelingWaveEnabled {
            get { return autoPollingTravelingWaveEnabled; }
            set
            {
                if (value != autoPollingTravelingWaveEnabled)
                {
                    autoPollingTravelingWaveEnabled = value;
                    OnPropertyChanged("AutoPoolTravelingWave");
                }
            }
        }

        private bool autoPollingSteadyStateEnabled;
        public bool AutoPollingSteadyStateEnabled {
            get { return autoPollingSteadyStateEnabled; }
            set
            {
                if (value != autoPollingSteadyStateEnabled)
                {
                    autoPollingSteadyStateEnabled = value;
                    OnPropertyChanged("AutoPoolSteadyState");
                }
            }
        }

        private bool autoPollingSequenceOfEventsEnabled;
        public bool AutoPollingSequenceOfEventsEnabled {
            get { return autoPollingSequenceOfEventsEnabled; }
            set
            {
                if (value != autoPollingSequenceOfEventsEnabled)
                {
                    autoPollingSequenceOfEventsEnabled = value;
                    OnPropertyChanged("AutoPoolSequenceOfEvents");
                }
            }
        }

        private bool startAutoPollingOnInitEnabled;
        public bool StartAutoPollingOnInitEnabled {
            get { return startAutoPollingOnInitEnabled; }
            set
            {
                if (value != startAutoPollingOnInitEnabled)
                {
                    startAutoPollingOnInitEnabled = value;
                    // Raised under the name StartAutoPoolOnInit.
                    OnPropertyChanged("StartAutoPoolOnInit");
                }
            }
        }

        /// <summary>
        /// Stored as given; nothing checks that the path exists or is well formed.
        /// </summary>
        private string comtradeDirectory;
        public string ComtradeDirectory
        {
            get { return comtradeDirectory; }
            set
            {
                if (value != comtradeDirectory)
                {
                    comtradeDirectory = value;
                    OnPropertyChanged("ComtradeDirectory");
                }
            }
        }

        private int autoPollingInterval;
        public int AutoPollingInterval
        {
            get { return autoPollingInterval; }
            set
            {
                if (value != autoPollingInterval)
                {
                    autoPollingInterval = value;
                    // Raised under the name AutoPoolInterval.
                    OnPropertyChanged("AutoPoolInterval");
                }

            }
        }



        private int autoRefreshInterval;
        public int AutoRefrehInterval
        {
            get { return autoRefreshInterval; }
            set
            {
                if (value != autoRefreshInterval)
                {
                    autoRefreshInterval = value;
                    // The property is called AutoRefrehInterval, but the event carries
                    // AutoRefreshInterval, which matches the field rather than the property.
                    OnPropertyChanged("AutoRefreshInterval");
                }
            }
        }

        /// <summary>
        /// SqlLimit and WebServiceLimit accept any int, zero and negative values included.
        /// </summary>
        private int sqlLimit;
        public int SqlLimit
        {
            get { return sqlLimit; }
            set
            {
                if (value != sqlLimit)
                {
                    sqlLimit = value;
                    OnPropertyChanged("SqlLimit");
                }
            }
        }

        private int webServiceLimit;
        public int WebServiceLimit
        {
            get { return webServiceLimit; }
            set
            {
                if (value != webServiceLimit)
                {
                    webServiceLimit = value;
                    OnPropertyChanged("WebServiceLimit");
                }
            }
        }

        private int rtTimeStatus;

        public int RtTimeStatus
        {
            get { return rtTimeStatus; }
            set
            {
                if (value != rtTimeStatus)
                {
                    rtTimeStatus = value;
                    OnPropertyChanged("RtTimeStatus");
                }
            }
        }

        private int rtTimeout;
        public int RtTimeout
        {
            get { return rtTimeout; }
            set
            {
                if (value != rtTimeout)
                {
                    rtTimeout = value;
                    OnPropertyChanged("RtTimeout");
                }
            }
        }

        /// <summary>
        /// An int rather than a bool or enum, so nothing limits it to two values, and this class
        /// gives no meaning to any particular number.
        /// </summary>
        private int binaryOrAscii;
        public int BinaryOrAscii
        {
            get { return binaryOrAscii; }
            set
            {
                if (value != binaryOrAscii)
                {
                    binaryOrAscii = value;
                    OnPropertyChanged("BinaryOrAscii");
                }
            }

        }

        private bool automaticallyCalculateDistanceComtrade;
        public bool AutomaticallyCalculateDistanceComtrade
        {
            get { return automaticallyCalculateDistanceComtrade; }
            set
            {
                if (value != automaticallyCalculateDistanceComtrade)
                {
                    automaticallyCalculateDistanceComtrade = value;
                    OnPropertyChanged("AutomaticallyCalculateDistanceComtrade");
                }
            }
        }

        #region OnPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On property change.
        /// <remarks>
        /// everytime the object is manipulated.
        /// </remarks>
        /// </summary>
        /// <param name="propertyName">
        /// name of object manipulated.
        /// </param>
        private void OnPropertyChanged(string propertyName)
        {
            // Shared by all setters; nothing is raised until a handler subscribes.
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
