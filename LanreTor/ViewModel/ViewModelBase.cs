/*
 * Adds an OnPropertyChanged helper that forwards to the inherited NotifyPropertyChanged.
 */
namespace LanreTor.ViewModel
{
    public class ViewModelBase : NotifyingObject
    {
        protected void OnPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }
    }
}
