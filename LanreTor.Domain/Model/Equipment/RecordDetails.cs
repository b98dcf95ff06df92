/*
 * Reads a device status document, shaped like the one outlined on Cooler's XML constructor, into
 * read-only properties: trigger, two timestamps, three on/off alarms, six memory usage figures,
 * battery, temperature, firmware, time quality, a list of fault location lines and a list of
 * coolers. The constructor does all parsing in one pass through GetElementValue, which turns any
 * missing element into an empty string, so only the fault_location and coolers nodes are required.
 * Every setter is private and raises PropertyChanged only on a real change; because parsing
 * finishes before any handler can subscribe, those events reach no one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using LanreTor.Domain.Repository;

namespace LanreTor.Domain.Model.Equipment
{

    public class RecordDetails : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the trigger element's text unchanged, or an empty string when the element is
        /// absent.
        /// </summary>
        private string trigger;
        /// <summary>
        /// Gets the trigger.
        /// </summary>
        /// <value>The trigger.</value>
        public string Trigger
        {
            get { return trigger; }
            private set
            {
                if (value != trigger)
                {
                    trigger = value;
                    OnPropertyChanged("Trigger");
                }
            }
        }

        private DateTime date;
        /// <summary>
        /// Gets the date.
        /// </summary>
        /// <value>The date.</value>
        public DateTime Date
        {
            get { return date; }
            private set
            {
                if (value != date)
                {
                    date = value;
                    OnPropertyChanged("Date");
                }
            }
        }

        private bool equipmentAlarm;
        /// <summary>
        /// Gets a value indicating whether [equipment alarm].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [equipment alarm]; otherwise, <c>false</c>.
        /// </value>
        public bool EquipmentAlarm
        {
            get { return equipmentAlarm; }
            private set
            {
                if (value != equipmentAlarm)
                {
                    equipmentAlarm = value;
                    OnPropertyChanged("EquipmentAlarm");
                }
            }
        }

        private bool syncAlarm;
        /// <summary>
        /// Gets a value indicating whether [synchronize alarm].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [synchronize alarm]; otherwise, <c>false</c>.
        /// </value>
        public bool SyncAlarm
        {
            get { return syncAlarm; }
            private set
            {
                if (value != syncAlarm)
                {
                    syncAlarm = value;
                    OnPropertyChanged("SyncAlarm");
                }
            }
        }

        private bool primaryPowerAlarm;
        /// <summary>
        /// Gets a value indicating whether [primary power alarm].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [primary power alarm]; otherwise, <c>false</c>.
        /// </value>
        public bool PrimaryPowerAlarm
        {
            get { return primaryPowerAlarm; }
            private set
            {
                if (value != primaryPowerAlarm)
                {
                    primaryPowerAlarm = value;
                    OnPropertyChanged("PrimaryPowerAlarm");
                }
            }
        }

        /// <summary>
        /// Raw text from memory_usage/fault; the size and percentage shape described in the summary
        /// is not parsed or checked here, and the same holds for the other five memory properties.
        /// </summary>
        private string memoryUsageFault;
        /// <summary>
        ///xxx M, zzz% MemoryUsage Fault.
        /// </summary>
        /// <value>
        /// The memory usage fault.
        /// </value>
        public string MemoryUsageFault
        {
            get { return memoryUsageFault; }
            private set
            {
                if (value != memoryUsageFault)
                {
                    memoryUsageFault = value;
                    OnPropertyChanged("MemoryUsageFault");
                }
            }
        }

        private string memoryUsageDisturbance;

        /// <summary>
        /// Gets the memory usage disturbance.
        /// <para>
        /// xxx M, zzz% MemoryUsage Disturbance
        /// </para>
        /// </summary>
        /// <value>
        /// The memory usage disturbance.
        /// </value>
        public string MemoryUsageDisturbance
        {
            get { return memoryUsageDisturbance; }
            private set
            {
                if (value != memoryUsageDisturbance)
                {
                    memoryUsageDisturbance = value;
                    OnPropertyChanged("MemoryUsageDisturbance");
                }
            }
        }

        private string memoryUsageTw;
        /// <summary>
        /// Gets the memory usage tw.
        /// <para>
        /// xxx M, zzz% MemoryUsage TW
        /// </para>
        /// </summary>
        /// <value>
        /// The memory usage tw.
        /// </value>
        public string MemoryUsageTw
        {
            get { return memoryUsageTw; }
            private set
            {
                if (value != memoryUsageTw)
                {
                    memoryUsageTw = value;
                    OnPropertyChanged("MemoryUsageTw");
                }
            }
        }

        private string memoryUsageSteadyState;
        /// <summary>
        /// Gets the memory usage steady state.
        /// </summary>
        /// <value>
        /// The memory usage steady state.
        /// </value>
        public string MemoryUsageSteadyState
        {
            get { return memoryUsageSteadyState; }
            private set
            {
                if (value != memoryUsageSteadyState)
                {
                    memoryUsageSteadyState = value;
                    OnPropertyChanged("MemoryUsageSteadyState");
                }
            }
        }

        private string memoryUsageSoe;
        /// <summary>
        /// xxx M, zzz% MemoryUsage SOE 
        /// </summary>
        /// <value>
        /// The memory usage soe.
        /// </value>
        public string MemoryUsageSoe
        {
            get { return memoryUsageSoe; }
            private set
            {
                if (value != memoryUsageSoe)
                {
                    memoryUsageSoe = value;
                    OnPropertyChanged("MemoryUsageSoe");
                }
            }
        }

        private string memoryUsageLog;
        /// <summary>
        /// Gets the memory usage log.
        /// </summary>
        /// <value>
        /// The memory usage log.
        /// <remarks>
        ///  xxx M, zzz% MemoryUsage Log 
        /// </remarks>
        /// </value>
        public string MemoryUsageLog
        {
            get { return memoryUsageLog; }
            private set
            {
                if (value != memoryUsageLog)
                {
                    memoryUsageLog = value;
                    OnPropertyChanged("MemoryUsageLog");
                }
            }
        }

        /// <summary>
        /// Battery and Temperature keep the device's text without unit or number parsing, so any
        /// comparison or sorting on them is done on strings.
        /// </summary>
        private string battery;
        /// <summary>
        /// Gets the battery.
        /// </summary>
        /// <value>
        /// The battery.
        /// </value>
        public string Battery
        {
            get { return battery; }
            private set
            {
                if (value != battery)
                {
                    battery = value;
                    OnPropertyChanged("Battery");
                }
            }
        }

        private string temperature;
        /// <summary>
        /// Gets the temperature.
        /// </summary>
        /// <value>
        /// The temperature.
        /// </value>
        public string Temperature
        {
            get { return temperature; }
            private set
            {
                if (value != temperature)
                {
                    temperature = value;
                    OnPropertyChanged("Temperature");
                }
            }
        }

        private DateTime lastPowerUp;
        /// <summary>
        /// Gets the last power up.
        /// </summary>
        /// <value>
        /// The last power up.
        /// </value>
        public DateTime LastPowerUp
        {
            get { return lastPowerUp; }
            private set
            {
                if (value != lastPowerUp)
                {
                    lastPowerUp = value;
                    OnPropertyChanged("LastPowerUp");
                }
            }
        }

        private string firmwareVersion;
        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        /// <value>
        /// The firmware version.
        /// </value>
        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            private set
            {
                if (value != firmwareVersion)
                {
                    firmwareVersion = value;
                    OnPropertyChanged("FirmwareVersion");
                }
            }
        }

        private string timeQuality;
        /// <summary>
        /// Gets the time quality.
        /// </summary>
        /// <value>
        /// The time quality.
        /// </value>
        public string TimeQuality
        {
            get { return timeQuality; }
            private set
            {
                if (value != timeQuality)
                {
                    timeQuality = value;
                    OnPropertyChanged("");
                }
            }
        }

        private List<LocationFaultLine> locationFaultLineList;
        /// <summary>
        /// Gets the location fault line list.
        /// </summary>
        /// <value>
        /// The location fault line list.
        /// </value>
        public List<LocationFaultLine> LocationFaultLineList
        {
            get { return locationFaultLineList; }
            private set
            {
                // Compares references, so a new list with the same items still counts as a change,
                // while adding to or removing from the held list raises nothing.
                if (value != locationFaultLineList)
                {
                    locationFaultLineList = value;
                    OnPropertyChanged("LocationFaultLineList");

                }
            }
        }

        /// <summary>
        /// A plain auto-property without change notification; it is assigned once, at the end of
        /// the constructor.
        /// </summary>
        public List<Cooler> CoolerList { get; private set; }

        #region AuxMethods
        /// <summary>
        /// Returns the child's Value, or an empty string when either the container itself is null
        /// or the named child is absent. This lets the memory_usage lookups pass a possibly null
        /// container straight in: with no memory_usage element, post.Element returns null and all
        /// six memory strings become empty.
        /// </summary>
        private static string GetElementValue(XContainer element, string name)
        {
            if (element == null || element.Element(name) == null)
                return string.Empty;
            return element.Element(name).Value;
        }
        #endregion

        public override string ToString()
        {
            // The date is formatted with the invariant culture so the text does not vary with the
            // machine's regional settings.
            return string.Format("{0} , {1},{2} ", Trigger, Date.ToString(CultureInfo.InvariantCulture), FirmwareVersion);
        }

        public RecordDetails(IComtradeRepository comtradeRepository, XContainer post)
        {

            Trigger = GetElementValue(post, "trigger");
            // TryParse uses the current culture; when the text is missing or unreadable, Date is
            // not assigned and keeps default(DateTime), so that value means no usable reading.
            if (DateTime.TryParse(GetElementValue(post, "date"), out var parsedDate)) Date = parsedDate;
            // The lowercased text is compared with "on": "ON" or "On" give true, while "off", any
            // other text or a missing element give false. SyncAlarm and PrimaryPowerAlarm follow
            // the same rule.
            EquipmentAlarm = GetElementValue(post, "equipment").ToLower() == "on";
            SyncAlarm = GetElementValue(post, "sync").ToLower() == "on";
            PrimaryPowerAlarm = GetElementValue(post, "primary_power").ToLower() == "on";
            // post.Element is called directly here, so a null post throws NullReferenceException
            // at this point even though the lookups above tolerate it. Each of the six memory
            // lookups repeats post.Element on the same node.
            MemoryUsageFault = GetElementValue(post.Element("memory_usage"), "fault");
            MemoryUsageDisturbance = GetElementValue(post.Element("memory_usage"), "disturbance");
            MemoryUsageTw = GetElementValue(post.Element("memory_usage"), "tw");
            MemoryUsageSteadyState = GetElementValue(post.Element("memory_usage"), "steady-state");
            MemoryUsageSoe = GetElementValue(post.Element("memory_usage"), "soe");
            MemoryUsageLog = GetElementValue(post.Element("memory_usage"), "log");
            Battery = GetElementValue(post, "battery");
            Temperature = GetElementValue(post, "temperature");
            FirmwareVersion = GetElementValue(post, "firmware_version");
            TimeQuality = GetElementValue(post, "time_quality");

            // Same rule as Date: an unreadable or missing last_power_up leaves default(DateTime).
            if (DateTime.TryParse(GetElementValue(post, "last_power_up"), out var parsedLastPowerUp)) LastPowerUp = parsedLastPowerUp;

            // Produces one LocationFaultLine per fault element found anywhere beneath
            // fault_location, so a document with two fault entries gives a two-item list; a
            // missing fault_location element makes this line throw NullReferenceException.
            LocationFaultLineList = post.Element("fault_location").Descendants("fault")
                .Select(locationFaultLine => new LocationFaultLine()).ToList();
            // Descendants() returns every element below coolers, nested ones included, and each
            // becomes a Cooler whose Id comes from its element name. For example, eight children
            // cooler0 to cooler7 yield eight Coolers with Ids 0 to 7 in document order; a missing
            // coolers element throws NullReferenceException.
            CoolerList = post.Element("coolers").Descendants().Select(cooler => new Cooler(cooler)).ToList();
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
            // Shared by every private setter above; it does nothing until a handler subscribes.
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

#endregion


    }
}
