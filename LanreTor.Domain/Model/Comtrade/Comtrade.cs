/*
 * Holds the metadata of one waveform record as bindable properties, each setter returning early on
 * an unchanged value before raising PropertyChanged. ReadComtradeRecord hands a file name to the
 * ComtradeService reader and always returns the record object, logging only the reader's known
 * format errors. GetQueryWhereType turns a record category and option flags into an OR-joined SQL
 * condition on the lowercased type column. Clone gives a shallow copy, and fault-location results
 * collect in a list created on first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ComtradeService.Interfaces;
using ComtradeService.Models;
using ComtradeService.Readers;
using NLog;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Useful.Enum;
using WelreNix.Util;
using Path = System.IO.Path;

namespace LanreTor.Domain.Model.Comtrade
{
    public class Comtrade : INotifyPropertyChanged, ICloneable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The FaultLocation.FaultType value of a switch-on event, FaultLocator's SOTF profile; it
        /// is not one of the phase faults of FaultType.
        /// </summary>
        public enum CoherentWaveFaultTypeSpecification
        {
            SWITCH_ON = (int)FaultLocator.Enums.EnumProfileType.SOTF
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public int Id { get; set; }
        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                if (value == name)
                    return;
                name = value;
                OnPropertyChanged("Name");
            }
        }

        private DateTime trigger;

        public DateTime Trigger
        {
            get { return trigger; }
            set
            {
                if (value == trigger)
                    return;
                trigger = value;
                OnPropertyChanged("Trigger");
            }
        }

        private string triggerUtc;

        public string TriggerUtc
        {
            get { return triggerUtc; }
            set
            {
                if (value == triggerUtc)
                    return;
                triggerUtc = value;
                OnPropertyChanged("TriggerUtc");
            }
        }

        private string reason;

        public string Reason
        {
            get { return reason; }
            set
            {
                if (value == reason)
                    return;
                reason = value;
                OnPropertyChanged("Reason");
            }
        }

        private string duration;

        public string Duration
        {
            get { return duration; }
            set
            {
                if (value == duration)
                    return;
                duration = value;
                OnPropertyChanged("Duration");
            }
        }

        public double? DurationValue => Duration != string.Empty ? (double?)Convert.ToDouble(Duration) : null;

        private AvailableTypes type;

        public AvailableTypes Type
        {
            get { return type; }
            set
            {
                if (value == type)
                    return;
                type = value;
                OnPropertyChanged("Type");
            }
        }

        public string DescriptionType
        {
            // The string value attached to Type through StringEnum is the key into
            // Constants.DescriptionTypes, so every type needs a matching entry there.
            get { return Constants.DescriptionTypes[StringEnum.GetStringValue(Type)]; }
        }

        private string terminal;

        public string Terminal
        {
            get { return terminal; }
            set
            {
                if (value == terminal)
                    return;
                terminal = value;
                OnPropertyChanged("Terminal");
            }
        }

        private DateTime insertDate;

        public DateTime InsertDate
        {
            get { return insertDate; }
            set
            {
                if (value == insertDate)
                    return;
                insertDate = value;
                OnPropertyChanged("InsertDate");
            }
        }

        private bool hasFault;

        public bool HasFault
        {
            get { return hasFault; }
            set
            {
                if (value == hasFault)
                    return;
                hasFault = value;
                OnPropertyChanged("HasFault");
            }
        }

        private bool sentFaultMail;

        public bool SentFaultMail
        {
            get { return sentFaultMail; }
            set
            {
                if (value == sentFaultMail)
                    return;
                sentFaultMail = value;
                OnPropertyChanged("SentFaultMail");
            }
        }

        private int equipmentId;

        public int EquipmentId
        {
            get { return equipmentId; }
            set
            {
                if (value == equipmentId)
                    return;
                equipmentId = value;
                OnPropertyChanged("EquipmentId");
            }
        }

        private bool localData;

        public bool LocalData
        {
            get { return localData; }
            set
            {
                if (value == localData)
                    return;
                localData = value;
                OnPropertyChanged("LocalData");
            }
        }

        private List<LocationFaultLine> locationFaultLineList;

        public List<LocationFaultLine> LocationFaultLineList
        {
            get { return locationFaultLineList; }
            set
            {
                if (value == locationFaultLineList)
                    return;
                locationFaultLineList = value;
                OnPropertyChanged("LocationFaultLineList");
            }
        }

        private List<FaultLocationResult> faultLocationResultItems;

        public List<FaultLocationResult> FaultLocationResultItems
        {
            get
            {
                // Created on first read and never null from the getter, so AddFaultLocationResult
                // works on a new object. Creating the list raises no notification.
                if (faultLocationResultItems == null)
                {
                    faultLocationResultItems = new List<FaultLocationResult>();
                }
                return faultLocationResultItems;
            }

            set
            {
                if (value == faultLocationResultItems)
                    return;
                faultLocationResultItems = value;
                OnPropertyChanged("FaultLocationResultItems");
            }
        }

        /// <summary>
        /// This public field is set independently of EquipmentId and EquipmentName, and nothing
        /// here keeps them in step.
        /// </summary>
        public Equipment.Equipment Equipment;
        private string equipmentName;

        public string EquipmentName
        {
            get { return equipmentName; }
            set
            {
                // Unlike the other setters, this one has no equality check, so assigning the same
                // name still raises PropertyChanged.
                equipmentName = value;
                OnPropertyChanged("EquipmentName");
            }
        }

        /// <summary>
        /// Fills a new file-system record through the reader and returns it whether or not the read
        /// succeeded. After a failure the caller gets whatever the reader had filled in so far.
        /// </summary>
        private IComtradeRecord ReadComtradeRecord(string fileName)
        {
            IComtradeRecord comtradeRecord = new FileSystemComtradeRecord();

            IFileReader comtradeFileReader = new ComtradeFileReader(comtradeRecord);

            try
            {
                comtradeFileReader.Read(fileName);
            }
            catch (Exception e)
            {
                // Only the reader's format exceptions are logged. Any other exception is also
                // caught, but without logging.
                if (e is ComtradeService.Exceptions.MalformedComnameException ||
                    e is ComtradeService.Exceptions.DataSamplesNotFoundException ||
                    e is ComtradeService.Exceptions.HeaderNotFoundException ||
                    e is ComtradeService.Exceptions.InformationNotFoundException ||
                    e is ComtradeService.Exceptions.ConfigurationNotFoundException)
                {
                    Logger.ErrorException($"Unable to read COMTRADE file: {fileName}", e);
                }
            }

            return comtradeRecord;
        }

        public override string ToString()
        {
            return string.Format("{0} , {1},{2} ,{3} ,{4} ,{5}", Name, Trigger, Reason, Duration, Type, Terminal);
        }

        /// <summary>
        /// Builds a WHERE fragment for category 1 to 5, in which the flags choose which stored type
        /// names are included. An unknown category, or category 1 or 2 with neither flag set,
        /// returns an empty string. The fragment has no surrounding parentheses, so a caller
        /// joining it with AND needs to add them.
        /// </summary>
        public string GetQueryWhereType(int type, bool optionA = false, bool optionB = false, bool optionC = false, bool optionD = false)
        {
            string query = string.Empty;
            var options = false;
            switch (type)
            {
                // LOWER makes the match ignore the case of stored types. For example, both flags
                // give "LOWER(type) = 'fault' OR LOWER(type) = 'faultcontinuous'".
                case Constants.TYPE_FAULT:
                    if (optionA)
                    {
                        query = "LOWER(type) = 'fault'";
                        options = true;
                    }

                    if (optionB)
                    {
                        if (options)
                        {
                            query += " OR ";
                        }

                        query += "LOWER(type) = 'faultcontinuous'";
                    }

                    break;

                case Constants.TYPE_DISTURBANCE:
                    if (optionA)
                    {
                        query = "LOWER(type) = 'disturbance'";
                        options = true;
                    }

                    if (optionB)
                    {
                        if (options)
                        {
                            query += " OR ";
                        }

                        query += "LOWER(type) = 'continuous'";
                    }
                    break;

                // This category ignores every flag and accepts either spelling of the
                // traveling-wave type.
                case Constants.TYPE_TRAVELING_WAVE:
                    query = "LOWER(type) = 'traveling_wave' or LOWER(type) = 'tw'";
                    break;

                case Constants.TYPE_STEADY_STATE:
                    if (optionA)
                    {
                        query += "LOWER(type) = 'avgs'";
                        options = true;
                    }

                    if (optionB)
                    {
                        if (options)
                        {
                            query += " OR ";
                        }

                        query += "LOWER(type) LIKE '%harm%'";
                        options = true;
                    }

                    if (optionC)
                    {
                        if (options)
                        {
                            query += " OR ";
                        }

                        query += "LOWER(type) = 'pst'";
                        options = true;
                    }

                    if (optionD)
                    {
                        if (options)
                        {
                            query += " OR ";
                        }

                        query += "LOWER(type) = 'plt'";
                        options = true;
                    }

                    // 'steadystate' is always appended. For example, optionA and optionC give
                    // "LOWER(type) = 'avgs' OR LOWER(type) = 'pst' OR  LOWER(type) =
                    // 'steadystate'", and no flags give just " LOWER(type) = 'steadystate'".
                    if (options)
                    {
                        query += " OR ";
                    }

                    query += " LOWER(type) = 'steadystate'";
                    break;

                case Constants.TYPE_SOE:
                    query = "LOWER(type) = 'soe'";
                    break;
            }
            return query;
        }

        public object Clone()
        {
            // The copy is shallow: lists and the Equipment reference are shared with the original.
            // The PropertyChanged delegate field is copied too, so the clone notifies the same
            // subscribers.
            return MemberwiseClone();
        }

        public void AddFaultLocationResult(FaultLocationResult faultLocationResult)
        {
            // This goes through the getter, so the list exists before the add. Adding raises no
            // PropertyChanged.
            FaultLocationResultItems.Add(faultLocationResult);
        }

        #region Implementation of INotifyPropertyChanged

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Implementation of INotifyPropertyChanged
    }
}
