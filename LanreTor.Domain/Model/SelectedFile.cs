/*
 * Holds a chosen file's path and name for binding; the two values are set separately, and nothing
 * keeps them consistent with each other.
 */
using System.ComponentModel;

namespace LanreTor.Domain.Model
{
    public class SelectedFile : INotifyPropertyChanged
    {
        private string filePath;
        public string FilePath
        {
            get { return filePath; }
            set
            {
                // Unlike most other model classes, these setters raise PropertyChanged on every
                // assignment, even when the value is unchanged.
                filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        private string fileName;
        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        #region OnPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On property change.
        /// <remarks>
        /// everytime the object is manipulated.
        /// </remarks>
        /// </summary>
        /// <param name="propertyName">
        /// name of object manipulated.
        /// </param>
        private void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised until a handler subscribes.
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
