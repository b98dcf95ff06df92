/*
 * Exposes the installations from the repository as an observable collection for a list view,
 * loading them lazily on first read.
 */
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using WelreNix.Util.Properties;
using System.Collections.ObjectModel;

namespace LanreTor.ViewModel
{
    internal class InstallationListViewModel
        :ControlViewModelBase
    {
        //  Attributes
        private readonly IInstallationRepository installationRepository;

        //  Properties
        public string Title =>  Resources.Installations;

        public string Name =>  Resources.Name;

        private ObservableCollection<Installation> installationCollection;
        /// <summary>
        /// The lazy first read raises no change notification, since the binding that reads it
        /// receives the result directly.
        /// </summary>
        public ObservableCollection<Installation> InstallationCollection
        {
            get
            {
                // Read from the repository once; a collection assigned later is the one shown.
                if (installationCollection == null)
                    installationCollection = new ObservableCollection<Installation> 
                        (installationRepository.GetList());
                return installationCollection;

            }
            set
            {
                // A null assignment is ignored and the current list is kept. Any other collection
                // is copied into a new ObservableCollection, so later edits to the passed-in
                // instance are not shown.
                if (value != null)
                {
                    installationCollection = new ObservableCollection<Installation>(value);
                    OnPropertyChanged("InstallationCollection");
                }               
            }
        }

        //  Constructor
        public InstallationListViewModel(IInstallationRepository installationRepository)
        {
            this.installationRepository = installationRepository;
        }

    }
}
