/*
 * Code-behind for an installer wizard window that installs and starts a PostgreSQL service, loads,
 * updates or drops the application database, and installs or uninstalls the manager program. The
 * constructor lets only one elevated instance run, then probes the system state on a
 * BackgroundWorker. Every button handler follows the same pattern: disable buttons and show
 * progress, do the slow work in DoWork, and return a List<bool> whose indexes the
 * RunWorkerCompleted handler reads back into shared fields. The handler then calls
 * VerifyDatabaseInstalled, VerifyDatabaseTables and VerifyManager, which rebuild every button,
 * image and text from those fields, so the fields must be updated before those calls. External
 * commands run hidden through ExecuteCommandInDos, which returns the child's standard error text.
 */
using NLog;
using Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WelreNix.InstallerWizard.ViewModel;
using WelreNix.Util;

namespace WelreNix.InstallerWizard.View
{
    using Properties = WelreNix.Util.Properties;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// True when the application database exists. The completed handlers set it from the
        /// worker's result list, and VerifyDatabaseTables and VerifyManager read it.
        /// </summary>
        private bool checkData = false;

        /// <summary>
        /// True only when the database's data version equals the entry for the current build in
        /// Constants.CompatibleVersions and CheckTablesDB also passes. Together with checkData it
        /// decides whether the manager can be installed.
        /// </summary>
        private bool checkTables = false;

        /// <summary>
        /// Shared failure flag that each completed handler copies from its result list, shows a
        /// message for, and then resets to false. The DoWork lambdas declare their own local error,
        /// so this field is written only inside the completed handlers.
        /// </summary>
        private bool error = false;

        /// <summary>
        /// Running state of the PostgreSQL service from the last probe. VerifyDatabaseInstalled
        /// branches on it, and the Load, Update, Start and Stop buttons depend on it.
        /// </summary>
        private bool checkIfDatabaseServiceIsRunning = false;

        /// <summary>
        /// Refreshed through CheckService at the start of both VerifyDatabaseTables and
        /// VerifyDatabaseInstalled, so it is current whenever buttons are recomputed.
        /// </summary>
        private bool checkIfDatabaseServiceExists = false;

        /// <summary>
        /// Last data version read from the database. It is compared with the
        /// Constants.CompatibleVersions entries keyed by string.Empty and by the build version. It
        /// is written from worker threads as well as from the UI thread.
        /// </summary>
        private int databaseDataVersion = 0;

        /// <summary>
        /// Registry-style lookup of installed programs on the local machine. It also supplies
        /// CheckTablesDB and the uninstall command strings.
        /// </summary>
        private readonly VerifyInstalledPrograms verifyInstalledPrograms;

        /// <summary>
        /// Bound as DataContext. ProcessRunning and ProcessedText are set both from DoWork lambdas
        /// and from completed handlers.
        /// </summary>
        private readonly MainWindowViewModel mainWindowViewModel;

        /// <summary>
        /// Instance helper for service control and database queries. Static Utility members handle
        /// files, extraction and versions.
        /// </summary>
        private Utility utility;

        /// <summary>
        /// Named mutex that allows only one wizard per machine. It is static so it stays referenced
        /// for the life of the process.
        /// </summary>
        private static Mutex AppMutex;

        /// <summary>
        /// The setup command joins this value directly to contentDir with no separator, so the path
        /// depends on this value ending in a directory separator.
        /// </summary>
        private readonly string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Together with setupExe, this names the bundled installer at
        /// &lt;baseDirectory&gt;content\setup.exe.
        /// </summary>
        private readonly string contentDir = "content";

        private readonly string setupExe = "setup.exe";

        /// <summary>
        /// Both loggers are created for the same class name, so they write to the same NLog logger
        /// and the code uses them interchangeably.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Counts WaitMutex calls. ReleaseMutex releases only while this is above zero, so it never
        /// releases a mutex that was never waited on.
        /// </summary>
        private static int MutexCount = 0;

