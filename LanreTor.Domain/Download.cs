/*
 * The download progress of one device, shown in the main window's download grid: whether a
 * download runs, the record being fetched, how many records it has fetched and how many it has to
 * fetch. PoolManager resets it before each pass and counts each record stored.
 */
using System.ComponentModel;

namespace LanreTor.Domain
{
    public class Download : INotifyPropertyChanged
    {
        private bool downloading;
        private string fileName;
        private int downloadedFiles;
        private int totalFiles;

        public event PropertyChangedEventHandler PropertyChanged;

        public Model.Equipment.Equipment Equipment { get; set; }

        public bool Downloading
        {
            get { return downloading; }
            set
            {
                if (value == downloading)
                    return;
                downloading = value;
                OnPropertyChanged("Downloading");
            }
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                if (value == fileName)
                    return;
                fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public int DownloadedFiles
        {
            get { return downloadedFiles; }
            private set
            {
                if (value == downloadedFiles)
                    return;
                downloadedFiles = value;
                OnPropertyChanged("DownloadedFiles");
            }
        }

        public int TotalFiles
        {
            get { return totalFiles; }
            set
            {
                if (value == totalFiles)
                    return;
                totalFiles = value;
                OnPropertyChanged("TotalFiles");
            }
        }

        public void Reset()
        {
            FileName = string.Empty;
            DownloadedFiles = 0;
            TotalFiles = 0;
        }

        public void OneFileDownloaded()
        {
            DownloadedFiles++;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
