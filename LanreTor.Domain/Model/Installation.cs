/*
 * Represents a substation installation with a name, its contacts and its equipment; the contacts
 * and equipment come from repositories keyed by Id.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;

namespace LanreTor.Domain.Model
{
    public class Installation : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private readonly IEquipmentRepository equipmentRepository;
        private readonly IContactInstallationRepository contactInstallationRepository;
        public int Id { get; set; }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Leaves both repositories null, so on an instance made this way, reading ContactList
        /// before assigning it, or reading EquipmentList at all, throws NullReferenceException.
        /// </summary>
        public Installation()
        {
        }

        public Installation(IEquipmentRepository equipmentRepository, IContactInstallationRepository contactInstallationRepository)
        {
            this.equipmentRepository = equipmentRepository;
            this.contactInstallationRepository = contactInstallationRepository;
        }

        public override string ToString()
        {
            // Returns Name so that lists show the installation's name; it is null while no name
            // has been set.
            return Name;
        }

        private List<Contact> contactList;
        public List<Contact> ContactList
        {
            // Falls back to a repository query by Id on every read while no list has been
            // assigned; the result is not stored.
            get { return contactList ?? contactInstallationRepository.GetContactListByInstallation(Id); }
            set
            {
                if (value != contactList)
                {
                    contactList = value;
                    OnPropertyChanged("ContactList");
                }
            }
        }

        public List<LanreTor.Domain.Model.Equipment.Equipment> EquipmentList
        {
            // Always queries by Id and has no setter or cache, so every read repeats the query.
            get { return equipmentRepository.GetListByInstallation(Id); }
        }

        
        
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
