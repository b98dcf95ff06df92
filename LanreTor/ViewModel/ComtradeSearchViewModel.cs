namespace LanreTor.ViewModel
{
    using NLog;
    using LanreTor.Domain.Factory;
    using LanreTor.Domain.Model;
    using LanreTor.Domain.Model.Comtrade;
    using LanreTor.Domain.Model.Equipment;
    using LanreTor.Domain.Repository;
    using WelreNix.Util;
    using WelreNix.Util.Properties;
    using System;
    using System.Collections.Generic;
    using System.Linq;


    /// <summary>
    /// Class responsible for Comtrade search pane. 
    /// </summary>
    public class ComtradeSearchViewModel : ControlViewModelBase
    {
        #region Fields

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly PoolManager poolManager;
        private Comtrade comtrade;

        #region Fault options
        private bool faultOptionsVisible;
        private bool faultTriggerIsChecked;
        private bool faultContinuousIsChecked;
        #endregion

        #region Disturbance options
        private bool disturbanceOptionsVisible;
        private bool disturbanceTriggerIsChecked;
        private bool disturbanceContinuousIsChecked;
        #endregion

        #region Steady state option
        private bool steadyStateOptionsVisible;
        private bool steadyStateAverageSeriesIsChecked;
        private bool steadyStateHarmonicsIsChecked;
        private bool steadyStateFlickerPSTIsChecked;
        private bool steadyStateFlickerPLTIsChecked;
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ComtradeSearchViewModel"/> class.
        /// </summary>
        /// <param name="poolManager">The pool manager.</param>
        internal ComtradeSearchViewModel(PoolManager poolManager)
        {
            this.poolManager = poolManager;
            comtrade = new Comtrade();

            FaultTriggerIsChecked = true;
            FaultContinuousIsChecked = true;

            DisturbanceTriggerIsChecked = true;
            DisturbanceContinuousIsChecked = true;

            SteadyStateAverageSeriesIsChecked = true;
        }
        #endregion

        #region Properties
        /// <summary>
        ///  Gets a title for Records Search panel.
        /// </summary>
        public string Title
        {
            get { return Resources.Records_Search; }
        }

        /// <summary>
        ///  Gets a label for start date.
        /// </summary>
        public string StartDate
        {
            get { return Resources.Start_Date; }
        }

        /// <summary>
        ///  Gets a label for end date.
        /// </summary>
        public string EndDate
        {
            get { return Resources.End_Date; }
        }

        /// <summary>
        ///  Gets a label for cause.
        /// </summary>
        public string Cause
        {
            get { return Resources.Cause; }
        }

        /// <summary>
        ///  Gets a label for type.
        /// </summary>
        public string Type
        {
            get { return Resources.Type; }
        }

        /// <summary>
        ///  Gets a label for triggered.
        /// </summary>
        public string TriggerdLabel
        {
            get { return Resources.Triggerd; }
        }

        /// <summary>
        ///  Gets a label for continuous.
        /// </summary>
        public string ContinuousLabel
        {
            get { return Resources.Continuous; }
        }

        /// <summary>
        ///  Gets a label for average series (steady state).
        /// </summary>
        public string AverageSeriesLabel
        {
            get { return Resources.Average_series; }
        }

        /// <summary>
        ///  Gets a label for harmonics (steady state).
        /// </summary>
        public string HarmonicsLabel
        {
            get { return Resources.Harmonics; }
        }

        /// <summary>
        ///  Gets a label for flicker pst (steady state).
        /// </summary>
        public string FlickerPSTLabel
        {
            get { return Resources.Flicker_PST; }
        }

        /// <summary>
        ///  Gets a label for flicker plt (steady state).
        /// </summary>
        public string FlickerPLTLabel
        {
            get { return Resources.Flicker_PLT; }
        }

        /// <summary>
        ///  Gets a label for name.
        /// </summary>
        public string Name
        {
            get { return Resources.Name; }
        }

        /// <summary>
        ///  Gets a label for trigger local.
        /// </summary>
        public string TriggerLocal
        {
            get { return Resources.Trigger_Local; }
        }

        /// <summary>
        ///  Gets a label for trigger UTC.
        /// </summary>
        public string TriggerUTC
        {
            get { return Resources.Trigger_UTC; }
        }

        /// <summary>
        ///  Gets a label for duration.
        /// </summary>
        public string Duration
        {
            get { return Resources.Duration; }
        }

        /// <summary>
        ///  Gets a label for download date.
        /// </summary>
        public string DownloadDate
        {
            get { return Resources.Download_Date; }
        }

        /// <summary>
        ///  Gets a label for terminal.
        /// </summary>
        public string Terminal
        {
            get { return Resources.Terminal; }
        }

        /// <summary>
        ///  Gets a label for device.
        /// </summary>
        public string Device
        {
            get { return Resources.Device; }
        }

        /// <summary>
        ///  Gets a label for search.
        /// </summary>
        public string Search
        {
            get { return Resources.Search; }
        }

        /// <summary>
        ///  Gets a label for select all.
        /// </summary>
        public string SelectAll
        {
            get { return Resources.Select_All; }
        }

        /// <summary>
        ///  Gets a label for deselect all.
        /// </summary>
        public string DeselectAll
        {
            get { return Resources.Deselect_All; }
        }

        /// <summary>
        ///  Gets a label for delete.
        /// </summary>
        public string Delete
        {
            get { return Resources.Delete; }
        }

        /// <summary>
        /// Gets the equipment list.
        /// </summary>
        public List<Equipment> EquipmentList
        {
            get { return poolManager.EquipmentList; }
        }

        /// <summary>
        /// Gets the type item source.
        /// </summary>
        public Dictionary<int, string> TypeItemSource
        {
            get { return Constants.RecordsItemSource; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [fault options visible].
        /// </summary>
        public bool FaultOptionsVisible
        {
            get
            {
                return faultOptionsVisible;
            }
            set
            {
                faultOptionsVisible = value;
                if (faultOptionsVisible)
                {
                    DisturbanceOptionsVisible = false;
                    SteadyStateOptionsVisible = false;
                }

                OnPropertyChanged("FaultOptionsVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [disturbance options visible].
        /// </summary>
        public bool DisturbanceOptionsVisible
        {
            get
            {
                return disturbanceOptionsVisible;
            }
            set
            {
                disturbanceOptionsVisible = value;
                if (disturbanceOptionsVisible)
                {
                    FaultOptionsVisible = false;
                    SteadyStateOptionsVisible = false;
                }

                OnPropertyChanged("DisturbanceOptionsVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [steady state options visible].
        /// </summary>
        public bool SteadyStateOptionsVisible
        {
            get
            {
                return steadyStateOptionsVisible;
            }
            set
            {
                steadyStateOptionsVisible = value;
                if (steadyStateOptionsVisible)
                {
                    FaultOptionsVisible = false;
                    DisturbanceOptionsVisible = false;
                }

                OnPropertyChanged("SteadyStateOptionsVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [fault trigger is checked].
        /// </summary>
        public bool FaultTriggerIsChecked
        {
            get
            {
                return this.faultTriggerIsChecked;
            }
            set
            {
                this.faultTriggerIsChecked = value;
                OnPropertyChanged("FaultTriggerIsChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [fault continuous is checked].
        /// </summary>
        public bool FaultContinuousIsChecked
        {
            get
            {
                return this.faultContinuousIsChecked;
            }
            set
            {
                this.faultContinuousIsChecked = value;
                OnPropertyChanged("FaultContinuousIsChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [disturbance trigger is checked].
        /// </summary>
        public bool DisturbanceTriggerIsChecked
        {
            get
            {
                return this.disturbanceTriggerIsChecked;
            }
            set
            {
                this.disturbanceTriggerIsChecked = value;
                OnPropertyChanged("DisturbanceTriggerIsChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [disturbance continuous is checked].
        /// </summary>
        public bool DisturbanceContinuousIsChecked
        {
            get
            {
                return this.disturbanceContinuousIsChecked;
            }
            set
            {
                this.disturbanceContinuousIsChecked = value;
                OnPropertyChanged("DisturbanceContinuousIsChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [steady state average series is checked].
        /// </summary>
        public bool SteadyStateAverageSeriesIsChecked
        {
            get
            {
                return this.steadyStateAverageSeriesIsChecked;
            }
            set
            {
                this.steadyStateAverageSeriesIsChecked = value;
                OnPropertyChanged("SteadyStateAverageSeriesIsChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [steady state harmonics is checked].
        /// </summary>
        public bool SteadyStateHarmonicsIsChecked
        {
            get
            {
                return this.steadyStateHarmonicsIsChecked;
            }
            set
            {
                this.steadyStateHarmonicsIsChecked = value;
                OnPropertyChanged("SteadyStateHarmonicsIsChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [steady state flicker pstis checked].
        /// </summary>
        public bool SteadyStateFlickerPSTIsChecked
        {
            get
            {
                return this.steadyStateFlickerPSTIsChecked;
            }
            set
            {
                this.steadyStateFlickerPSTIsChecked = value;
                OnPropertyChanged("SteadyStateFlickerPSTIsChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [steady state flicker pltis checked].
        /// </summary>
        public bool SteadyStateFlickerPLTIsChecked
        {
            get
            {
                return this.steadyStateFlickerPLTIsChecked;
            }
            set
            {
                this.steadyStateFlickerPLTIsChecked = value;
                OnPropertyChanged("SteadyStateFlickerPLTIsChecked");
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets the SQL query.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="type">The record type.</param>
        /// <returns>
        /// The condition for the type column, otherwise an empty string.
        /// </returns>
        public string GetSQLQuery(string column, int type)
        {
            string result = string.Empty;
            if (column == "type")
            {
                switch (type)
                {
                    case (int)RecordType.Fault:
                        // Verify if the fault triggered/continuous radio buttons are selected. If not, use a
                        // condition that matches no record type.
                        if (FaultTriggerIsChecked || FaultContinuousIsChecked)
                        {
                            result = comtrade.GetQueryWhereType((int)RecordType.Fault, FaultTriggerIsChecked, FaultContinuousIsChecked, false, false);
                        }
                        else
                        {
                            result = " LOWER(type) = ''";
                        }

                        break;
                    case (int)RecordType.Disturbance:
                        // Verify if the disturbance triggered/continuous radio buttons are selected. If not, use a
                        // condition that matches no record type.
                        if (DisturbanceTriggerIsChecked || DisturbanceContinuousIsChecked)
                        {
                            result = comtrade.GetQueryWhereType((int)RecordType.Disturbance, DisturbanceTriggerIsChecked, DisturbanceContinuousIsChecked, false, false);
                        }
                        else
                        {
                            result = " LOWER(type) = ''";
                        }

                        break;
                    case (int)RecordType.TriggerContinuous:
                        result = comtrade.GetQueryWhereType((int)RecordType.TriggerContinuous, false, false, false, false);
                        break;
                    case (int)RecordType.SteadyState:
                        result = comtrade.GetQueryWhereType((int)RecordType.SteadyState, SteadyStateAverageSeriesIsChecked, SteadyStateHarmonicsIsChecked, SteadyStateFlickerPSTIsChecked, SteadyStateFlickerPLTIsChecked);
                        break;
                    case (int)RecordType.Synchrophasor:
                        result = comtrade.GetQueryWhereType((int)RecordType.Synchrophasor, false, false, false, false);
                        break;
                    default:
                        result = " LOWER(type) = ''";
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the equipment names of records.
        /// </summary>
        /// <param name="records">The records that will have the equipment name.</param>
        public void LoadEquipmentNames(List<Comtrade> records)
        {
            try
            {
                Dictionary<int, Equipment> equipmentDictionary = new Dictionary<int, Equipment>();
                foreach (Equipment eq in EquipmentList)
                {
                    equipmentDictionary[eq.Id] = eq;
                }

                foreach (Comtrade comtrade in records.ToList())
                {
                    comtrade.EquipmentName = equipmentDictionary[comtrade.EquipmentId].ToString();
                }
            }
            catch (Exception e)
            {
                logger.Error(string.Format("Unable loading equipment names of records. Reason: {0}", e.Message));
            }
        }
        #endregion
    }
}
