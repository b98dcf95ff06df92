/*
 * Implements INotifyPropertyChanged for the view models; OnPropertyChanged raises the event with
 * the given name and does nothing when no handler is subscribed.
 */
using System.ComponentModel;

namespace WelreNix.InstallerWizard.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
