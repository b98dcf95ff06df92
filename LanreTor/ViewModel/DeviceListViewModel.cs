/*
 * Shows the equipment list as a DataTable and deletes the selected device after the user confirms.
 * Selecting a row toggles RemoveDeviceEnabled, which the remove command's predicate reads. A
 * delete pauses the shared auto-polling loop when that equipment is polled, deletes through the
 * repository and drops the id from the manager's changed-equipment list. It then restarts the
 * loop, reports the outcome and reloads the table.
 */
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using WelreNix.Util.Properties;
using Services;
using Commands;
using System;
using System.Data;
using System.Windows.Input;

namespace LanreTor.ViewModel
{
    public class DeviceListViewModel
        :ControlViewModelBase
    {
        //  Atributes
        private readonly IEquipmentRepository equipmentRepository;
        private readonly PoolManager autoPollingManager;

        //  Properties
        public string Title =>  Resources.Devices;

        public string Installation =>  Resources.Installation;

        public string Name =>  Resources.Name;

        public string Ip =>  Resources.Ip;

        public string Location =>  Resources.Location;

        public string Model =>  Resources.Model;



        private DataTable deviceItems;
        /// <summary>
        /// Replacing the table raises change notification so bindings refresh.
        /// </summary>
        public DataTable DeviceItems
        {
            get { return deviceItems; }
            set
            {
                deviceItems = value;
                OnPropertyChanged("DeviceItems");
            }
        }

        private DataRowView selectedDeviceItem;
        public DataRowView SelectedDeviceItem
        {
            get { return selectedDeviceItem; }
            set
            {
                selectedDeviceItem = value;
                OnPropertyChanged("SelectedDeviceItem");

                // To enable or disable selected buttons
                RemoveDeviceEnabled = value != null;
            }
        }

        private bool removeDeviceEnabled;
        public bool RemoveDeviceEnabled
        {
            get { return removeDeviceEnabled; }
            set
            {
                removeDeviceEnabled = value;
                OnPropertyChanged("RemoveDeviceEnabled");
            }
        }

        //  Constructor
        public DeviceListViewModel(IEquipmentRepository equipmentRepository, PoolManager autoPollingManager)
        {
            this.equipmentRepository = equipmentRepository;
            this.autoPollingManager = autoPollingManager;
            // The table is loaded during construction, so the repository must be usable before
            // this view model is created.
            LoadDeviceItems();
        }

        //  Metodos
        public void LoadDeviceItems()
        {
            DeviceItems = equipmentRepository.GetDataTableEquipmentAndInstallation();
        }

        /// <summary>
        /// Asks for confirmation first; any answer other than Yes leaves everything unchanged.
        /// </summary>
        public void RemoveDevice()
        {
            string msg = $"{Resources.The_associated_items_will_be_removed}\n{Resources.Are_you_sure_you_want_to_delete_this_item}";
            MessageBoxResult result = GetService<IMessageBoxService>().ShowQuestionMessage(msg, false);

            if (result == MessageBoxResult.Yes)
            {
                Boolean deleteFailed = false;
                Boolean wasRunning = false;

                //  First delete the device and related elements

                try
                {
                    // A missing selection, an id column that is not an int, or a lookup that
                    // throws fails here and is caught below as a failed delete.
                    int selectedId = (int)SelectedDeviceItem.Row["id"];

                    Equipment equipment = equipmentRepository.Get(selectedId);

                    // The loop is stopped only when polling is on both globally and for this
                    // equipment; otherwise the delete runs without touching the loop.
                    if (autoPollingManager.AutoPollingEnabled && equipment.AutoPollingEnabled)
                    {
                        autoPollingManager.StopLoop(autoPollingManager.EquipmentList);
                        wasRunning = true;
                    }

                    equipmentRepository.Delete(equipment);

                    // Runs only after a successful delete, since a throwing Delete skips straight
                    // to the catch.
                    if (autoPollingManager.ListOfChangedEquipments.Contains(selectedId))
                    {
                        autoPollingManager.ListOfChangedEquipments.Remove(selectedId);
                    }
                }
                catch
                {
                    deleteFailed = true;
                }

                // The loop is restarted even if the delete failed after it was stopped, so a
                // failed delete does not leave polling stopped.
                if (wasRunning)
                {
                    _ = autoPollingManager.EquipmentList;
                    autoPollingManager.StartLoop();
                }



                //  Message result for the user

                if (deleteFailed)
                {
                    GetService<IMessageBoxService>().ShowInfoMessage(Resources.Unable_to_delete_the_device_Please_check_the_log_messages_file);
                }
                else
                {
                    GetService<IMessageBoxService>().ShowInfoMessage(Resources.The_device_and_its_associated_items_were_successfully_removed);
                }

                // The table is reloaded on success and failure alike, so the grid shows what the
                // repository now holds.
                LoadDeviceItems();




            }
        }



        private ICommand removeDeviceCommand;
        /// <summary>
        /// Built once on first access and cached; its can-execute check mirrors
        /// RemoveDeviceEnabled, so the button follows the selection.
        /// </summary>
        public ICommand RemoveDeviceCommand
        {
            get
            {
                return removeDeviceCommand ??
                    (removeDeviceCommand = new RelayCommand(new Action<object>((param) =>
                     {
                         RemoveDevice();
                     }), new Predicate<object>((param) =>
                     {
                         return RemoveDeviceEnabled;
                     })));
            }
        }

        protected override void CloseClick()
        {
            RaiseCloseRequested(false);
        }
    }

}