        public MainWindow()
        {
            // Created before the checks below because both early exits show their message through
            // the view model's IMessageBoxService.
            mainWindowViewModel = new MainWindowViewModel();

            // When the mutex is held elsewhere, HasAnotherInstance has already shown a message and
            // brought the other window forward. This window closes before InitializeComponent, so
            // no controls are built.
            if (HasAnotherInstance())
            {
                Close();
                return;
            }

            // The wizard continues only if the current token is in the built-in Administrators
            // role. Otherwise it tells the user and closes, again before any controls exist.
            if (!IsAdministrator())
            {
                mainWindowViewModel.GetService<IMessageBoxService>().ShowInfoMessage(Properties.Resources.Please_run_this_application_as_administrator);
                Close();
                return;
            }

            InitializeComponent();

            DataContext = mainWindowViewModel;

            // Every later installed-program and table check goes through this instance, bound to
            // localhost.
            verifyInstalledPrograms = new VerifyInstalledPrograms("localhost");

            utility = new Utility();

            // The startup probe queries services and the database off the UI thread, so the window
            // stays responsive while the progress bar runs.
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            // All action buttons stay disabled until the probe completes. The Verify methods then
            // enable only the ones that fit the detected state.
            progressBar.Visibility = Visibility.Visible;

            /// Disable buttons
            button_LoadDatabase.IsEnabled = false;

            button_UninstallWelreNix.IsEnabled = false;

            button_DropDatabase.IsEnabled = false;

            button_InstallDatabase.IsEnabled = false;

            button_InstallWelreNix.IsEnabled = false;

            backgroundWorker.DoWork += (s, args) =>
            {
                // Marks an operation as in progress. The completed handler clears it after button
                // states are final.
                mainWindowViewModel.ProcessRunning = true;

                mainWindowViewModel.ProcessedText = Properties.Resources.Reading_system_configuration;

                // This field is written directly on the worker thread, unlike the other results,
                // which travel back through args.Result.
                checkIfDatabaseServiceExists = utility.CheckService("postgresql-9.3");

                bool running = utility.IsRunning("postgresql-9.3");

                bool checkIfCopsshExists = verifyInstalledPrograms.IsInstalled("Copssh", "");

                bool existDB = false;

                bool okDB = false;

                // This local shadows the field. The field is set only in the completed handler,
                // from index 4 of the result list.
                bool error = false;

                try
                {
                    // The database is queried only when the service is running. Otherwise existDB
                    // and okDB stay false, and the UI later asks for the service to be started.
                    if (running)
                    {
                        existDB = utility.CheckIfDatabaseExists();

                        if (existDB)
                        {
                            databaseDataVersion = utility.GetDatabaseVersion();

                            // Example: if the build maps to version 5 and the database reports 5,
                            // CheckTablesDB decides the result. If the database reports 4, the &&
                            // short-circuits, okDB is false, and CheckTablesDB is never called.
                            okDB = Constants.CompatibleVersions[Utility.GetBuildVersion()] == databaseDataVersion && verifyInstalledPrograms.CheckTablesDB();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged. The flags gathered before the exception are
                    // still returned, and error marks the probe as incomplete.
                    Logger.Error($"Error checking database. Reason: [{ex.Message}]");

                    error = true;
                }

                // The index order is fixed: 0 running, 1 installed-program check, 2 database
                // exists, 3 data compatible, 4 error. The completed handler reads indexes 0, 2, 3
                // and 4 by position.
                args.Result = new List<bool>() { running, checkIfCopsshExists, existDB, okDB, error };
            };

            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                mainWindowViewModel.ProcessedText = string.Empty;

                // Indexes here must match the order in which DoWork built the list.
                List<bool> values = (List<bool>)args.Result;

                checkIfDatabaseServiceIsRunning = values[0];

                checkData = values[2];

                checkTables = values[3];

                error = values[4];

                // On failure the status text shows that configuration could not be read, and the
                // field is reset so the next operation starts clean.
                if (values == null || error)
                {
                    /// Unable to verify system configuration
                    mainWindowViewModel.ProcessedText = Properties.Resources.Unable_to_read_system_configuration;

                    error = false;
                }

                // When the service is running, VerifyDatabaseInstalled already calls
                // VerifyDatabaseTables itself. The explicit call below therefore covers only the
                // not-running case.
                VerifyDatabaseInstalled();

                if (!checkIfDatabaseServiceIsRunning)
                {
                    VerifyDatabaseTables();
                }

                // Runs last because it reads checkData and checkTables, and it overrides the
                // manager buttons that the database checks may have changed.
                VerifyManager();

                // Progress is hidden and ProcessRunning cleared only after every button has its
                // final state.
                progressBar.Visibility = Visibility.Hidden;

                mainWindowViewModel.ProcessRunning = false;
            };

            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Implements IWin32Window so this WPF window can own WinForms dialogs. WindowInteropHelper
        /// returns IntPtr.Zero until the window has a native handle.
        /// </summary>
        public IntPtr Handle { get { return new System.Windows.Interop.WindowInteropHelper(this).Handle; } }

        /// <summary>
        /// Brings the already-running instance's window to the front after ShowWindow has restored
        /// it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Used with Restore so a minimized window of the other instance is shown again before it
        /// is focused.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);

        /// <summary>
        /// Values are the Win32 SW_ show commands of the same names, passed straight to ShowWindow.
        /// </summary>
        private enum ShowWindowCommands
        {
            Normal = 1,
            ShowNoActivate = 4,
            Restore = 9
        }

        /// <summary>
        /// Returns true when another wizard already holds the mutex. Before returning, it shows a
        /// message and restores and focuses the first other process with the same name. If the
        /// previous owner exited without releasing, WaitOne throws AbandonedMutexException but this
        /// thread now owns the mutex, so the exception is only logged and false lets this instance
        /// continue.
        /// </summary>
        private bool HasAnotherInstance()
        {
            // Requires the assembly to carry a GuidAttribute. With none, GetValue(0) throws before
            // any mutex exists.
            string guid = ((GuidAttribute)Assembly.GetExecutingAssembly()
                .GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value.ToString();

            // For a GUID value g this yields Global\{g}; the doubled braces are string.Format
            // escapes for literal braces. The Global\ prefix makes the name visible across all
            // sessions, not just the current one.
            string mutexId = string.Format("Global\\{{{0}}}", guid);

            // Created without ownership; ownership comes only from the wait in WaitMutex.
            AppMutex = new Mutex(false, mutexId);

            // The world SID (Everyone) gets full control, so a wizard running under another
            // account can still open and wait on the same mutex.
            SecurityIdentifier identifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            MutexAccessRule mutexAccessRule = new MutexAccessRule(identifier, MutexRights.FullControl, AccessControlType.Allow);

            MutexSecurity mutexSecurity = new MutexSecurity();

            mutexSecurity.AddAccessRule(mutexAccessRule);

            AppMutex.SetAccessControl(mutexSecurity);

            try
            {
                if (!WaitMutex())
                {
                    mainWindowViewModel.GetService<IMessageBoxService>().ShowInfoMessage(Properties.Resources.Reason_DR_Manager_Installer_Wizard_is_already_running);

                    Process currentProcess = Process.GetCurrentProcess();

                    // Processes are matched by executable name. The first one with a different Id
                    // is restored and focused, and the loop stops there.
                    foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
                    {
                        if (process.Id != currentProcess.Id)
                        {
                            ShowWindow(process.MainWindowHandle, ShowWindowCommands.Restore);
                            SetForegroundWindow(process.MainWindowHandle);
                            break;
                        }
                    }

                    return true;
                }
            }
            catch (AbandonedMutexException ex)
            {
                logger.Error($"Error checking if it has another instance running. Reason: [{ex.Message}]");
            }

            return false;
        }

        private static bool IsAdministrator()
        {
            // Checks the current token. Under UAC, an administrator account that is not running
            // elevated is not in this role, so the wizard must be started elevated.
            return (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
        }

        private static bool WaitMutex()
        {
            MutexCount++;

            // Waits at most one second. A false result means another process still owns the mutex.
            // MutexCount is incremented whether or not the wait succeeds.
            return AppMutex.WaitOne(1000, false);
        }

        private static void ReleaseMutex()
        {
            // The guard keeps a release from being attempted before any wait or before the mutex
            // was created.
            if (MutexCount > 0 && AppMutex != null)
            {
                AppMutex.ReleaseMutex();

                MutexCount--;
            }
        }

        /// <summary>
        /// Installs the database service. DoWork unpacks the bundled PostgreSQL archive, writes and
        /// runs a batch file that registers the service, and reports whether it is running. The
        /// completed handler then queries the database on the UI thread, deletes temporary files
        /// and refreshes the database controls.
        /// </summary>
        private void button_InstallDatabase_Click(object sender, RoutedEventArgs e)
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            progressBar.Visibility = Visibility.Visible;

            mainWindowViewModel.ProcessedText = Properties.Resources.Installing_database;

            button_InstallDatabase.IsEnabled = false;

            backgroundWorker.DoWork += (s, args) =>
            {
                mainWindowViewModel.ProcessRunning = true;

                bool errorCreatingDB = false;

                bool databaseServiceIsRunning = false;

                var list = new List<bool>();

                try
                {
                    // When LoadFiles returns false, nothing is extracted and the operation is
                    // reported as failed.
                    if (Utility.LoadFiles())
                    {
                        // The relative archive path resolves against the current working
                        // directory, not baseDirectory, and the archive is unpacked into the root
                        // of C:.
                        Utility.ExtractTar(".\\content\\pgsql.tar", "C:\\");

                        StringBuilder strSB = utility.PostgresService();

                        // The service command built by PostgresService is written to postgres.bat,
                        // and the returned path is executed and waited on.
                        string path = Utility.CreateFile("postgres.bat", strSB, true);

                        Utility.ExecuteCommandInDos(path, true);

                        databaseServiceIsRunning = utility.IsRunning("postgresql-9.3");
                    }
                    else
                    {
                        errorCreatingDB = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error installing the database. Reason: [{ex.Message}]");

                    errorCreatingDB = true;
                }

                // Index 0 is the running state and index 1 the failure flag. The completed handler
                // reads them in that order.
                list.Add(databaseServiceIsRunning);

                list.Add(errorCreatingDB);

                args.Result = list;
            };

            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                mainWindowViewModel.ProcessedText = string.Empty;

                List<bool> values = (List<bool>)args.Result;

                checkIfDatabaseServiceIsRunning = values[0];

                error = values[1];

                if (error)
                {
                    /// Unable to install the database
                    mainWindowViewModel.ProcessedText = Properties.Resources.Unable_install_the_database_service;

                    error = false;
                }
                else
                {
                    Logger.Info("Database installed successfully.");
                }

                // The database is queried here on the UI thread only when the new service runs.
                // Otherwise checkData and checkTables keep their earlier values.
                if (checkIfDatabaseServiceIsRunning)
                {
                    checkData = utility.CheckIfDatabaseExists();

                    if (checkData)
                    {
                        databaseDataVersion = utility.GetDatabaseVersion();

                        checkTables = Constants.CompatibleVersions[Utility.GetBuildVersion()] == databaseDataVersion && verifyInstalledPrograms.CheckTablesDB();
                    }
                }

                // Temporary files are removed whether or not installation succeeded.
                utility.DeleteFiles();

                // Only the database section is refreshed. When the service runs, this also
                // triggers VerifyDatabaseTables.
                VerifyDatabaseInstalled();

                progressBar.Visibility = Visibility.Hidden;

                mainWindowViewModel.ProcessRunning = false;
            };

            backgroundWorker.RunWorkerAsync();
        }

        private void button_StartDatabase_Click(object sender, RoutedEventArgs e)
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            progressBar.Visibility = Visibility.Visible;

            mainWindowViewModel.ProcessedText = Properties.Resources.The_database_service_is_starting;

            backgroundWorker.DoWork += (s, args) =>
            {
                mainWindowViewModel.ProcessRunning = true;

                // StartService's return value is used directly as the new running state.
                var databaseServiceIsRunning = utility.StartService("postgresql-9.3");

                var list = new List<bool>();

                list.Add(databaseServiceIsRunning);

                args.Result = list;
            };

            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                List<bool> values = (List<bool>)args.Result;

                checkIfDatabaseServiceIsRunning = values[0];

                // Database existence and version are refreshed only after a successful start, so
                // the data controls reflect the live database.
                if (checkIfDatabaseServiceIsRunning)
                {
                    checkData = utility.CheckIfDatabaseExists();

                    if (checkData)
                    {
                        databaseDataVersion = utility.GetDatabaseVersion();

                        checkTables = Constants.CompatibleVersions[Utility.GetBuildVersion()] == databaseDataVersion && verifyInstalledPrograms.CheckTablesDB();
                    }
                }

                // All three refreshes run. When the service is running, VerifyDatabaseTables runs
                // twice, once inside VerifyDatabaseInstalled and once directly.
                VerifyDatabaseInstalled();

                VerifyDatabaseTables();

                VerifyManager();

                mainWindowViewModel.ProcessedText = string.Empty;

                progressBar.Visibility = Visibility.Hidden;

                mainWindowViewModel.ProcessRunning = false;
            };

            backgroundWorker.RunWorkerAsync();
        }

        private void button_StopDatabase_Click(object sender, RoutedEventArgs e)
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            progressBar.Visibility = Visibility.Visible;

            mainWindowViewModel.ProcessedText = Properties.Resources.The_database_service_is_stopping;

            backgroundWorker.DoWork += (s, args) =>
            {
                mainWindowViewModel.ProcessRunning = true;

                // After stopping, the running state is read back from the service rather than
                // assumed.
                utility.StopService("postgresql-9.3");

                bool running = utility.IsRunning("postgresql-9.3");

                args.Result = new List<bool>() { running };
            };

            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                List<bool> values = (List<bool>)args.Result;

                checkIfDatabaseServiceIsRunning = values[0];

                VerifyDatabaseInstalled();

                // VerifyDatabaseInstalled does not touch the Drop button when the service is
                // stopped, so it is disabled here explicitly.
                button_DropDatabase.IsEnabled = false;

                mainWindowViewModel.ProcessedText = string.Empty;

                progressBar.Visibility = Visibility.Hidden;

                mainWindowViewModel.ProcessRunning = false;
            };

