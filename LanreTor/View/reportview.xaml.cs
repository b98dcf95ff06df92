/*
 * Window for a record report that rebinds the pie chart's slices whenever the view model announces
 * a new RecordsReport.
 */
using LanreTor.Domain.Repository;
using System.Windows;
using System.ComponentModel;
using LanreTor.Domain.Model.Equipment;
using Binding = System.Windows.Data.Binding;
using System.Collections.Generic;

namespace LanreTor.View
{
    /// <summary>
    /// Interaction logic for ReportView.xaml
    /// </summary>
    public partial class ReportView : Window
    {
        ViewModel.ReportViewModel reportViewModel;
        public ReportView(IRecordReportCollection recordReportCollection, List<Equipment> equipments)
        {
            InitializeComponent();
            reportViewModel = new ViewModel.ReportViewModel(recordReportCollection, equipments);
            // Subscribes before setting DataContext, so no RecordsReport change is missed.
            reportViewModel.PropertyChanged += new PropertyChangedEventHandler(HandlePropertyChanged);
            this.DataContext = reportViewModel;
        }

        void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null && e.PropertyName == "RecordsReport")
            {
                // Source is a fixed object reference, not a path, so a fresh binding is needed for
                // each new report.
                Binding binding = new Binding();
                binding.Source = reportViewModel.RecordsReport;
                pieChartRecords.SetBinding(AmCharts.Windows.PieChart.SlicesSourceProperty, binding);
            }
        }
    }
}
