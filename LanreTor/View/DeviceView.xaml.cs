/*
 * Dialog that creates or edits one device through a DeviceViewModel, with the constructor flag
 * choosing between the two. The password box is copied into the view model's WebPassword by hand,
 * and only when the user saves or asks for device information. Add first checks the password, then
 * decides whether to accept a typed password, validates the name and saves; DialogResult true
 * closes the dialog on success. The view model asks for focus with string keys, which
 * OnFocusRequested maps to controls.
 */
using WelreNix.Util.Properties;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using LanreTor.ViewModel;
using System;
using System.Windows;

namespace LanreTor.View
{
    /// <summary>
    /// Interaction logic for DeviceView.xaml
    /// </summary>
    public partial class DeviceView : Window
    {
        private readonly DeviceViewModel deviceViewModel;
        private readonly bool insertNewDevice;
        private Equipment equipment;
        public bool HasChanged = false;

        public DeviceView(IEquipmentRepository equipmentRepository,
                          IInstallationRepository installationRepository,
                          IComtradeRepository comtradeRepository,
                          IPowerlineRepository powerlineRepository,
                          Equipment equipment,
                          Domain.Service.Equipment equipmentService,
                          bool insertNewDevice,
                          PoolManager poolManager)
        {
            this.InitializeComponent();
            this.deviceViewModel = new DeviceViewModel(equipmentRepository, installationRepository, comtradeRepository, powerlineRepository, equipment, equipmentService, poolManager);
            this.deviceViewModel.FocusRequested += OnFocusRequested;
            DataContext = this.deviceViewModel;

            this.textBoxHost.Focus();
            this.insertNewDevice = insertNewDevice;
            this.equipment = equipment;
            // The password box starts with the password the view model already holds.
            this.textBoxPassword.Password = this.deviceViewModel.WebPassword;

            // If it is a new device, set default values.
            if (insertNewDevice == true)
            {
                // A new device starts with blank web credentials and auto-polling enabled.
                equipment.WebUser = string.Empty;
                equipment.WebPassword = string.Empty;
                equipment.AutoPollingEnabled = true;
            }
            else
            {
                comboBoxInstallation.IsEnabled = false; // avoid changing the device's installation.
            }
        }


        private void Add(object sender, RoutedEventArgs e)
        {
            if (!this.ValidatePassword())
            {
                return;
            }
            
            // Three outcomes: true copies the typed password into the view model, false aborts the
            // save and refocuses the password box, null means the password is unchanged and saving
            // goes on without copying. For example, stored "a" and typed "b" asks the user, and
            // answering No gives false.
            bool? changePassword = false;

            // With no stored password the typed one is taken without asking, even if it is blank.
            if (string.IsNullOrWhiteSpace(this.deviceViewModel.WebPassword))
            {
                changePassword = true;
            }
            else if (this.deviceViewModel.WebPassword != this.textBoxPassword.Password)
            {
                Services.MessageBoxResult result = this.deviceViewModel.GetService<Services.IMessageBoxService>().ShowQuestionMessage(WelreNix.Util.Properties.Resources.Are_you_sure_you_want_to_change_the_Password, false);
                changePassword = (result == Services.MessageBoxResult.Yes);
            }
            else
            {
                changePassword = null;
            }
            
            if (changePassword == true)
            {
                this.deviceViewModel.WebPassword = this.textBoxPassword.Password;
            }
            else if (changePassword == false)
            {
                this.textBoxPassword.Focus();
                return;
            }
            
            // The name is read straight from the text box instead of from the view model.
            if (this.deviceViewModel.Validate(this.textBoxName.Text))
            {
                bool result = deviceViewModel.Add(insertNewDevice);
                if (result == true)
                {
                    // Setting DialogResult on a window opened with ShowDialog closes it and
                    // returns true to the caller.
                    this.DialogResult = true;
                }
                else
                {
                    // On a failed save Name and Location are cleared and the dialog stays open for
                    // another try.
                    deviceViewModel.Name = deviceViewModel.Location = string.Empty;
                }
            }
        }
        private void GetInfo(object sender, RoutedEventArgs e)
        {
            if (this.ValidatePassword())
            {
                // The typed password is applied before querying the device, without the
                // confirmation that Add asks for.
                this.deviceViewModel.WebPassword = this.textBoxPassword.Password;
                this.deviceViewModel.GetInformation(this.deviceViewModel.DeviceModel);
            }
        }
        
        private bool ValidatePassword()
        {
            // Only the "DR60" model needs a non-blank password; every other model passes this
            // check.
            if (this.deviceViewModel.DeviceModel == "DR60" && string.IsNullOrWhiteSpace(this.textBoxPassword.Password))
            {
                this.deviceViewModel.GetService<Services.IMessageBoxService>().ShowInfoMessage(string.Format(WelreNix.Util.Properties.Resources.Invalid_parameter_for_the_Password_field_Please_define_a_password));
                this.textBoxPassword.Focus();
                return false;
            }
            return true;
        }
        private void Cancel(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void OnFocusRequested(object sender, LanreTor.ViewModel.ParameterEventArgs e)
        {
            try
            {
                // Only the first parameter is used, and keys that match no case are ignored. An
                // empty or null parameter list throws and is shown as an error message.
                string param = e.Parameters[0].ToString();
                if (param == "HostOrIp")
                {
                    this.textBoxHost.Focus();
                }
                else if (param == "Installation")
                {
                    this.comboBoxInstallation.Focus();
                }
                else if (param == "Model")
                {
                    this.comboBoxModel.Focus();
                }
                else if (param == "Name")
                {
                    this.textBoxName.Focus();
                }
            }
            catch (Exception ex)
            {
                Services.ServiceContainer.Instance.GetService<Services.IMessageBoxService>().ShowErrorMessage(ex.Message);
            }
        }
    }
}
