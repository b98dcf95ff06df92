/*
 * The main window. It is also the Windows Forms owner (IWin32Window) of the message boxes and the
 * folder dialog that MessageBoxService shows over it. Unless another instance runs (a mutex named
 * by the assembly's Guid), it builds what the program runs on (CompositionRoot) and shows the
 * devices with their status, the selected device's records and the downloads in progress, redrawn
 * whenever the pool manager asks; it opens every screen with what the screen needs, runs the
 * device jobs of MainWindowViewModel on background workers, and on closing, once confirmed, stops
 * polling, the device listener and the Modbus server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using LanreTor.ViewModel;
using NLog;
using Services;
using WelreNix.Util;
using Device = LanreTor.Domain.Model.Equipment.Equipment;
using Record = LanreTor.Domain.Model.Comtrade.Comtrade;

namespace LanreTor.View
{
    using Properties = WelreNix.Util.Properties;

    public partial class MainWindow : Window, System.Windows.Forms.IWin32Window
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static so it stays referenced for the life of the process; holding it marks this
        /// instance as the running one, and WindowClosing releases it.
        /// </summary>
        private static Mutex appMutex;
        /// <summary>
        /// Null when another instance was found; Started reports that, and the handlers rely on it
        /// being set, which holds because such a window is never shown.
        /// </summary>
        private readonly CompositionRoot root;
        private readonly MainWindowViewModel mainWindowViewModel;
        private readonly Utility utility = new Utility();
        /// <summary>
        /// The record dictionary now in the records grid; RefreshGrids compares it by reference
        /// with the selected device's current one to tell whether the pool manager replaced it.
        /// </summary>
        private Dictionary<string, List<Record>> shownRecords;
        private bool showingDiskUsageMessage;

        /// <summary>
        /// With another instance running, the constructor returns before InitializeComponent,
        /// leaving root null; App then shuts down instead of showing the window.
        /// </summary>
        public MainWindow()
        {
            if (HasAnotherInstance())
            {
                return;
            }

            InitializeComponent();
            root = new CompositionRoot();
            mainWindowViewModel = new MainWindowViewModel(root.PoolManager);
            DataContext = mainWindowViewModel;
            // The pool manager raises this on other threads, so the handler only queues work on
            // this window's dispatcher.
            root.PoolManager.PropertyChanged += PoolManagerPropertyChanged;
            ShowDevices();
        }

        /// <summary>
        /// False when another instance runs: this window then holds nothing and is not shown.
        /// </summary>
        public bool Started
        {
            get { return root != null; }
        }

        public IntPtr Handle
        {
            // While the window has no native handle yet, WindowInteropHelper returns IntPtr.Zero.
            get { return new WindowInteropHelper(this).Handle; }
        }

        private IMessageBoxService Messages
        {
            // Looked up on each use. The service must be registered before this window is built,
            // since HasAnotherInstance uses it first; App.OnStartup calls
            // ServiceInjector.InjectServices before creating the window.
            get { return ServiceContainer.Instance.GetService<IMessageBoxService>(); }
        }

        private Device SelectedDevice
        {
            get { return dataGridDevices.SelectedItem as Device; }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);

        private enum ShowWindowCommands
        {
            /// <summary>
            /// The Win32 SW_RESTORE value, which brings a minimized or maximized window back to its
            /// normal size and place.
            /// </summary>
            Restore = 9
        }

        private static void BringForward(Process process)
        {
            // Restored first so a minimized window is visible before it is given the foreground.
            ShowWindow(process.MainWindowHandle, ShowWindowCommands.Restore);
            SetForegroundWindow(process.MainWindowHandle);
        }

        /// <summary>
        /// Takes the mutex named by the assembly's Guid; when another instance holds it, tells so and
        /// brings that instance's window forward.
        /// </summary>
        private bool HasAnotherInstance()
        {
            string guid = ((GuidAttribute)Assembly.GetExecutingAssembly()
                .GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value;
            // The doubled braces are literal, giving "Global\{guid}"; the Global prefix shares the
            // name across all sessions on the machine, so an instance in another session is found
            // too.
            appMutex = new Mutex(false, string.Format("Global\\{{{0}}}", guid));
            var mutexSecurity = new MutexSecurity();
            // Grants Everyone full rights, so an instance run under another account can open and
            // wait on the same mutex.
            mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow));
            appMutex.SetAccessControl(mutexSecurity);

            try
            {
                // The mutex was created unowned, so ownership comes only from this wait; a wait
                // that times out after one second means another process holds it.
                if (!appMutex.WaitOne(1000, false))
                {
                    Messages.ShowInfoMessage(Properties.Resources.Reason_DR_Manager_is_already_running);
                    Process currentProcess = Process.GetCurrentProcess();
                    // The other instance is found by process name; if none is found only the
                    // message is shown, and true is still returned.
                    Process other = Process.GetProcessesByName(currentProcess.ProcessName).FirstOrDefault(process => process.Id != currentProcess.Id);
                    if (other != null)
                    {
                        BringForward(other);
                    }
                    return true;
                }
            }
            catch (AbandonedMutexException ex)
            {
                // The mutex is now held by this instance.
                logger.Error($"Error checking if it has another instance running. Reason: [{ex.Message}]");
            }

            // Also reached after an AbandonedMutexException, so the program then starts normally.
            return false;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Any answer but Ok cancels the close and leaves everything running.
            if (Messages.ShowConfirmationMessage(Properties.Resources.Do_you_really_want_to_close_the_application) != Services.MessageBoxResult.Ok)
            {
                e.Cancel = true;
                return;
            }

            // Unsubscribed first so no redraw is queued while the services stop.
            root.PoolManager.PropertyChanged -= PoolManagerPropertyChanged;
            root.PoolManager.StopManualDownload = true;
            root.Stop();
            // A mutex must be released by the thread that took it; the wait in the constructor and
            // this handler both run on the UI thread.
            appMutex.ReleaseMutex();
        }

        private void ExitClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The pool manager raises these on its timer and worker threads.
        /// </summary>
        private void PoolManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names are acted on; any other is ignored.
            if (e.PropertyName == "UpdateViewGrid")
            {
                Dispatcher.BeginInvoke(new Action(RefreshGrids));
            }
            else if (e.PropertyName == "ShowDiskUsageMessage")
            {
                Dispatcher.BeginInvoke(new Action(ShowDiskUsageMessage));
            }
        }

        /// <summary>
        /// Each blocked polling pass asks again; one message at a time is shown.
        /// </summary>
        private void ShowDiskUsageMessage()
        {
            if (!showingDiskUsageMessage)
            {
                showingDiskUsageMessage = true;
                Messages.ShowErrorMessage(Properties.Resources.You_have_reached_95_of_the_disk_usage_quota_As_a_safety_measure_the_comtrade_files_will_not_be_downloaded_To_continue_downloading_the_files_please_free_up_manually_the_disk_space);
                // The flag is cleared once ShowErrorMessage returns, so a request after the
                // message closes shows it again.
                showingDiskUsageMessage = false;
            }
        }

        /// <summary>
        /// Reloads the devices and their downloads, after the screens that change them.
        /// </summary>
        private void ShowDevices()
        {
            // UpdateLists runs first because the grids are then bound to the lists it leaves in
            // EquipmentList and DownloadList, which may be new objects.
            root.PoolManager.UpdateLists();
            dataGridDevices.ItemsSource = root.PoolManager.EquipmentList;
            dataGridDownloads.ItemsSource = root.PoolManager.DownloadList;
            menuItemAutoPolling.IsChecked = root.PoolManager.AutoPollingEnabled;
        }

        /// <summary>
        /// Applies the style selectors again to the devices, records and downloads, and shows the
        /// selected device's records anew when they were listed again.
        /// </summary>
        private void RefreshGrids()
        {
            dataGridDevices.Items.Refresh();
            // When the selected device still holds the shown dictionary, its rows are only
            // redrawn; a different dictionary is listed again from scratch.
            if (SelectedDevice != null && SelectedDevice.AvailableRecords != shownRecords)
            {
                ShowRecords();
            }
            else
            {
                dataGridRecords.Items.Refresh();
            }
            // Set again rather than refreshed, as DownloadList may now be a different list.
            dataGridDownloads.ItemsSource = root.PoolManager.DownloadList;
        }

        private void ShowRecords()
        {
            shownRecords = SelectedDevice?.AvailableRecords;
            // All lists of the dictionary are merged into one, null lists skipped, newest trigger
            // first; with no device selected ItemsSource becomes null and the grid is empty.
            dataGridRecords.ItemsSource = shownRecords?.Values.Where(records => records != null).SelectMany(records => records)
                .OrderByDescending(record => record.Trigger).ToList();
        }

        /// <summary>
        /// Reads again which of the shown records are stored, after records were imported or deleted.
        /// </summary>
        private void ReloadRecordsDownloadStatus()
        {
            if (shownRecords != null)
            {
                foreach (List<Record> records in shownRecords.Values.Where(records => records != null))
                {
                    // Updates the shown records in place for the selected device's Id, so the grid
                    // only needs redrawing.
                    root.ComtradeRepository.LoadRecordsDownloadStatus(records, SelectedDevice.Id);
                }
            }
            dataGridRecords.Items.Refresh();
        }

        private void DeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowRecords();
        }

        /// <summary>
        /// Runs work on a background worker with text in the status bar and the progress bar shown,
        /// then done, if any, on this thread.
        /// </summary>
        private void RunInBackground(string text, Action work, Action done = null)
        {
            mainWindowViewModel.StatusText = text;
            mainWindowViewModel.ProgressBarVisibility = true;
            var worker = new BackgroundWorker();
            // work runs on a thread pool thread and must not touch controls; done runs on the UI
            // thread because RunWorkerCompleted is raised on the thread that started the worker.
            worker.DoWork += (s, args) => work();
            worker.RunWorkerCompleted += (s, args) =>
            {
                // An exception from work is only logged; the status bar is reset and done still
                // runs.
                if (args.Error != null)
                {
                    logger.Error($"Error running '{text}'. Reason: [{args.Error.Message}]");
                }
                mainWindowViewModel.StatusText = mainWindowViewModel.LanreTor;
                mainWindowViewModel.ProgressBarVisibility = false;
                done?.Invoke();
            };
            worker.RunWorkerAsync();
        }

        private void ShowScreen(Window screen)
        {
            screen.Owner = this;
            // ShowDialog blocks until the screen closes, so the handlers that read a screen's
            // state after ShowScreen see its final state.
            screen.ShowDialog();
        }

        private void BackupDataClick(object sender, RoutedEventArgs e)
        {
            bool? result = mainWindowViewModel.SaveBackupFile();
            // A null result shows no message.
            if (result == true)
            {
                Messages.ShowInfoMessage(Properties.Resources.The_Backup_was_successful);
            }
            else if (result == false)
            {
                Messages.ShowErrorMessage(Properties.Resources.Unable_to_make_the_database_Backup);
            }
        }

        private void RestoreAllDataClick(object sender, RoutedEventArgs e)
        {
            ShowRestoreResult(mainWindowViewModel.RestoreAllData(), Properties.Resources.The_restore_of_all_the_backup_data_was_successful);
        }

        private void RestoreOnlySettingsClick(object sender, RoutedEventArgs e)
        {
            ShowRestoreResult(mainWindowViewModel.RestoreOnlySettings(), Properties.Resources.The_restore_of_the_settings_data_was_successful);
        }

        private void ShowRestoreResult(bool? result, string success)
        {
            if (result == true)
            {
                Messages.ShowInfoMessage(success);
                // The devices are reloaded after a successful restore, since the data behind them
                // changed.
                ShowDevices();
            }
            else if (result == false)
            {
                Messages.ShowErrorMessage(Properties.Resources.Unable_to_restore_the_backup_data_Please_check_the_log);
            }
        }

        private void ImportComtradeRecordsClick(object sender, RoutedEventArgs e)
        {
            // SelectedDevice may be null here; the import screen opens either way.
            var view = new ImportComtradeRecordsView(root.EquipmentRepository, root.ComtradeRepository, root.EquipmentService,
                root.PoolManager.EquipmentPoolManagerConfig, SelectedDevice);
            ShowScreen(view);
            if (view.HasImportedFile())
            {
                ReloadRecordsDownloadStatus();
            }
        }

        private void ExportSelectedFaultClick(object sender, RoutedEventArgs e)
        {
            // The selected record may be null; a false result from ExportFault is the only error
            // reported.
            if (!mainWindowViewModel.ExportFault(dataGridRecords.SelectedItem as Record, root.ComtradeRepository))
            {
                Messages.ShowErrorMessage(Properties.Resources.Unable_to_export_fault_information);
            }
        }

        /// <summary>
        /// Opens the selected device's record folder, or the records folder when none is selected.
        /// </summary>
        private void OpenComtradeFolderClick(object sender, RoutedEventArgs e)
        {
            string folder = root.PoolManager.EquipmentPoolManagerConfig.ComtradeDirectory;
            if (SelectedDevice != null)
            {
                // Narrows the folder to the selected device's own folder under the records folder.
                folder = Domain.Service.Comtrade.GetLocalEquipmentPath(SelectedDevice, folder);
            }

            if (Directory.Exists(folder))
            {
                // Process.Start with a folder path opens the folder in the Windows shell.
                Process.Start(folder);
            }
            else
            {
                mainWindowViewModel.StatusText = Properties.Resources.File_not_found;
            }
        }

        /// <summary>
        /// After the devices screen, the devices saved there are read again (DeviceViewModel lists
        /// them in ListOfChangedEquipments).
        /// </summary>
        private void DevicesClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new DeviceListView(root.EquipmentRepository, root.ComtradeRepository, root.InstallationRepository, root.PowerlineRepository,
                root.EquipmentService, root.PoolManager, root.PoolManager));
            ShowDevices();
            // Copied before Clear, so the background work filters on the ids as they were when the
            // screen closed.
            List<int> changed = root.PoolManager.ListOfChangedEquipments.ToList();
            root.PoolManager.ListOfChangedEquipments.Clear();
            if (changed.Any())
            {
                // Only devices whose Id is in the copied list are asked again, in the background.
                RunInBackground(Properties.Resources.Requesting_all_changed_devices, () => mainWindowViewModel.RefreshDevices(device => changed.Contains(device.Id)));
            }
        }

        private void InstallationsClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new InstallationListView(root.InstallationRepository, root.EquipmentRepository, root.ContactInstallationRepository));
        }

        private void TransmissionLinesClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new PowerlineListView(root.InstallationRepository, root.EquipmentRepository, root.PowerlineRepository,
                root.AdvancedPowerLineParametersRepository));
        }

        private void ContactsClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new ContactListView(root.ContactInstallationRepository, root.ContactRepository));
        }

        private void WarningsClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new WarningListView(root.InstallationRepository, root.ContactRepository, root.ContactInstallationRepository));
        }

        private void EmailClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new EmailView(root.MailConfigRepository));
        }

        private void PollingClick(object sender, RoutedEventArgs e)
        {
            var view = new PollingView(root.EquipmentPoolManagerConfigRepository);
            ShowScreen(view);
            // The new polling settings apply only after a restart; nothing here restarts polling.
            if (view.ConfigurationHasChanged())
            {
                Messages.ShowInfoMessage(Properties.Resources.You_have_changed_the_polling_configuration_please_restart_the_application);
            }
        }

        private void DatabaseClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new DatabaseConfigurationView());
        }

        private void BrowserClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new BrowserView());
        }

        private void PluginsManagementClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new PluginsManagementView());
        }

        private void AutoPollingClick(object sender, RoutedEventArgs e)
        {
            if (root.PoolManager.AutoPollingEnabled)
            {
                root.PoolManager.StopLoop(root.PoolManager.EquipmentList);
            }
            else
            {
                root.PoolManager.StartLoop();
            }
            // The check mark follows the pool manager's state rather than the click, so it shows
            // what polling actually does.
            menuItemAutoPolling.IsChecked = root.PoolManager.AutoPollingEnabled;
        }

        private void RefreshAllDevicesClick(object sender, RoutedEventArgs e)
        {
            RunInBackground(Properties.Resources.Requesting_all_devices, () => mainWindowViewModel.RefreshDevices(device => true));
        }

        /// <summary>
        /// The devices whose status is refreshed automatically.
        /// </summary>
        private void RefreshActivatedDevicesClick(object sender, RoutedEventArgs e)
        {
            RunInBackground(Properties.Resources.Requesting_all_devices, () => mainWindowViewModel.RefreshDevices(device => device.AutoRefreshEnabled));
        }

        private void AlarmsClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new AlarmsView(root.PoolManager, root.AlarmRepository));
        }

        private void RecordSearchClick(object sender, RoutedEventArgs e)
        {
            var view = new ComtradeSearchView(root.PoolManager, root.ComtradeRepository, root.EquipmentPoolManagerConfigRepository);
            ShowScreen(view);
            if (view.UpdateViewGrid)
            {
                ReloadRecordsDownloadStatus();
            }
        }

        private void RecordsHistoryClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new RecordsHistoryView(root.PoolManager, root.ComtradeRepository, root.EquipmentPoolManagerConfigRepository,
                root.FaultLocationRepository, root.FaultLocationAlgorithmRepository, root.PowerlineRepository));
        }

        private void RecordReportClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new ReportView(root.RecordReportCollection, root.PoolManager.EquipmentList));
        }

        private void TravelingWaveFaultLocationClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new ManualFaultLocationView(root.PowerlineRepository, root.FaultLocationRepository, root.FaultLocationAlgorithmRepository,
                root.ComtradeRepository, root.PoolManager.EquipmentPoolManagerConfig.ComtradeDirectory));
        }

        /// <summary>
        /// Opens the selected device's web pages in the browser chosen in BrowserView.
        /// </summary>
        private void AccessWebConfigurationClick(object sender, RoutedEventArgs e)
        {
            if (SelectedDevice == null)
            {
                Messages.ShowInfoMessage(Properties.Resources.No_RPV_selected_in_tree);
                return;
            }

            string browserPath = utility.GetBrowserPath(utility.ObtainDefaultBrowserId(utility.ObtainCompatibleBrowsers(), logger));
            // An empty path means no usable browser was found.
            if (browserPath == string.Empty)
            {
                Messages.ShowErrorMessage(Properties.Resources.The_executable_file_is_not_found);
                return;
            }
            // The device is reached over plain HTTP at its host name or address.
            Process.Start(browserPath, "http://" + SelectedDevice.HostOrIp);
        }

        private void GooseConfiguratorClick(object sender, RoutedEventArgs e)
        {
            string error = mainWindowViewModel.ExecuteGooseConfigurator();
            // The returned text says what happened: the resource string for an instance already
            // running brings that one forward, an empty string means the tool started, and any
            // other text is an error to show.
            if (error == Properties.Resources.Goose_Configurator_is_already_running)
            {
                Messages.ShowInfoMessage(error);
                BringForward(mainWindowViewModel.GetGooseConfiguratorProcess());
            }
            else if (error != string.Empty)
            {
                Messages.ShowErrorMessage(error);
            }
        }

        private void ConfigurationToolClick(object sender, RoutedEventArgs e)
        {
            string error = mainWindowViewModel.ExecuteConfTool();
            if (error != string.Empty)
            {
                Messages.ShowErrorMessage(error);
            }
        }

        private void AboutClick(object sender, RoutedEventArgs e)
        {
            ShowScreen(new AboutView());
        }

        private void LoadRemoteComtradeListClick(object sender, RoutedEventArgs e)
        {
            Device device = SelectedDevice;
            if (device == null)
            {
                Messages.ShowInfoMessage(Properties.Resources.No_RPV_selected_in_tree);
                return;
            }

            bool listed = false;
            // listed is written on the worker thread and read in done, which runs on the UI thread
            // after the work has finished.
            RunInBackground(Properties.Resources.Requesting_selected_device, () => listed = mainWindowViewModel.LoadRemoteRecords(root.EquipmentService, device), () =>
            {
                // Records are listed again even on failure, so the grid matches what the selected
                // device now holds.
                ShowRecords();
                if (!listed)
                {
                    mainWindowViewModel.StatusText = Properties.Resources.Error_Please_check_log;
                }
            });
        }

        private void GetAllClick(object sender, RoutedEventArgs e)
        {
            // Every record in the grid, which holds the records listed for the selected device.
            DownloadRecords(Properties.Resources.Downloading_all_comtrade_files, dataGridRecords.Items.Cast<Record>().ToList());
        }

        private void GetSelectedClick(object sender, RoutedEventArgs e)
        {
            DownloadRecords(Properties.Resources.Downloading_the_selected_comtrade_files, dataGridRecords.SelectedItems.Cast<Record>().ToList());
        }

        private void DownloadRecords(string text, List<Record> records)
        {
            // The device is read at click time, so changing the selection during the download does
            // not change which device is used.
            Device device = SelectedDevice;
            if (device == null)
            {
                Messages.ShowInfoMessage(Properties.Resources.No_RPV_selected_in_tree);
                return;
            }

            // RefreshGrids redraws the grids once the download work has ended.
            RunInBackground(text, () => mainWindowViewModel.DownloadRecords(root.EquipmentService, root.ServerModbusService, device, records), RefreshGrids);
        }

        private void StopManualDownloadClick(object sender, RoutedEventArgs e)
        {
            // Only sets the pool manager's flag, as WindowClosing also does; this handler does not
            // wait for a download to end.
            root.PoolManager.StopManualDownload = true;
        }
    }
}
