/*
 * Window that gathers record files for one device and passes them to
 * ImportComtradeRecordsViewModel for import. The constructor builds the view model from the
 * repositories, pool config and starting device, and makes it the data context. Each button
 * handler forwards to one view model method. The device combo box updates the view model's
 * selected device, and the owner can call HasImportedFile afterwards to learn whether anything was
 * imported.
 */
using Microsoft.Win32;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using LanreTor.ViewModel;
using WelreNix.Util.Properties;
using System.Windows;
using System.Windows.Controls;

namespace LanreTor.View
{
    /// <summary>
    /// Interaction logic for ImportComtradeRecordsView.xaml
    /// </summary>
    public partial class ImportComtradeRecordsView : Window
    {
        private ImportComtradeRecordsViewModel importComtradeRecordsViewModel;

        /// <summary>
        /// Gives false while the view model is absent and otherwise passes on the view model's
        /// flag, so it can still be read after the window has closed.
        /// </summary>
        public bool HasImportedFile()
        {
            return importComtradeRecordsViewModel != null && importComtradeRecordsViewModel.HasImportedFile;
        }

        public ImportComtradeRecordsView(IEquipmentRepository equipmentRepository, IComtradeRepository comtradeRepository,
            LanreTor.Domain.Service.Equipment equipmentService, EquipmentPoolManagerConfig equipmentPoolManagerConfig, Equipment equipment)
        {
            InitializeComponent();
            importComtradeRecordsViewModel = new ImportComtradeRecordsViewModel(
                equipmentRepository, comtradeRepository, equipmentPoolManagerConfig, equipment);
            DataContext = importComtradeRecordsViewModel;
        }

        private void button_Import_Click(object sender, RoutedEventArgs e)
        {
            importComtradeRecordsViewModel.ImportRecords();
            // The list is cleared only after ImportRecords returns, so the import works on the
            // full selection.
            importComtradeRecordsViewModel.ClearList();
        }

        private void button_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button_SelectFiles_Click(object sender, RoutedEventArgs e)
        {
            importComtradeRecordsViewModel.SelectFiles();
        }

        private void button_Remove_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, and nothing is removed then. Removal
            // goes by file path, not by position.
            if (dataGrid_SelectedFiles.SelectedIndex > -1)
            {
                var selecteFile = (SelectedFile)dataGrid_SelectedFiles.SelectedItem;
                importComtradeRecordsViewModel.RemoveFile(selecteFile.FilePath);
            }
        }

        private void button_ClearList_Click(object sender, RoutedEventArgs e)
        {
            importComtradeRecordsViewModel.ClearList();
        }

        private void comboBox_Devices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection (-1) is ignored, so the view model keeps the device chosen
            // before.
            if (comboBox_Devices.SelectedIndex > -1)
            {
                importComtradeRecordsViewModel.SelectedDevice = (Equipment)comboBox_Devices.SelectedValue;
            }
        }
    }
}
