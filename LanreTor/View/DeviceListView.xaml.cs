/*
 * Lists devices through a DeviceListViewModel and opens a modal DeviceView to add a device or edit
 * the selected one, reloading the list after each dialog closes. The view model is given the
 * equipment repository and the auto-polling manager, and it can close this window by raising
 * CloseRequested. Each DeviceView instead gets the other repositories, the equipment service and
 * the second polling manager held here. Removing a device is left entirely to the view model.
 */
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using LanreTor.ViewModel;
using WelreNix.Util.Properties;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace LanreTor.View
{
    /// <summary>
    /// Interaction logic for DeviceListView.xaml
    /// </summary>
    public partial class DeviceListView : Window
    {
        private readonly IEquipmentRepository equipmentRepository;
        private readonly IComtradeRepository comtradeRepository;
        private readonly IInstallationRepository installationRepository;
        private readonly IPowerlineRepository powerlineRepository;
        /// <summary>
        /// The auto-polling manager is only handed to the list view model, while the manager below
        /// is only passed on to each DeviceView.
        /// </summary>
        private readonly PoolManager autoPollingManager;
        private readonly PoolManager pollingManager;
        private readonly Domain.Service.Equipment equipmentService;
        private DeviceListViewModel deviceListViewModel;

        public DeviceListView(IEquipmentRepository equipmentRepository,
                              IComtradeRepository comtradeRepository,
                              IInstallationRepository installationRepository,
                              IPowerlineRepository powerlineRepository,
                              Domain.Service.Equipment equipmentService,
                              PoolManager autoPollingManager,
                              PoolManager pollingManager)
        {
            this.InitializeComponent();
            this.deviceListViewModel = new DeviceListViewModel(equipmentRepository, autoPollingManager);
            // Lets the view model close the window without holding a reference to it.
            this.deviceListViewModel.CloseRequested += (s, e) => this.Close();
            DataContext = this.deviceListViewModel;

            this.equipmentRepository = equipmentRepository;
            this.comtradeRepository = comtradeRepository;
            this.installationRepository = installationRepository;
            this.powerlineRepository = powerlineRepository;
            this.equipmentService = equipmentService;
            this.autoPollingManager = autoPollingManager;
            this.pollingManager = pollingManager;
        }

        private void NewClick(object sender, RoutedEventArgs e)
        {
            // The new Equipment is not stored yet; the DeviceView flag true marks it as an insert.
            Equipment equipment = new Equipment(this.comtradeRepository, this.installationRepository);
            DeviceView view = new DeviceView(this.equipmentRepository, this.installationRepository, this.comtradeRepository, this.powerlineRepository,
                                             equipment, this.equipmentService, true, this.pollingManager) { Owner = this };
            // ShowDialog blocks until the dialog closes, so the reload below sees whatever the
            // dialog saved; it runs whether or not anything was saved.
            view.ShowDialog();
            this.deviceListViewModel.LoadDeviceItems();
        }

        private void dataGridDevice_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click and the Edit button share the same path.
            this.Edit();
        }
        private void Edit(object sender, RoutedEventArgs e)
        {
            this.Edit();
        }
        private void Edit()
        {
            // SelectedIndex is -1 when no row is selected, in which case nothing happens.
            if (this.dataGridDevice.SelectedIndex > -1)
            {
                // Grid rows are DataRowView items whose "id" column holds an int; the cast throws
                // if the column holds another type.
                int id = (int)(this.dataGridDevice.SelectedItem as DataRowView).Row["id"];

                // The message only warns that linked transmission lines follow the change; editing
                // continues either way.
                if (this.powerlineRepository.EquipmentExists(id))
                {
                    this.deviceListViewModel.GetService<Services.IMessageBoxService>().ShowInfoMessage(
                        WelreNix.Util.Properties.Resources.There_is_some_transmission_line_related_with_this_device + "\n" 
                            + WelreNix.Util.Properties.Resources.If_this_device_is_updated_this_transmission_line_will_be_updated);
                }

                // The device is reloaded from the repository by id rather than built from the grid
                // row.
                Equipment equipment = this.equipmentRepository.Get(id);
                DeviceView view = new DeviceView(this.equipmentRepository, this.installationRepository, this.comtradeRepository, this.powerlineRepository,
                                                 equipment, this.equipmentService, false, this.pollingManager) { Owner = this };
                view.ShowDialog();
                this.deviceListViewModel.LoadDeviceItems();
            }
        }
        private void button_RemoveDevice_Click(object sender, RoutedEventArgs e)
        {
            this.deviceListViewModel.RemoveDevice();
        }
    }
}
