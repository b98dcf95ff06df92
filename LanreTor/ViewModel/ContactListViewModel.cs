namespace LanreTor.ViewModel
{
    using LanreTor.Domain.Model;
    using LanreTor.Domain.Repository;
    using WelreNix.Util.Properties;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Commands;


    /// <summary>
    /// ContactsViewModel
    /// </summary>
    /// <seealso cref="LanreTor.ViewModel.ControlViewModelBase" />
    internal class ContactListViewModel : ControlViewModelBase
    {
        #region Fields

        private ICommand command;
        private IContactInstallationRepository contactInstallationRepository;
        private readonly IContactRepository contactRepository;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ContactListViewModel"/> class.
        /// </summary>
        /// <param name="contactInstallationRepository">The contact installation repository.</param>
        /// <param name="contactRepository">The contact repository.</param>
        public ContactListViewModel(IContactInstallationRepository contactInstallationRepository, IContactRepository contactRepository)
        {
            this.contactInstallationRepository = contactInstallationRepository;
            this.contactRepository = contactRepository;
        }
        #endregion
        #region Properties
        /// <summary>
        ///  Gets a title for Contact List panel.
        /// </summary>
        public string Title
        {
            get { return Resources.Contacts; }
        }
        /// <summary>
        ///  Gets a label for Name.
        /// </summary>
        public string Name
        {
            get { return Resources.Name; }
        }

        /// <summary>
        ///  Gets a label for Telephone Number.
        /// </summary>
        public string TelephoneNumber
        {
            get { return Resources.Telephone_Number; }
        }

        /// <summary>
        ///  Gets a label for Email.
        /// </summary>
        public string Email
        {
            get { return Resources.E_mail; }
        }

        /// <summary>
        /// Gets the contact command, which reads the contact list.
        /// </summary>
        public ICommand ContactCommand
        {
            get
            {
                return command ?? (command = new RelayCommand(param =>
                {
                    contactRepository.GetList();
                }));
            }
        }

        /// <summary>
        /// Gets the contact list.
        /// </summary>
        public List<Contact> ContactList
        {
            get
            {
                return contactRepository.GetList();
            }
        }
        #endregion
    }
}
