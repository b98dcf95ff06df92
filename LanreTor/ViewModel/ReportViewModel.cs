/*
 * Lists recorded events for one device within a chosen date range. The constructor sets the range
 * to the month ending now. The lazily created GenerateReportCommand calls GenerateReport, which
 * asks the report collection for matching records and publishes them through RecordsReport.
 * RecordsReport is the only property that raises a change notification.
 */
namespace LanreTor.ViewModel
{
    using LanreTor.Domain.Model;
    using LanreTor.Domain.Model.Equipment;
    using LanreTor.Domain.Repository;
    using WelreNix.Util.Properties;
    using Commands;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    /// <summary>
    /// Class ModelView for Report datatemplate
    /// </summary>
    public class ReportViewModel : ControlViewModelBase
    {
        public const string RECORDS_REPORT_EVENT = "RecordsReport";

        private IRecordReportCollection recordReportCollection;
        private DateTime? selectedStartDateTime;
        private DateTime? selectedEndDateTime;
        private List<Equipment> equipments;
        private Equipment selectedEquipment;
        private ObservableCollection<RecordReport> recordsReport;
        private ICommand generateReportCommand;

        public string Title { get { return Resources.Records_Report; } }
        public string Start { get { return Resources.Start_Date; } }
        public string End { get { return Resources.End_Date; } }
        public string Equipment { get { return Resources.Equipment; } }

        /// <summary>
        /// The date and equipment setters raise no change notification, so values changed from code
        /// after binding are not pushed to the view.
        /// </summary>
        public DateTime? SelectedStartDateTime
        {
            get
            {
                return selectedStartDateTime;
            }
            set
            {
                selectedStartDateTime = value;
            }
        }

        public DateTime? SelectedEndDateTime
        {
            get
            {
                return selectedEndDateTime;
            }
            set
            {
                selectedEndDateTime = value;
            }
        }

        public List<Equipment> Equipments
        {
            get
            {
                return equipments;
            }
            set
            {
                equipments = value;
            }
        }

        public Equipment SelectedEquipment
        {
            get
            {
                return selectedEquipment;
            }
            set
            {
                selectedEquipment = value;
            }
        }

        public ObservableCollection<RecordReport> RecordsReport
        {
            get
            {
                return recordsReport;
            }
            set 
            { 
                recordsReport = value;
                OnPropertyChanged(RECORDS_REPORT_EVENT);
            }
        }

        public ICommand GenerateReportCommand
        {
            get
            {
                // The command is created on first read and reused afterwards; the command
                // parameter is ignored.
                return generateReportCommand ?? 
                    (generateReportCommand = new RelayCommand(
                        param => GenerateReport()));
            }
        }

        // Resources
        public string Report { get { return Resources.Report; } }
        public ReportViewModel(IRecordReportCollection recordReportCollection, List<Equipment> equipments)
        {
            this.recordReportCollection = recordReportCollection;
            Equipments = equipments;
            // The range runs from the same moment one month earlier up to now. DateTime.Now is
            // read twice, so the two ends can differ by a few ticks beyond the month.
            SelectedEndDateTime = DateTime.Now;
            SelectedStartDateTime = DateTime.Now.AddMonths(-1);
        }

        private void GenerateReport()
        {
            if ((SelectedStartDateTime != null) && (SelectedEndDateTime != null))
            {
                // The end must be strictly after the start. Equal or reversed dates fall through
                // to the empty result below.
                if ((SelectedEndDateTime.Value - SelectedStartDateTime.Value).TotalSeconds > 0)
                {
                    // When no equipment is selected, 0 is passed as the equipment id.
                    int idEquipment = SelectedEquipment != null ? SelectedEquipment.Id : 0;
                    RecordsReport = recordReportCollection.ObtainRecordsTypeInTimeRange(
                            SelectedStartDateTime.Value,
                            SelectedEndDateTime.Value,
                            idEquipment);
                    return;
                }
            }
            // A missing or invalid range replaces the list with an empty collection instead of
            // keeping the previous report on screen.
            RecordsReport = new ObservableCollection<RecordReport>();
        }
    }
}
