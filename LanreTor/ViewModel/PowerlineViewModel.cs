/*
 * Backs a form for adding or editing a transmission line between two installations. The
 * constructor either blanks the identifiers for a new line or copies every field of the given
 * Powerline into string and selection properties. Choosing an installation reloads that side's
 * device list from the equipment repository, and a device's position is located by index in that
 * same list. The view model listens to its own PropertyChanged event, so setting NumberOfSections
 * switches the section A and B inputs on or off.
 */
namespace LanreTor.ViewModel
{
    using LanreTor.Domain.Model;
    using System;
    using System.Collections.ObjectModel;
    using LanreTor.Domain.Model.Equipment;
    using System.Collections.Generic;
    using LanreTor.Domain.Repository;
    using WelreNix.Util.Properties;
    using System.ComponentModel;

    /// <summary>
    /// Class for ViewModel logic
    /// </summary>
    public class PowerlineViewModel : ControlViewModelBase
    {
        /// <summary>
        /// These are the property names raised for the section-related properties.
        /// HandlePropertyChanged compares against NUMBER_OF_SECTIONS_EVENT, so the name raised by
        /// the NumberOfSections setter and the name the handler checks must stay identical.
        /// </summary>
        private const string NUMBER_OF_SECTIONS_EVENT = "NumberOfSections";
        private const string SECTION_A_ENABLED_EVENT = "SectionAEnabled";
        private const string SECTION_B_ENABLED_EVENT = "SectionBEnabled";

        private readonly IInstallationRepository installationRepository;
        private readonly IEquipmentRepository equipmentRepository;
        /// <summary>
        /// The line being edited. It is only read in the constructor, and nothing in this class
        /// writes the edited text fields back into it.
        /// </summary>
        private readonly Powerline powerline;

        private ObservableCollection<Installation> installationACollection;
        private ObservableCollection<Installation> installationBCollection;
        private ObservableCollection<Equipment> selectedDevicesA;
        private ObservableCollection<Equipment> selectedDevicesB;
        private ObservableCollection<string> sectionsCollection;

        private string selectedInstallationA;
        private string selectedInstallationB;
        private string selectedDeviceA;
        private string selectedDeviceB;
        private string numberOfSections;

        /// <summary>
        /// Holds the zero-based position of the chosen device in its installation's device list.
        /// The value is -1 for a new line, and also when FindIndex finds no match.
        /// </summary>
        private int selectedIdDeviceA;
        private int selectedIdDeviceB;

        /// <summary>
        /// Numeric line values are held as text exactly as entered. No parsing or validation of
        /// them happens in this class.
        /// </summary>
        private string lengthText;
        private string lengthSectionAText;
        private string kSectionAText;
        private string lengthSectionBText;
        private string kSectionBText;
        private string thresholdText;
        private string terminalAText;
        private string terminalBText;
        private string currentCircuitNameAText;
        private string currentCircuitNameBText;
        private string lineNameText;
        private bool sectionAEnabled;
        private bool sectionBEnabled;
        private string idText;

        /// <summary>
        /// Localised captions for the form's labels, read from the resource file on every access.
        /// </summary>
        public string Title { get { return Resources.Transmission_Line; } }
        public string Installation { get { return Resources.Installation; } }
        public string DeviceA { get { return Resources.Device_A; } }
        public string DeviceB { get { return Resources.Device_B; } }
        public string K { get { return Resources.K; } }
        public string Lengthkm { get { return string.Format("{0} ({1})", Resources.Length, Resources.km); } }
        public string Sections { get { return Resources.Sections; } }
        public string SectionA { get { return Resources.Section_A; } }
        public string SectionB { get { return Resources.Section_B; } }
        public string Threshold { get { return Resources.Threshold; } }
        public string TerminalA { get { return Resources.Terminal_A; } }
        public string TerminalB { get { return Resources.Terminal_B; } }
        public string CurrentCircuitNameA { get { return Resources.Current_Circuit_A; } }
        public string CurrentCircuitNameB { get { return Resources.Current_Circuit_B; } }
        public string LineNameLabel { get { return Resources.Line_Name; } }
        public string IdLabel { get { return Resources.Id; } }
        public string TransmissionLine { get { return Resources.Transmission_Line; } }

        public ObservableCollection<Installation> InstallationACollection
        {
            get
            {
                // Every read queries the installation repository and builds a fresh collection, so
                // the list reflects the repository at the moment it is read.
                installationACollection = new ObservableCollection<Installation>(installationRepository.GetList());
                return installationACollection;
            }
            set
            {
                if (installationACollection != value)
                {
                    installationACollection = value;
                    OnPropertyChanged("InstallationACollection");
                }
            }
        }

        public ObservableCollection<Installation> InstallationBCollection
        {
            get
            {
                // Loaded the same way as side A, so both sides offer the full installation list.
                installationBCollection = new ObservableCollection<Installation>(installationRepository.GetList());
                return installationBCollection;
            }
            set
            {
                if (installationBCollection != value)
                {
                    installationBCollection = value;
                    OnPropertyChanged("InstallationBCollection");
                }
            }
        }

