/*
 * Models a transmission line joining two pieces of equipment, A and B, together with its total
 * length, per-section lengths and K values, threshold, terminal names and current circuit names.
 * Related objects are resolved on demand: EquipmentA and EquipmentB fall back to the equipment
 * repository by id, InstallationA and InstallationB follow that equipment's InstallationId, and
 * AdvancedParameters is looked up by this line's Id, each only while its backing field is null. Id
 * and the equipment ids must therefore be set before those getters are read, and the repositories
 * given to the constructor must be non-null for any fallback to work. Setters raise
 * PropertyChanged only when the value really changes.
 */
using System.ComponentModel;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;

namespace LanreTor.Domain.Model
{
    public class Powerline
    {
        /// <summary>
        /// Used only while the matching Equipment field is null; an Equipment object assigned later
        /// takes precedence over the id.
        /// </summary>
        private int equipmentAId;
        private int equipmentBId;
        private readonly IEquipmentRepository equipmentRepository;
        private readonly IInstallationRepository installationRepository;
        private readonly IAdvancedPowerLineParametersRepository advancedPowerLineParametersRepository;
        /// <summary>
        /// Hold only objects assigned through the setters; the getters never fill them, so
        /// repository results are not kept between reads.
        /// </summary>
        private LanreTor.Domain.Model.Equipment.Equipment equipmentA;
        private LanreTor.Domain.Model.Equipment.Equipment equipmentB;
        private Installation installationA;
        private Installation installationB;
        private string lineName;
        private decimal length;
        private decimal lengthSectionA;
        private decimal kSectionA;
        private decimal lengthSectionB;
        private decimal kSectionB;
        private decimal threshold;
        private string terminalA;
        private string terminalB;
        private string currentCircuitNameA;
        private string currentCircuitNameB;
        private AdvancedPowerLineParameters advancedParameters;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises no notification, and is the key AdvancedParameters uses for its lookup, so it
        /// must be set before that getter is read.
        /// </summary>
        public int Id { get; set; }

        public int EquipmentAId
        {
            get { return equipmentAId; }
            set
            {
                // Changing the id does not clear equipmentA, so once an Equipment object has been
                // assigned, later id changes no longer affect EquipmentA; EquipmentBId behaves the
                // same way.
                if (value != equipmentAId)
                {
                    equipmentAId = value;
                    OnPropertyChanged("EquipmentAId");
                }
            }
        }

        public int EquipmentBId
        {
            get { return equipmentBId; }
            set
            {
                if (value != equipmentBId)
                {
                    equipmentBId = value;
                    OnPropertyChanged("EquipmentBId");
                }
            }
        }
        
        /// <summary>
        /// Stores only the three repositories used by the fallback getters; ids and decimals start
        /// at 0 and names at null.
        /// </summary>
        public Powerline(IEquipmentRepository equipmentRepository, IInstallationRepository installationRepository, 
            IAdvancedPowerLineParametersRepository advancedPowerLineParametersRepository)
        {
            this.equipmentRepository = equipmentRepository;
            this.installationRepository = installationRepository;
            this.advancedPowerLineParametersRepository = advancedPowerLineParametersRepository;
        }

        public LanreTor.Domain.Model.Equipment.Equipment EquipmentA
        {
            // Without an assigned object, every read calls equipmentRepository.Get again, so
            // repeated reads repeat the lookup.
            get { return equipmentA ?? equipmentRepository.Get(equipmentAId); }
            set
            {
                // Compares against the field, not the getter's result: assigning the very object
                // the getter returned still counts as a change while the field is null.
                if (value != equipmentA)
                {
                    equipmentA = value;
                    OnPropertyChanged("EquipmentA");
                }
            }
        }

        public LanreTor.Domain.Model.Equipment.Equipment EquipmentB
        {
            get { return equipmentB ?? equipmentRepository.Get(equipmentBId); }
            set
            {
                if (value != equipmentB)
                {
                    equipmentB = value;
                    OnPropertyChanged("EquipmentB");
                }
            }
        }