            /// This will stop the database service. Without it Reason DR Manager will not work. Are you sure?
            Warning warning = new Warning(Properties.Resources.This_will_stop_the_database_service + Properties.Resources.Without_it_Reason_DR_Manager_will_not_work_Are_you_sure)
            {
                Owner = this
            };

            // ShowDialog blocks until the dialog closes. The worker is wired up before the dialog
            // but started only if the user accepts.
            warning.ShowDialog();

            if (warning.accept)
            {
                backgroundWorker.RunWorkerAsync();
            }
            else
            {
                // On cancel, the progress display and status text set before the dialog are
                // cleared, and the buttons are recomputed from unchanged state.
                progressBar.Visibility = Visibility.Hidden;

                mainWindowViewModel.ProcessedText = string.Empty;

                VerifyDatabaseTables();

                VerifyManager();
            }
        }

        /// <summary>
        /// Restores the database data. filename and errormsg are locals captured by both lambdas:
        /// DoWork writes them, and the completed handler, which runs after DoWork finishes, reads
        /// errormsg.
        /// </summary>
        private void button_LoadDatabase_Click(object sender, RoutedEventArgs e)
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            progressBar.Visibility = Visibility.Visible;

            mainWindowViewModel.ProcessedText = Properties.Resources.Installing_database_data;

            button_LoadDatabase.IsEnabled = false;

            button_UninstallWelreNix.IsEnabled = false;

            button_StopDatabase.IsEnabled = false;

            string filename = string.Empty;

            string errormsg = string.Empty;

            backgroundWorker.DoWork += (s, args) =>
            {
                mainWindowViewModel.ProcessRunning = true;

                List<bool> list = new List<bool>();

                bool error = false;

                bool existDB = false;

                bool okDB = false;

                try
                {
                    // RestoreDatabase returns "file#message". For "dump#" the message is empty and
                    // the restore counts as a success. For "dump#some error" the text after the
                    // first '#' becomes errormsg and marks failure. Output without '#' makes the
                    // [1] index throw, which the catch turns into error = true.
                    string output = utility.RestoreDatabase();

                    /// Filename + error message.
                    filename = output.Split('#')[0];

                    errormsg = output.Split('#')[1];

                    if (errormsg != string.Empty)
                    {
                        error = true;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error($"Error loading database. Reason: [{ex.Message}].");

                    error = true;
                }

                // Runs even after a failed restore, so checkData and checkTables reflect whatever
                // the database now contains.
                try
                {
                    utility.DeleteFiles();

                    existDB = utility.CheckIfDatabaseExists();

                    if (existDB)
                    {
                        databaseDataVersion = utility.GetDatabaseVersion();

                        okDB = Constants.CompatibleVersions[Utility.GetBuildVersion()] == databaseDataVersion && verifyInstalledPrograms.CheckTablesDB();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error($"Error loading database. Reason: [{ex.Message}].");

                    error = true;
                }

                list.Add(existDB);

                list.Add(okDB);

                list.Add(error);

                args.Result = list;
            };

            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                mainWindowViewModel.ProcessedText = string.Empty;

                List<bool> values = (List<bool>)args.Result;

                checkData = values[0];

                checkTables = values[1];

                error = values[2];

                if (error)
                {
                    // The restore's own error text takes precedence over the generic resource
                    // message.
                    if (errormsg != string.Empty)
                    {
                        mainWindowViewModel.ProcessedText = errormsg;
                    }
                    else
                    {
                        /// Unable to load database data
                        mainWindowViewModel.ProcessedText = Properties.Resources.Unable_to_load_database_data;
                    }

                    error = false;
                }
                else
                {
                    Logger.Info("Database loaded correctly.");
                }

                // The service state is unchanged by a restore, so only the data and manager
                // sections are refreshed.
                VerifyDatabaseTables();

                VerifyManager();

                progressBar.Visibility = Visibility.Hidden;

                mainWindowViewModel.ProcessRunning = false;
            };

            backgroundWorker.RunWorkerAsync();
        }

        private void button_InstallWelreNix_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Starts installing Reason DR Manager...");

            BackgroundWorker backgroundWorker = new BackgroundWorker();

            progressBar.Visibility = Visibility.Visible;

            mainWindowViewModel.ProcessedText = Properties.Resources.Installing_Reason_DR_Manager;

            button_InstallWelreNix.IsEnabled = false;

            button_DropDatabase.IsEnabled = false;

            backgroundWorker.DoWork += (s, args) =>
            {
                mainWindowViewModel.ProcessRunning = true;

                bool error = false;

                var list = new List<bool>();

                try
                {
                    // Example: with baseDirectory C:\Wizard\ the command becomes /c
                    // "C:\Wizard\content\setup.exe", and cmd runs it and waits.
                    string Command = $"\"{baseDirectory}{contentDir}\\{setupExe}\"";

                    Command = $"/c {Command}";

                    // The returned standard-error text is not inspected, so only an exception sets
                    // error.
                    ExecuteCommandInDos(Command, "cmd");
                }
                catch (Exception ex)
                {
                    logger.Error($"Error installing Reason DR Manager version {Utility.GetReleasedSoftwareVersion()}. Reason: [{ex.Message}]");

                    error = true;
                }

                list.Add(error);

                args.Result = list;
            };

            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                mainWindowViewModel.ProcessedText = string.Empty;

                List<bool> values = (List<bool>)args.Result;

                // Index 0 is the only entry: the failure flag.
                error = values[0];

                if (error)
                {
                    mainWindowViewModel.ProcessedText = Properties.Resources.Unable_to_install_Reason_DR_Manager;

                    error = false;
                }

                VerifyDatabaseTables();

                VerifyManager();

                progressBar.Visibility = Visibility.Hidden;

                mainWindowViewModel.ProcessRunning = false;

                logger.Info($"Reason DR Manager version {Utility.GetReleasedSoftwareVersion()} installation successfully.");
            };

            backgroundWorker.RunWorkerAsync();
        }

        private void button_DropDatabase_Click(object sender, RoutedEventArgs e)
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            // This is the same path CreateBatFile writes. The batch holds a password line and is
            // deleted after the drop.
            string locationBat = Path.Combine(baseDirectory, "postgres.bat");

            string outputCmd = string.Empty;

            progressBar.Visibility = Visibility.Visible;

            mainWindowViewModel.ProcessedText = Properties.Resources.Droping_database_data;

            button_DropDatabase.IsEnabled = false;

            button_UninstallWelreNix.IsEnabled = false;

            button_InstallWelreNix.IsEnabled = false;

            button_StopDatabase.IsEnabled = false;

            backgroundWorker.DoWork += (s, args) =>
            {
                mainWindowViewModel.ProcessRunning = true;

                var list = new List<bool>();

                bool existDB = false;

                bool okDB = false;

                bool error = false;

                try
                {
                    // Path.Combine keeps the forward slash, producing C:\pgsql\bin/psql.exe, which
                    // Windows accepts as a path.
                    string psqlPath = Path.Combine(@"C:\pgsql\", "bin/psql.exe");

                    // Need to restart the Postgres service to drop the database now.
                    ExecuteCommandInDos("/c net stop postgresql-9.3", "cmd");
                    ExecuteCommandInDos("/c net start postgresql-9.3", "cmd");

                    // An empty return means psql wrote nothing to standard error. DropDatabase
                    // also returns an empty string when it catches an exception, so that case
                    // follows the same branch below.
                    outputCmd = DropDatabase(psqlPath);
                }
                catch (Exception ex)
                {
                    logger.Error($"Error dropping database. Reason: [{ex.Message}]");

                    error = true;
                }

                try
                {
                    if (File.Exists(locationBat))
                    {
                        File.Delete(locationBat);
                    }

                    // After a drop with no error text, existence and version are queried again.
                    // Any text from psql marks the drop as failed.
                    if (outputCmd == string.Empty)
                    {
                        existDB = utility.CheckIfDatabaseExists();

                        databaseDataVersion = utility.GetDatabaseVersion();

                        // Same compatibility rule as at startup: the version must match the
                        // build's entry and the tables must check out.
                        okDB = Constants.CompatibleVersions[Utility.GetBuildVersion()] == databaseDataVersion && verifyInstalledPrograms.CheckTablesDB();
                    }
                    else
                    {
                        error = true;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error($"Error dropping database. Reason: [{ex.Message}]");

                    error = true;
                }

                list.Add(existDB);

                list.Add(okDB);

                list.Add(error);

                args.Result = list;
            };

            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                mainWindowViewModel.ProcessedText = string.Empty;

                List<bool> values = (List<bool>)args.Result;

                // Index order: 0 database exists, 1 data compatible, 2 error.
                checkData = values[0];

                checkTables = values[1];

                error = values[2];

                if (error)
                {
                    /// Unable to drop current database. Verify if the database is being accessed by others users.
                    mainWindowViewModel.ProcessedText = Properties.Resources.Unable_to_drop_current_database_Verify_if_the_database_is_being_accessed_by_others_users;

                    error = false;
                }

                VerifyDatabaseTables();

                VerifyManager();

                progressBar.Visibility = Visibility.Hidden;

                mainWindowViewModel.ProcessRunning = false;
            };

            /// This will drop the current database. Without it, Reason DR Manager will not work. Are you sure?
            Warning warning = new Warning(Properties.Resources.This_will_drop_the_current_database + Properties.Resources.Without_it_Reason_DR_Manager_will_not_work_Are_you_sure)
            {
                Owner = this
            };

            warning.ShowDialog();

            // The drop runs only after explicit confirmation. On cancel, the UI is restored as in
            // the Stop handler.
            if (warning.accept)
            {
                backgroundWorker.RunWorkerAsync();
            }
            else
            {
                progressBar.Visibility = Visibility.Hidden;

                mainWindowViewModel.ProcessedText = string.Empty;

                VerifyDatabaseTables();

                VerifyManager();
            }
        }

        private void button_UninstallWelreNix_Click(object sender, RoutedEventArgs e)
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            progressBar.Visibility = Visibility.Visible;

            // The flag is true unless the alternative manager name is registered, so that name's
            // uninstall entry is used only when it is installed.
            bool isReasonDRManager = !verifyInstalledPrograms.IsInstalled("RPV Manager", "");

            mainWindowViewModel.ProcessedText = isReasonDRManager ? Properties.Resources.Uninstalling_Reason_DR_Manager : Properties.Resources.Uninstalling_RPV_Manager;

            /// Disable buttons
            button_LoadDatabase.IsEnabled = false;

            button_UninstallWelreNix.IsEnabled = false;

            button_DropDatabase.IsEnabled = false;

            backgroundWorker.DoWork += (s, args) =>
            {
                mainWindowViewModel.ProcessRunning = true;

                var list = new List<bool>();

                bool error = false;

                try
                {
                    string pathUninstall = isReasonDRManager ? verifyInstalledPrograms.GetPathUninstall("Reason DR Manager") : verifyInstalledPrograms.GetPathUninstall("RPV Manager");

                    // Turns an install switch into a passive uninstall. For example, MsiExec.exe
                    // /I{code} becomes MsiExec.exe /passive /x{code}. Replace is case-sensitive,
                    // so a lowercase /i is left as it is. If GetPathUninstall returns null,
                    // Replace throws and the catch marks failure.
                    pathUninstall = pathUninstall.Replace("/I", "/passive /x");

                    ExecuteCommandInDos($"/c {pathUninstall}", "cmd");
                }
                catch (Exception ex)
                {
                    logger.Error($"Error uninstall RPV Manager. Reason: [{ex.Message}]");

                    error = true;
                }

                list.Add(error);

                args.Result = list;
            };

            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                mainWindowViewModel.ProcessedText = string.Empty;

                List<bool> values = (List<bool>)args.Result;

                error = values[0];

                if (error)
                {
                    mainWindowViewModel.ProcessedText = isReasonDRManager ? Properties.Resources.Unable_to_install_Reason_DR_Manager : Properties.Resources.Unable_to_uninstall_RPV_Manager;

                    error = false;
                }

                // Uninstalling can change both database and manager state, so all three sections
                // are rebuilt.
                VerifyDatabaseInstalled();

                VerifyDatabaseTables();

                VerifyManager();

                progressBar.Visibility = Visibility.Hidden;

                mainWindowViewModel.ProcessRunning = false;
            };

            backgroundWorker.RunWorkerAsync();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Makes sure Application.Current.MainWindow refers to this window before the view
            // model decides on closing.
            if (Application.Current.MainWindow == null)
            {
                Application.Current.MainWindow = this;
            }

            // A true result from ClosingWindow cancels the close.
            e.Cancel = mainWindowViewModel.ClosingWindow();
        }

        /// <summary>
        /// Upgrades the database data to the build's target version. It follows the Load handler's
        /// shape, but its catch blocks set error without logging.
        /// </summary>
        private void button_UpdateDatabase_Click(object sender, RoutedEventArgs e)
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            progressBar.Visibility = Visibility.Visible;

            mainWindowViewModel.ProcessedText = Properties.Resources.Updating_database_data;

            button_UpdateDatabase.IsEnabled = false;

            button_UninstallWelreNix.IsEnabled = false;

            button_StopDatabase.IsEnabled = false;

            string filename = string.Empty;

            string errormsg = string.Empty;

            backgroundWorker.DoWork += (s, args) =>
            {
                mainWindowViewModel.ProcessRunning = true;

                List<bool> list = new List<bool>();

                bool error = false;

                bool existDB = false;

                bool okDB = false;

                try
                {
                    // The target is the CompatibleVersions entry for the running build. The result
                    // string uses the same "file#message" form as RestoreDatabase.
                    string output = utility.UpdateDatabase(Constants.CompatibleVersions[Utility.GetBuildVersion()]);

                    /// Filename + error message.
                    filename = output.Split('#')[0];

                    errormsg = output.Split('#')[1];

                    if (errormsg != string.Empty)
                    {
                        error = true;
                    }
                }
                catch
                {
                    error = true;
                }

                try
                {
                    // Existence and compatibility are re-read even after a failed update, so the
                    // buttons match the database's actual version.
                    utility.DeleteFiles();

                    existDB = utility.CheckIfDatabaseExists();

                    if (existDB)
                    {
                        databaseDataVersion = utility.GetDatabaseVersion();

                        okDB = Constants.CompatibleVersions[Utility.GetBuildVersion()] == databaseDataVersion && verifyInstalledPrograms.CheckTablesDB();
                    }
                }
                catch
                {
                    error = true;
                }

                list.Add(existDB);

                list.Add(okDB);

                list.Add(error);

                args.Result = list;
            };

            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                mainWindowViewModel.ProcessedText = string.Empty;

                List<bool> values = (List<bool>)args.Result;

                checkData = values[0];

                checkTables = values[1];

                error = values[2];

                if (error)
                {
                    if (errormsg != string.Empty)
                    {
                        mainWindowViewModel.ProcessedText = errormsg;
                    }
                    else
                    {
                        /// Unable to update database data
                        mainWindowViewModel.ProcessedText = Properties.Resources.Unable_to_update_database_data;
                    }

                    error = false;
                }

                VerifyDatabaseTables();

                VerifyManager();

                progressBar.Visibility = Visibility.Hidden;

                mainWindowViewModel.ProcessRunning = false;
            };

            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Sets the data section in one of three states. If data exists and is compatible, Drop and
        /// Stop are shown. If the service exists, the choice depends on the data version. With no
        /// service, every data action is disabled. It refreshes the service flag and reads the
        /// database version each time it runs.
        /// </summary>
        private void VerifyDatabaseTables()
        {
            checkIfDatabaseServiceExists = utility.CheckService("postgresql-9.3");

            databaseDataVersion = utility.GetDatabaseVersion();

            if (checkData && checkTables)
            {
                button_LoadDatabase.IsEnabled = false;

                button_LoadDatabase.Visibility = Visibility.Hidden;

                button_DropDatabase.IsEnabled = true;

                button_DropDatabase.Visibility = Visibility.Visible;

                button_StartDatabase.IsEnabled = false;

                button_StartDatabase.Visibility = Visibility.Hidden;

                button_StopDatabase.IsEnabled = true;

                button_StopDatabase.Visibility = Visibility.Visible;

                image_OkDBdata.Visibility = Visibility.Visible;

                image_NotOkDBdata.Visibility = Visibility.Hidden;

                /// Database data are created correctly
                textBlock_LoadDatabase.Text = Properties.Resources.Database_data_already_created;
            }
            else
            {
                if (checkIfDatabaseServiceExists)
                {
                    // Let E be the entry keyed by string.Empty and B the build's entry. A version
                    // equal to E means no data yet: Load is shown, and enabled only while the
                    // service runs.
                    button_LoadDatabase.IsEnabled = checkIfDatabaseServiceIsRunning && databaseDataVersion == Constants.CompatibleVersions[string.Empty];

                    button_LoadDatabase.Visibility = databaseDataVersion == Constants.CompatibleVersions[string.Empty] ? Visibility.Visible : Visibility.Hidden;

                    // Update is enabled for a running service whose version is neither E nor at or
                    // above B. A version equal to B whose tables failed the check hides both Load
                    // and Update. A version above B shows Update but leaves it disabled.
                    button_UpdateDatabase.IsEnabled = checkIfDatabaseServiceIsRunning && databaseDataVersion != Constants.CompatibleVersions[string.Empty] && databaseDataVersion < Constants.CompatibleVersions[Utility.GetBuildVersion()];

                    button_UpdateDatabase.Visibility = databaseDataVersion == Constants.CompatibleVersions[string.Empty] || databaseDataVersion == Constants.CompatibleVersions[Utility.GetBuildVersion()] ? Visibility.Hidden : Visibility.Visible;

                    button_DropDatabase.IsEnabled = false;

                    button_DropDatabase.Visibility = Visibility.Hidden;

                    button_StartDatabase.IsEnabled = !checkIfDatabaseServiceIsRunning;

                    button_StartDatabase.Visibility = checkIfDatabaseServiceIsRunning ? Visibility.Hidden : Visibility.Visible;

                    button_StopDatabase.IsEnabled = checkIfDatabaseServiceIsRunning;

                    button_StopDatabase.Visibility = checkIfDatabaseServiceIsRunning ? Visibility.Visible : Visibility.Hidden;

                    image_OkDBdata.Visibility = Visibility.Hidden;

                    image_NotOkDBdata.Visibility = Visibility.Visible;

                    // The text asks for data creation only in the E case. Any other mismatch
                    // reports the data as incompatible with this build.
                    if (databaseDataVersion == Constants.CompatibleVersions[string.Empty])
                    {
                        /// Create database data
                        textBlock_LoadDatabase.Text = Properties.Resources.Create_database_data;
                    }
                    else
                    {
                        /// The version of the database presented does not connect with the version of the program
                        textBlock_LoadDatabase.Text = Properties.Resources.The_version_of_database_data_is_incompatible_with_this_version;
                    }
                }
                else
                {
                    // Without a service there is nothing to load into. Load stays visible but
                    // disabled so the user sees the next step.
                    button_LoadDatabase.IsEnabled = false;

                    button_LoadDatabase.Visibility = Visibility.Visible;

                    button_DropDatabase.IsEnabled = false;

                    button_DropDatabase.Visibility = Visibility.Hidden;

                    button_StartDatabase.IsEnabled = false;

                    button_StartDatabase.Visibility = Visibility.Hidden;

                    button_StopDatabase.IsEnabled = false;

                    button_StopDatabase.Visibility = Visibility.Hidden;

                    image_OkDBdata.Visibility = Visibility.Hidden;

                    image_NotOkDBdata.Visibility = Visibility.Visible;

                    /// Database need to be installed to create database data
                    textBlock_LoadDatabase.Text = Properties.Resources.Database_need_to_be_installed_to_create_database_data;
                }
            }
        }

        /// <summary>
        /// Sets the service section from checkIfDatabaseServiceIsRunning. When running, it marks
        /// the service OK and delegates the data section to VerifyDatabaseTables. When not running,
        /// it disables every downstream action, including the manager install and uninstall
        /// buttons.
        /// </summary>
        private void VerifyDatabaseInstalled()
        {
            checkIfDatabaseServiceExists = utility.CheckService("postgresql-9.3");

            if (checkIfDatabaseServiceIsRunning)
            {
                button_InstallDatabase.IsEnabled = false;

                image_OkDB.Visibility = Visibility.Visible;

                image_NotDB.Visibility = Visibility.Hidden;

                button_StartDatabase.IsEnabled = false;

                button_StartDatabase.Visibility = Visibility.Hidden;

                button_StopDatabase.IsEnabled = true;

                button_StopDatabase.Visibility = Visibility.Visible;

                /// Database service is running
                textBlock_InstallDatabase.Text = Properties.Resources.Database_service_is_running;

                VerifyDatabaseTables();
            }
            else
            {
                // Install is offered only when no service exists. A service that exists but is
                // stopped offers Start instead.
                button_InstallDatabase.IsEnabled = !checkIfDatabaseServiceExists;

                textBlock_InstallDatabase.Text = checkIfDatabaseServiceExists ? Properties.Resources.Database_service_isnt_running : Properties.Resources.Database_service_need_be_created;

                button_StartDatabase.IsEnabled = checkIfDatabaseServiceExists;

                button_StartDatabase.Visibility = checkIfDatabaseServiceExists ? Visibility.Visible : Visibility.Hidden;

                button_StopDatabase.IsEnabled = false;

                button_StopDatabase.Visibility = Visibility.Hidden;

                button_LoadDatabase.IsEnabled = false;

                button_LoadDatabase.Visibility = Visibility.Visible;

                button_UpdateDatabase.IsEnabled = false;

                button_UpdateDatabase.Visibility = Visibility.Hidden;

                button_InstallWelreNix.IsEnabled = false;

                button_UninstallWelreNix.IsEnabled = false;

                image_OkDB.Visibility = Visibility.Hidden;

                image_NotDB.Visibility = Visibility.Visible;

                image_NotOkDBdata.Visibility = Visibility.Visible;

                /// Database need to be running to install database data
                textBlock_LoadDatabase.Text = Properties.Resources.Database_need_to_be_running_to_install_database_data;
            }
        }

        /// <summary>
        /// Sets the manager section in order of precedence: a compatible version installed, then
        /// any installed version under either name, then nothing installed. IsQuadeDex receives the
        /// plain installed flag for the view model.
        /// </summary>
        private void VerifyManager()
        {
            bool checkIfWelreNixIsInstalled = verifyInstalledPrograms.IsInstalled("RPV Manager", "");

            bool checkIfReasonDRManagerIsInstalled = verifyInstalledPrograms.IsInstalled("Reason DR Manager", "");

            // Passing GetSoftwareVersion makes this check match only the version this wizard
            // ships, unlike the two checks above, which pass an empty version.
            bool checkIfReasonDRManagerIsCompatible = verifyInstalledPrograms.IsInstalled("Reason DR Manager", Utility.GetSoftwareVersion());

            mainWindowViewModel.IsQuadeDex = checkIfReasonDRManagerIsInstalled;

            if (checkIfReasonDRManagerIsCompatible)
            {
                button_InstallWelreNix.IsEnabled = false;

                button_InstallWelreNix.Visibility = Visibility.Hidden;

                button_UninstallWelreNix.IsEnabled = true;

                button_UninstallWelreNix.Visibility = Visibility.Visible;

                image_OkWelreNix.Visibility = Visibility.Visible;

                image_NotWelreNix.Visibility = Visibility.Hidden;

                /// Reason DR Manager already installed
                textBlock_InstallWelreNix.Text = Properties.Resources.Reason_DR_Manager_already_installed;

                logger.Info($"Reason DR Manager version {Utility.GetSoftwareVersion()} was located in the Windows registry.");
            }
            else if (checkIfReasonDRManagerIsInstalled || checkIfWelreNixIsInstalled)
            {
                button_InstallWelreNix.IsEnabled = false;

                button_InstallWelreNix.Visibility = Visibility.Hidden;

                button_UninstallWelreNix.IsEnabled = true;

                button_UninstallWelreNix.Visibility = Visibility.Visible;

                image_OkWelreNix.Visibility = Visibility.Hidden;

                image_NotWelreNix.Visibility = Visibility.Visible;

                /// Reason DR Manager installed is incompatible with this version
                textBlock_InstallWelreNix.Text = Properties.Resources.Reason_DR_Manager_installed_is_incompatible_with_this_version;
            }
            else
            {
                // With nothing installed, install is enabled only once the database exists and its
                // data version and tables are compatible.
                if (!checkData || !checkTables)
                {
                    button_InstallWelreNix.IsEnabled = false;

                    button_InstallWelreNix.Visibility = Visibility.Visible;

                    button_UninstallWelreNix.IsEnabled = false;

                    button_UninstallWelreNix.Visibility = Visibility.Hidden;

                    image_OkWelreNix.Visibility = Visibility.Hidden;

                    image_NotWelreNix.Visibility = Visibility.Visible;

                    /// Database and its data need to be installed
                    textBlock_InstallWelreNix.Text = Properties.Resources.Database_and_its_data_need_to_be_installed;
                }
                else
                {
                    button_InstallWelreNix.IsEnabled = true;

                    button_InstallWelreNix.Visibility = Visibility.Visible;

                    button_UninstallWelreNix.IsEnabled = false;

                    button_UninstallWelreNix.Visibility = Visibility.Hidden;

                    image_OkWelreNix.Visibility = Visibility.Hidden;

                    image_NotWelreNix.Visibility = Visibility.Visible;

                    /// Install Reason DR Manager
                    textBlock_InstallWelreNix.Text = Properties.Resources.Install_Reason_DR_Manager;
                }
            }
        }

        /// <summary>
        /// Runs fileName with the given arguments, hidden and without the shell, and blocks until
        /// it exits. It returns the standard-error text, so an empty string means nothing was
        /// written there, not that the exit code was zero. DropDatabase calls it with a batch-file
        /// path as fileName and empty arguments.
        /// </summary>
        private static string ExecuteCommandInDos(string command, string fileName = "cmd")
        {
            var procStartInfo = new ProcessStartInfo(fileName, command)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            var proc = new Process()
            {
                StartInfo = procStartInfo
            };

            logger.Info($"Executing command \"{command}\".");

            proc.Start();

            // The output is drained and the error read while the child runs, so neither pipe fills and blocks it.
            proc.BeginOutputReadLine();

            // ReadToEnd blocks until the child closes its error stream. Because no
            // OutputDataReceived handler is attached, the standard output read asynchronously is
            // discarded.
            var error = proc.StandardError.ReadToEnd();

            proc.WaitForExit();

            if (!string.IsNullOrWhiteSpace(error))
            {
                logger.Error($"Standard error: \"{error}\"");
            }

            return error;
        }

        /// <summary>
        /// Builds a psql command that drops the application database, writes it into a batch file,
        /// runs the file and returns psql's error text. If CreateBatFile fails it returns an empty
        /// path, Process.Start then throws, and this catch returns an empty string.
        /// </summary>
        private string DropDatabase(string pathDatabase)
        {
            try
            {
                StringBuilder strSB = new StringBuilder();

                strSB.Append("\"" + pathDatabase + "\"");

                strSB.Append(" -U postgres -h localhost");

                // The escaped inner quotes reach psql as a quoted identifier, so PostgreSQL
                // matches the mixed-case database name exactly instead of folding it to lower
                // case.
                strSB.Append(" -c \"drop database \\\"WelreNix\\\"\"");

                return ExecuteCommandInDos("", CreateBatFile(strSB));
            }
            catch (Exception ex)
            {
                Logger.Error($"Error dropping database. Reason: [{ex.Message}]");

                return string.Empty;
            }
        }

        /// <summary>
        /// Writes postgres.bat into baseDirectory and returns its path, or an empty string on
        /// failure. The constructor overwrites any existing file.
        /// </summary>
        private string CreateBatFile(StringBuilder strSB)
        {
            try
            {
                string locationBat = Path.Combine(baseDirectory, "postgres.bat");

                StreamWriter streamWriter = new StreamWriter(locationBat);

                // psql reads the PGPASSWORD environment variable, so the command on the next line
                // runs without prompting for a password. The quoted SET form keeps the value to
                // what lies inside the quotes.
                streamWriter.WriteLine("SET \"PGPASSWORD=" + Constants.USERDB_PASSWORD + "\"");

                // The StringBuilder is written as the batch file's second line, the command that
                // runs with that variable set.
                streamWriter.WriteLine(strSB);

                streamWriter.Dispose();

                streamWriter.Close();

                return locationBat;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error creating bat file. Reason: [{ex.Message}]");

                return string.Empty;
            }
        }
    }
}
