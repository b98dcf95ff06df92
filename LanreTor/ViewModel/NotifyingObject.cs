/*
 * Implements INotifyPropertyChanged for the view models; NotifyPropertyChanged raises the event
 * with the given name and does nothing when no handler is subscribed.
 */
using System.ComponentModel;

namespace LanreTor.ViewModel
{
    public class NotifyingObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