        public Installation InstallationA
        {
            // With nothing assigned this chains two lookups: EquipmentA, itself possibly fetched
            // from the repository, supplies InstallationId, which installationRepository then
            // resolves. A null EquipmentA makes this throw NullReferenceException.
            get { return installationA ?? installationRepository.Get(EquipmentA.InstallationId); }
            set
            {
                if (value != installationA)
                {
                    installationA = value;
                    OnPropertyChanged("InstallationA");
                }
            }
        }

        public Installation InstallationB
        {
            // Same two-step chain for end B, going through EquipmentB.InstallationId.
            get { return installationB ?? installationRepository.Get(EquipmentB.InstallationId); }
            set
            {
                if (value != installationB)
                {
                    installationB = value;
                    OnPropertyChanged("InstallationB");
                }
            }
        }

        public string LineName
        {
            get { return lineName; }
            set
            {
                if (value != lineName)
                {
                    lineName = value;
                    OnPropertyChanged("LineName");
                }
            }
        }

        /// <summary>
        /// Nothing ties Length to LengthSectionA plus LengthSectionB, and no section value is
        /// checked against it; all values are stored exactly as given.
        /// </summary>
        public decimal Length
        {
            get { return length; }
            set
            {
                if (value != length)
                {
                    length = value;
                    OnPropertyChanged("Length");
                }
            }
        }

        public decimal LengthSectionA
        {
            get { return lengthSectionA; }
            set
            {
                if (value != lengthSectionA)
                {
                    lengthSectionA = value;
                    OnPropertyChanged("LengthSectionA");
                }
            }
        }

        public decimal KSectionA
        {
            get { return kSectionA; }
            set
            {
                if (value != kSectionA)
                {
                    kSectionA = value;
                    OnPropertyChanged("KSectionA");
                }
            }
        }

        public decimal LengthSectionB
        {
            get { return lengthSectionB; }
            set
            {
                if (value != lengthSectionB)
                {
                    lengthSectionB = value;
                    OnPropertyChanged("LengthSectionB");
                }
            }
        }

        public decimal KSectionB
        {
            get { return kSectionB; }
            set
            {
                if (value != kSectionB)
                {
                    kSectionB = value;
                    OnPropertyChanged("KSectionB");
                }
            }
        }

        /// <summary>
        /// Stored as given, with no range check; negative values are accepted.
        /// </summary>
        public decimal Threshold
        {
            get { return threshold; }
            set
            {
                if (value != threshold)
                {
                    threshold = value;
                    OnPropertyChanged("Threshold");
                }
            }
        }

        public string TerminalA
        {
            get { return terminalA; }
            set
            {
                if (value != terminalA)
                {
                    terminalA = value;
                    OnPropertyChanged("TerminalA");
                }
            }
        }

        public string TerminalB
        {
            get { return terminalB; }
            set
            {
                if (value != terminalB)
                {
                    terminalB = value;
                    OnPropertyChanged("TerminalB");
                }
            }
        }

        public string CurrentCircuitNameA
        {
            get { return currentCircuitNameA; }
            set
            {
                if (value != currentCircuitNameA)
                {
                    currentCircuitNameA = value;
                    OnPropertyChanged("CurrentCircuitNameA");
                }
            }
        }

        public string CurrentCircuitNameB
        {
            get { return currentCircuitNameB; }
            set
            {
                if (value != currentCircuitNameB)
                {
                    currentCircuitNameB = value;
                    OnPropertyChanged("CurrentCircuitNameB");
                }
            }
        }

        public AdvancedPowerLineParameters AdvancedParameters
        {
            // Looked up again by this line's Id on every read while no parameters object has been
            // assigned.
            get { return advancedParameters ?? advancedPowerLineParametersRepository.GetByPowerLineId(Id); }
            set
            {
                if (value != advancedParameters)
                {
                    advancedParameters = value;
                    OnPropertyChanged("AdvancedParameters");
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