        public ObservableCollection<Equipment> SelectedDevicesA
        {
            get
            {
                return selectedDevicesA;
            }
            set
            {
                // A null value is ignored and the previous list stays. Any other value is copied
                // into a new collection before the change is raised.
                if (value != null)
                {
                    selectedDevicesA = new ObservableCollection<Equipment>(value);
                    OnPropertyChanged("SelectedDevicesA");
                }
            }
        }

        public ObservableCollection<Equipment> SelectedDevicesB
        {
            get
            {
                return selectedDevicesB;
            }
            set
            {
                if (value != null)
                {
                    selectedDevicesB = new ObservableCollection<Equipment>(value);
                    OnPropertyChanged("SelectedDevicesB");
                }
            }
        }

        public ObservableCollection<String> SectionsCollection
        {
            get
            {
                // Each read returns a fresh list holding exactly "1" and "2", which are the two
                // values EnableTransmissionLineSections acts on.
                sectionsCollection = new ObservableCollection<string>(new List<string>
                {
                    "1",
                    "2"
                });
                return sectionsCollection;
            }
            set
            {
                if (value != null)
                {
                    sectionsCollection = new ObservableCollection<string>(value);
                    OnPropertyChanged("SectionsCollection");
                }
            }
        }

        public int SelectedIdDeviceA
        {
            get { return selectedIdDeviceA; }

            set
            {
                selectedIdDeviceA = value;
                OnPropertyChanged("SelectedIdDeviceA");
            }
        }

        public int SelectedIdDeviceB
        {
            get { return selectedIdDeviceB; }

            set
            {
                selectedIdDeviceB = value;
                OnPropertyChanged("SelectedIdDeviceB");
            }
        }

        /// <summary>
        /// Assigning this drives the section inputs through HandlePropertyChanged. This class only
        /// ever assigns it "1" or "2".
        /// </summary>
        public string NumberOfSections
        {
            get
            {
                return numberOfSections;
            }
            set
            {
                numberOfSections = value;
                OnPropertyChanged(NUMBER_OF_SECTIONS_EVENT);
            }
        }

        public bool SectionAEnabled
        {
            get
            {
                return sectionAEnabled;
            }
            set
            {
                sectionAEnabled = value;
                OnPropertyChanged(SECTION_A_ENABLED_EVENT);
            }
        }

        public bool SectionBEnabled
        {
            get
            {
                return sectionBEnabled;
            }
            set
            {
                sectionBEnabled = value;
                OnPropertyChanged(SECTION_B_ENABLED_EVENT);
            }
        }

        public string SelectedInstallationA
        {
            get { return selectedInstallationA; }

            set
            {
                selectedInstallationA = value;
                // The device list for the named installation is reloaded on every assignment, even
                // when the name is unchanged, so SelectedDevicesA always belongs to
                // SelectedInstallationA.
                SelectedDevicesA = new ObservableCollection<Equipment>(
                    equipmentRepository.GetRPVListByInstallation(value));
                OnPropertyChanged("SelectedInstallationA");
            }
        }

        public string SelectedInstallationB
        {
            get { return selectedInstallationB; }

            set
            {
                // Reloads side B's device list in the same way.
                selectedInstallationB = value;
                SelectedDevicesB = new ObservableCollection<Equipment>(
                    equipmentRepository.GetRPVListByInstallation(value));
                OnPropertyChanged("SelectedInstallationB");
            }
        }

        public string SelectedDeviceA
        {
            get { return selectedDeviceA; }

            set
            {
                selectedDeviceA = value;
                OnPropertyChanged("SelectedDeviceA");
            }
        }

        public string SelectedDeviceB
        {
            get { return selectedDeviceB; }

            set
            {
                selectedDeviceB = value;
                OnPropertyChanged("SelectedDeviceB");
            }
        }

        public string LengthText
        {
            get
            {
                return lengthText;
            }

            set
            {
                lengthText = value;
                OnPropertyChanged("LengthText");
            }
        }

        public string LengthSectionA
        {
            get
            {
                return lengthSectionAText;
            }

            set
            {
                lengthSectionAText = value;
                OnPropertyChanged("LengthSectionA");
            }
        }

        public string KSectionA
        {
            get
            {
                return kSectionAText;
            }

            set
            {
                kSectionAText = value;
                OnPropertyChanged("KSectionA");
            }
        }

        public string LengthSectionB
        {
            get
            {
                return lengthSectionBText;
            }

            set
            {
                lengthSectionBText = value;
                OnPropertyChanged("LengthSectionB");
            }
        }

        public string KSectionB
        {
            get
            {
                return kSectionBText;
            }

            set
            {
                kSectionBText = value;
                OnPropertyChanged("KSectionB");
            }
        }

        public string ThresholdText
        {
            get
            {
                return thresholdText;
            }

            set
            {
                thresholdText = value;
                OnPropertyChanged("ThresholdText");
            }
        }

