/*
 * Supplies the installer main window with its localized texts and the check made when the window
 * closes. The title combines a resource format with the released software version, the uninstall
 * label switches between two resources by IsQuadeDex, and ProcessedText starts as the title and
 * notifies bindings when replaced.
 */
using System.Windows;

using WelreNix.Util;
using WelreNix.Util.Properties;
using Services;

namespace WelreNix.InstallerWizard.ViewModel
{
    public class MainWindowViewModel : ControlViewModelBase
    {
        private string processedText;
        public bool ProcessRunning { get; set; }
        private bool isQuadeDex = false;

        #region Propierties

        public string ProcessedText
        {
            get { return processedText; }
            set
            {
                if (processedText != value)
                {
                    processedText = value;
                    OnPropertyChanged("ProcessedText");
                }
            }
        }

        public string TitleWindow { get { return string.Format(Resources.Reason_DR_Manager_Installer, Utility.GetReleasedSoftwareVersion()); } }
        public string InstallDatabase { get { return Resources.Install_database; } }
        public string StartService { get { return Resources.Start_Service; } }
        public string StopService { get { return Resources.Stop_Service; } }
        public string LoadDatabaseData { get { return Resources.Load_Database_data; } }
        public string UpdateDatabaseData { get { return Resources.Update_Database_data; } }
        public string DropDatabaseData { get { return Resources.Drop_Database_data; } }

        public string InstallWelreNix { get { return Resources.Install_Reason_DR_Manager_; } }
        public string UninstallWelreNix { get { return isQuadeDex ? Resources.Uninstall_Reason_DR_Manager : Resources.Uninstall_RPV_Manager; } }
        public bool IsQuadeDex
        {
            get { return isQuadeDex; }
            // Raises the change for UninstallWelreNix rather than for this property, since that
            // label depends on the flag; it notifies even when the value is unchanged.
            set
            {
                isQuadeDex = value;
                OnPropertyChanged(nameof(UninstallWelreNix));
            }
        }

        #endregion

        public MainWindowViewModel()
        {
            // Sets the field directly, so no PropertyChanged is raised during construction.
            processedText = TitleWindow;
            ProcessRunning = false;
        }

        public bool ClosingWindow()
        {
            // Shows the message only while a process runs and returns that same flag, so true
            // means the user has been told.
            if (ProcessRunning)
                GetService<IMessageBoxService>().ShowInfoMessage(Resources.Unable_to_exit_There_are_some_process_in_running);

            return ProcessRunning;
        }
    }
}
