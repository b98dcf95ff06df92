/*
 * Edits one fault recorder through bindable properties that are copied from the Equipment entity
 * at construction and written back when Add saves it. GetInformation queries the device at the
 * entered host on a BackgroundWorker while a modal loading dialog blocks the caller, then fills
 * Name, Location and Owner from the reply. Validate checks host, model, substation and name, and
 * reports only the first failure. Add re-reads the device when an edit changes its host, rejects
 * hosts already stored, creates or updates the row, and records the equipment Id in the pool
 * manager's changed list. oldHost keeps the host from construction so Add can detect that change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Services;
using NLog;
using WelreNix.Util.Properties;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using LanreTor.Domain.Service;
using LanreTor.Useful.Helpers;
using LanreTor.Useful.Network;
using LanreTor.Useful.Snmp;
using LanreTor.View;
using Equipment = LanreTor.Domain.Model.Equipment.Equipment;

namespace LanreTor.ViewModel
{
    /// <summary>
    /// Every property setter below raises a change notification only when the new value differs, so
    /// assigning the current value again is silent.
    /// </summary>
    internal class DeviceViewModel : ControlViewModelBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IEquipmentRepository equipmentRepository;
        private readonly IInstallationRepository installationRepository;
        private readonly IComtradeRepository comtradeRepository;
        private readonly IPowerlineRepository powerlineRepository;
        private readonly LanreTor.Domain.Service.Equipment equipmentService;
        private readonly PoolManager poolManager;

        /// <summary>
        /// Host as loaded at construction; Add compares it with the current host to decide whether
        /// an existing device has moved to a new address.
        /// </summary>
        private string oldHost;

        /// <summary>
        /// The entity being edited; Add copies the form into this same instance before creating or
        /// updating it.
        /// </summary>
        public Equipment Equipment;

        public string Title
        {
            get { return WelreNix.Util.Properties.Resources.Device; }
        }
        public string EquipmentLabel
        {
            get { return WelreNix.Util.Properties.Resources.Equipment; }
        }
        public string ModelLabel
        {
            get { return WelreNix.Util.Properties.Resources.Model; }
        }
        public string HostLabel
        {
            get { return WelreNix.Util.Properties.Resources.Host; }
        }
        public string UsernameLabel
        {
            get { return WelreNix.Util.Properties.Resources.Username; }
        }
        public string PasswordLabel
        {
            get { return WelreNix.Util.Properties.Resources.Password; }
        }
        public string InstallationLabel
        {
            get { return WelreNix.Util.Properties.Resources.Installation; }
        }
        public string NameLabel
        {
            get { return WelreNix.Util.Properties.Resources.Name; }
        }
        public string LocationLabel
        {
            get { return WelreNix.Util.Properties.Resources.Location; }
        }
        public string AutoPoolConfigLabel
        {
            get { return WelreNix.Util.Properties.Resources.Auto_Polling_Configuration; }
        }
        public string EnableAutoPolling
        {
            get { return WelreNix.Util.Properties.Resources.Enable_Auto_COMTRADE_Download; }
        }
        public string EnableAutoRefresh
        {
            get { return WelreNix.Util.Properties.Resources.Enable_Auto_Refreshing; }
        }
        public string GetInfo
        {
            get { return WelreNix.Util.Properties.Resources.Get_Info; }
        }
        /// <summary>
        /// Joins two resource texts with a newline so the tooltip shows one line per model.
        /// </summary>
        public string UserAndPasswordToolTip
        {
            get
            {
                return String.Format("{0}\n{1}", WelreNix.Util.Properties.Resources.Username_password_RPV_tooltip,
                                     WelreNix.Util.Properties.Resources.Username_password_DR60_tooltip);
            }
        }

        private string hostOrIp;
        public string HostOrIp
        {
            get { return hostOrIp; }
            set
            {
                if (hostOrIp != value)
                {
                    hostOrIp = value;
                    OnPropertyChanged("HostOrIp");
                }
            }
        }

        private string webUser;
        public string WebUser
        {
            get { return webUser; }
            set
            {
                if (webUser != value)
                {
                    webUser = value;
                    OnPropertyChanged("WebUser");
                }
            }
        }

        private string webPassword;
        public string WebPassword
        {
            get { return webPassword; }
            set
            {
                if (webPassword != value)
                {
                    webPassword = value;
                    OnPropertyChanged("WebPassword");
                }
            }
        }

        /// <summary>
        /// Backing field for AutoPollingEnabled.
        /// </summary>
        private bool autoPoolEnabled;
        public bool AutoPollingEnabled
        {
            get { return autoPoolEnabled; }
            set
            {
                if (autoPoolEnabled != value)
                {
                    autoPoolEnabled = value;
                    OnPropertyChanged("AutoPollingEnabled");
                }
            }
        }

        private bool autoRefreshEnabled;
        public bool AutoRefreshEnabled
        {
            get { return autoRefreshEnabled; }
            set
            {
                if (autoRefreshEnabled != value)
                {
                    autoRefreshEnabled = value;
                    OnPropertyChanged("AutoRefreshEnabled");
                }
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string location;
        public string Location
        {
            get { return location; }
            set
            {
                if (location != value)
                {
                    location = value;
                    OnPropertyChanged("Location");
                }
            }
        }

        /// <summary>
        /// Zero means no substation is selected, and Validate rejects that value.
        /// </summary>
        private int installationId;
        public int InstallationId
        {
            get { return installationId; }
            set
            {
                if (installationId != value)
                {
                    installationId = value;
                    OnPropertyChanged("InstallationId");
                }
            }
        }

        private string owner;
        public string Owner
        {
            get { return owner; }
            set
            {
                if (owner != value)
                {
                    owner = value;
                    OnPropertyChanged("Owner");
                }
            }
        }

        private string deviceModel;
        public string DeviceModel
        {
            get { return deviceModel; }
            // Besides notifying, switching to DR60 with a blank user fills in "cfg", which is one
            // of the UserNameItemSource choices. For example, RPV with an empty user changed to
            // DR60 sets WebUser to "cfg". Changing back to RPV keeps "cfg". UserNameVisible is
            // raised on every change because it is derived from the model.
            set
            {
                if (deviceModel != value)
                {
                    deviceModel = value;
                    OnPropertyChanged("DeviceModel");

                    if (deviceModel == "DR60" && string.IsNullOrWhiteSpace(WebUser))
                    {
                        WebUser = "cfg";
                    }
                    OnPropertyChanged("UserNameVisible");
                }
            }
        }

        /// <summary>
        /// Built fresh from the repository on every read, keyed by installation Id; Dictionary.Add
        /// throws if two installations share an Id.
        /// </summary>
        public Dictionary<int, string> InstallationItemSource
        {
            get
            {
                var source = new Dictionary<int, string>();
                foreach (var installation in installationRepository.GetList().ToList())
                {
                    source.Add(installation.Id, installation.Name);
                }
                return source;
            }
        }
        /// <summary>
        /// Fixed model choices, where key and displayed text are the same string.
        /// </summary>
        public Dictionary<string, string> ModelItemSource
        {
            get
            {
                return new Dictionary<string, string>
                    {
                        {"RPV", "RPV"},
                        {"DR60", "DR60"}
                    };
            }
        }
        /// <summary>
        /// Fixed user names offered for the DR60 model.
        /// </summary>
        public Dictionary<string, string> UserNameItemSource
        {
            get
            {
                return new Dictionary<string, string>
                    {
                        {"cfg", "cfg"},
                        {"adm", "adm"}
                    };
            }
        }
        /// <summary>
        /// True only while the model is exactly "DR60"; the comparison is case-sensitive.
        /// </summary>
        public bool UserNameVisible
        {
            get { return deviceModel == "DR60"; }
        }

        public DeviceViewModel(IEquipmentRepository equipmentRepository, IInstallationRepository installationRepository,
                               IComtradeRepository comtradeRepository, IPowerlineRepository powerlineRepository, Equipment equipment,
                               LanreTor.Domain.Service.Equipment equipmentService, PoolManager poolManager)
        {
            this.equipmentRepository = equipmentRepository;
            this.installationRepository = installationRepository;
            this.comtradeRepository = comtradeRepository;
            this.powerlineRepository = powerlineRepository;
            this.poolManager = poolManager;
            this.equipmentService = equipmentService;
            Equipment = equipment;

            // DeviceModel is assigned before WebUser here, so any "cfg" default from the DR60
            // setter is immediately replaced by the stored WebUser, even when that is null.
            GetFromEquipment(Equipment);

            // An Id of zero or less is treated as not yet saved, and such devices start with auto
            // polling on regardless of the entity's value.
            if (Equipment.Id <= 0) { AutoPollingEnabled = true; }
            oldHost = Equipment.HostOrIp;
        }

        private void GetFromEquipment(Equipment equipment)
        {
            HostOrIp = equipment.HostOrIp;
            DeviceModel = equipment.DeviceModel;
            WebUser = equipment.WebUser;
            WebPassword = equipment.WebPassword;
            AutoPollingEnabled = equipment.AutoPollingEnabled;
            AutoRefreshEnabled = equipment.AutoRefreshEnabled;
            Owner = equipment.Owner;
            Name = equipment.Name;
            Location = equipment.Location;
            InstallationId = equipment.InstallationId;
        }

        /// <summary>
        /// Null strings are stored as empty strings, except DeviceModel, which is copied as is.
        /// </summary>
        private void SetToEquipment(ref Equipment equipment)
        {
            equipment.HostOrIp = HostOrIp ?? string.Empty;
            equipment.DeviceModel = DeviceModel;
            equipment.WebUser = WebUser ?? string.Empty;
            equipment.WebPassword = WebPassword ?? string.Empty;
            equipment.AutoPollingEnabled = AutoPollingEnabled;
            equipment.AutoRefreshEnabled = AutoRefreshEnabled;
            equipment.Owner = Owner ?? string.Empty;
            equipment.Name = Name ?? string.Empty;
            equipment.Location = Location ?? string.Empty;
            equipment.InstallationId = InstallationId;
        }

        /// <summary>
        /// Returns true when the device was saved. It returns false when the host is already in
        /// use, or when any step throws; the exception is only logged. insertNewDevice selects
        /// Create over Update and also turns on the duplicate-host check.
        /// </summary>
        internal bool Add(bool insertNewDevice)
        {
            try
            {

                var isUpdateIp = !insertNewDevice && oldHost != hostOrIp;
                if (isUpdateIp)
                {
                    // Re-reads the device from the new address before saving, which may replace
                    // Name, Location and Owner. GetInformation rethrows its errors, so a failure
                    // here ends in the catch below and returns false.
                    GetInformation(DeviceModel);
                }

                //equipment already registered and is a new inserting or ip has change and exists in database
                if (equipmentRepository.EquipmentExistsByIp(HostOrIp) && (insertNewDevice | isUpdateIp))
                {
                    // The lookup blocks inserts and address changes only, so saving an edit whose
                    // host is unchanged never matches the device's own stored row.
                    this.GetService<IMessageBoxService>().ShowInfoMessage(string.Format(WelreNix.Util.Properties.Resources.There_already_exists_equipment_with_this_IP_address_or_name, HostOrIp, Name));
                    return false;
                }

                // From here on the entity holds the form values, even if a later repository call
                // fails.
                SetToEquipment(ref Equipment);

                if (isUpdateIp)
                {
                    // Only after an address change is the updated entity passed to the power-line
                    // service, once the new host has been copied in.
                    PowerLineService.CheckAndUpdateTransmissionLine(powerlineRepository, Equipment);
                }

                // Called after the copy, so it runs on the values about to be saved.
                Equipment.SetConfiguration();

                if (insertNewDevice)
                {
                    equipmentRepository.Create(Equipment);
                }
                else
                {
                    equipmentRepository.Update(Equipment);
                }

                // The contains check keeps each Id in the changed list at most once, however often
                // the device is saved.
                if (!poolManager.ListOfChangedEquipments.Contains(Equipment.Id))
                {
                    poolManager.ListOfChangedEquipments.Add(Equipment.Id);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Error adding new device. Reason: {0}", ex.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing when the host is empty. An address that fails the IP check shows a message
        /// and returns without any network call. Otherwise the call returns only after the worker's
        /// completion handler has updated the fields and closed the dialog.
        /// </summary>
        internal void GetInformation(string equipmentType)
        {
            ModalLoading modalLoading;

            try
            {
                if (!String.IsNullOrEmpty(HostOrIp))
                {
                    if (!EmailAndIpValidator.IsIpAllowed(HostOrIp.Trim()))
                    {
                        this.GetService<IMessageBoxService>().ShowInfoMessage(WelreNix.Util.Properties.Resources.Host_field_requires_a_correct_IP_address);
                        Logger.Debug("Invalid paramater for host field.");
                        return;
                    }

                    // DoWork runs on a thread-pool thread, and RunWorkerCompleted is raised back
                    // on the thread that started the worker, so the property updates in the
                    // handlers happen on the UI thread.
                    var backgroundWorker = new BackgroundWorker();
                    //Se for RT
                    if (equipmentType.ToUpper() == "RT")
                    {
                        // The comparison upper-cases the model text, so "rt" also takes this
                        // branch.
                        modalLoading = new ModalLoading("Get RT information");

                        var snmp = new Snmp { Host = HostOrIp, ObjectID = "1.3.6.1.2.1.1" };

                        // The SNMP call's boolean result is passed to the completion handler as
                        // args.Result.
                        backgroundWorker.DoWork += (s, args) => { args.Result = snmp.GetSnmp(); };
                        backgroundWorker.RunWorkerCompleted += (s, args) =>
                        {

                            if ((bool)args.Result)
                            {
                                // Only the first returned value is inspected. Text containing
                                // "RT420" names the device RT420, text containing "nios2" names it
                                // RT430, and anything else clears the name.
                                if (snmp.ValueList[0].IndexOf("RT420", StringComparison.Ordinal) > -1)
                                {
                                    Name = "RT420";
                                }
                                else if (snmp.ValueList[0].IndexOf("nios2", StringComparison.Ordinal) > -1)
                                {
                                    Name = "RT430";
                                }
                                else
                                {
                                    Name = string.Empty;
                                }

                                var networkScan = new NetworkScan();
                                // Location is filled with the MAC address found for the host in
                                // the ARP table, not a place description.
                                Location = networkScan.GetMACAddressFromARP(HostOrIp);
                            }
                            else
                            {
                                Name = string.Empty;
                                Location = string.Empty;
                                Logger.Debug("Error! Please check log.");
                            }
                            // Closing the dialog ends the ShowDialog call below, which lets
                            // GetInformation return.
                            modalLoading.Close();
                        };
                        backgroundWorker.RunWorkerAsync();
                        modalLoading.ShowDialog();
                    }
                    else
                    {
                        modalLoading = new ModalLoading(WelreNix.Util.Properties.Resources.Get_Device_information);

                        // A temporary entity carries the form's host and credentials, so the
                        // edited Equipment stays unchanged until Add copies the form into it.
                        var equipment = new Equipment(comtradeRepository, installationRepository)
                            {
                                HostOrIp = HostOrIp,
                                WebUser = WebUser,
                                WebPassword = WebPassword,
                            };

                        equipment.SetConfiguration();
                        equipment.DeviceModel = DeviceModel;

                        // The service's reply is treated as a string; null or empty means the
                        // query failed.
                        backgroundWorker.DoWork += (s, args) => { args.Result = equipmentService.GetEquipmentInfo(equipment); };
                        backgroundWorker.RunWorkerCompleted += (s, args) =>
                           {
                               var equipmentInfo = (string)args.Result;

                               if (!string.IsNullOrEmpty(equipmentInfo))
                               {
                                   // Location and Owner are copied only when the reply parses into
                                   // the temporary entity; a failed parse leaves them as they
                                   // were.
                                   if (equipmentService.UpdateEquipmentInfo(equipment, equipmentInfo))
                                   {
                                       Location = equipment.Location;
                                       Owner = equipment.Owner;
                                   }
                               }
                               else
                               {
                                   Location = string.Empty;
                                   Owner = string.Empty;
                                   Logger.Info(String.Format("Error getting {0} information. Location and Owner were setted to empty.", DeviceModel));
                               }
                               // Name is always taken from the temporary entity, whether the query
                               // succeeded or not.
                               Name = equipment.Name;
                               modalLoading.Close();
                           };
                        backgroundWorker.RunWorkerAsync();
                        modalLoading.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Error getting information. Reason: {0}", ex.Message));
                // Rethrows after logging, so callers such as Add see the failure.
                throw;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure. Each failure is thrown with
        /// Data["ParameterName"] naming the field, and the catch turns that into a message plus a
        /// focus request. For example, an empty host and no model reports only the host error and
        /// focuses "HostOrIp". The name is checked through the nameText argument, not the Name
        /// property.
        /// </summary>
        public bool Validate(string nameText)
        {
            try
            {
                // The host is trimmed only for this check; HostOrIp itself keeps any surrounding
                // spaces.
                if (string.IsNullOrEmpty(HostOrIp) || !EmailAndIpValidator.IsIpAllowed(HostOrIp.Trim()))
                {
                    throw new Exception(WelreNix.Util.Properties.Resources.Invalid_parameter_for_the_Host_field_Please_define_a_IP_address_for_the_host_field) { Data = { { @"ParameterName", @"HostOrIp" } } };
                }
                if (DeviceModel == null)
                {
                    throw new Exception(WelreNix.Util.Properties.Resources.Invalid_parameter_for_the_Model_field_Please_define_model) { Data = { { @"ParameterName", @"Model" } } };
                }
                if (InstallationId == 0)
                {
                    throw new Exception(WelreNix.Util.Properties.Resources.Invalid_parameter_for_the_Installation_field_Please_define_substation) { Data = { { @"ParameterName", @"Installation" } } };
                }
                if (string.IsNullOrEmpty(nameText))
                {
                    throw new Exception(WelreNix.Util.Properties.Resources.Invalid_parameter_for_the_Name_field_Please_get_information_from_equipment) { Data = { { @"ParameterName", @"Name" } } };
                }

            }
            catch (Exception ex)
            {
                this.GetService<IMessageBoxService>().ShowInfoMessage(ex.Message);

                // Exceptions without a ParameterName entry still show their message but request no
                // focus change.
                if (ex.Data.Contains("ParameterName"))
                {
                    RaiseSetFocusRequested(ex.Data["ParameterName"].ToString());
                }

                return false;
            }

            return true;
        }
    }
}