        public string TerminalAText
        {
            get
            {
                return terminalAText;
            }

            set
            {
                terminalAText = value;
                OnPropertyChanged("TerminalAText");
            }
        }

        public string TerminalBText
        {
            get
            {
                return terminalBText;
            }

            set
            {
                terminalBText = value;
                OnPropertyChanged("TerminalBText");
            }
        }

        public string CurrentCircuitNameAText
        {
            get
            {
                return currentCircuitNameAText;
            }

            set
            {
                currentCircuitNameAText = value;
                OnPropertyChanged("CurrentCircuitNameAText");
            }
        }

        public string CurrentCircuitNameBText
        {
            get
            {
                return currentCircuitNameBText;
            }

            set
            {
                currentCircuitNameBText = value;
                OnPropertyChanged("CurrentCircuitNameBText");
            }
        }

        public string LineNameText
        {
            get { return lineNameText; }

            set
            {
                lineNameText = value;
                OnPropertyChanged("LineNameText");
            }
        }

        public string IdText
        {
            get
            {
                return idText;
            }

            set
            {
                idText = value;
                OnPropertyChanged("IdText");
            }
        }

        public PowerlineViewModel(
            IInstallationRepository installationRepository,
            IEquipmentRepository equipmentRepository,
            Powerline powerline,
            bool insertOrEdit)
        {
            this.installationRepository = installationRepository;
            this.equipmentRepository = equipmentRepository;
            this.powerline = powerline;

            // The handler is attached before any property is assigned, so the NumberOfSections
            // assignment made in edit mode reaches it.
            this.PropertyChanged += this.HandlePropertyChanged;

            // When insertOrEdit is true, the line is new: the id is blank and both device
            // positions are -1. NumberOfSections is never set on this path, so both section flags
            // keep their default of false.
            if (insertOrEdit)
            {
                idText = string.Empty;
                SelectedIdDeviceB = -1;
                SelectedIdDeviceA = -1;
            }
            else
            {
                // idText is written to the field directly, so no change is raised for it.
                idText = powerline.Id.ToString();
                LineNameText = powerline.LineName;
                // The installations must be set before the device indexes below, because each
                // setter loads the device list that those positions refer to.
                SelectedInstallationA = powerline.InstallationA.Name;
                SelectedInstallationB = powerline.InstallationB.Name;
                SelectedDeviceA = powerline.EquipmentA.Name;
                SelectedDeviceB = powerline.EquipmentB.Name;
                // The index is searched in a fresh repository list for the same installation, so
                // it matches the loaded list only if the repository returns equipment in the same
                // order both times. For example, if EquipmentA has Id 7 and the list holds ids 3,
                // 7 and 9, the index is 1.
                SelectedIdDeviceA = equipmentRepository.GetRPVListByInstallation(SelectedInstallationA)
                    .FindIndex(o => o.Id == powerline.EquipmentA.Id);
                SelectedIdDeviceB = equipmentRepository.GetRPVListByInstallation(SelectedInstallationB)
                    .FindIndex(o => o.Id == powerline.EquipmentB.Id);
                LengthText = powerline.Length.ToString();
                LengthSectionA = powerline.LengthSectionA.ToString();
                KSectionA = powerline.KSectionA.ToString();
                LengthSectionB = powerline.LengthSectionB.ToString();
                KSectionB = powerline.KSectionB.ToString();
                ThresholdText = powerline.Threshold.ToString();
                // Only the third comma-separated field is shown, so "x,y,T1" gives "T1". The
                // stored terminal string needs at least three fields, otherwise the indexing
                // throws IndexOutOfRangeException.
                TerminalAText = powerline.TerminalA.Split(',')[2];
                TerminalBText = powerline.TerminalB.Split(',')[2];
                CurrentCircuitNameAText = powerline.CurrentCircuitNameA;
                CurrentCircuitNameBText = powerline.CurrentCircuitNameB;

                // The line counts as one section unless section B has a positive length:
                // LengthSectionB of 0 gives "1" and 3 gives "2". This assignment comes last and
                // triggers EnableTransmissionLineSections through the handler.
                NumberOfSections = "1";
                if (powerline.LengthSectionB > 0)
                {
                    NumberOfSections = "2";
                }
            }
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only NumberOfSections changes are acted on; all other property notifications are
            // passed over.
            if (e != null)
            {
                if (e.PropertyName == NUMBER_OF_SECTIONS_EVENT)
                {
                    EnableTransmissionLineSections();
                }
            }
        }

        private void EnableTransmissionLineSections()
        {
            // Both flags are cleared first, so any value other than "1" or "2", including null,
            // leaves both sections disabled. "1" enables only section A, while "2" enables A and
            // B.
            SectionAEnabled = false;
            SectionBEnabled = false;
            switch (NumberOfSections)
            {
                case "1":
                    SectionAEnabled = true;
                    break;
                case "2":
                    SectionAEnabled = true;
                    SectionBEnabled = true;
                    break;
            }
        }
    }
}
