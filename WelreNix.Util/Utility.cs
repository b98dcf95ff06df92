/*
 * Sets up and maintains a local PostgreSQL installation by writing short batch scripts and running
 * them through cmd, with extra helpers for archives, Windows services, browser registry entries
 * and COMTRADE names. Most database operations follow one path: GetStringBuilder builds a script
 * that sets PGPASSWORD and calls a tool under C:\pgsql\bin, CreateFile writes it into .\content or
 * the current directory, ExecuteCommandInDos runs it and returns its captured text, and DeleteFile
 * removes it. SQL scripts, dumps and configuration files embedded as manifest resources are
 * written into .\content by LoadFile before they are used. Callers treat an empty standard-error
 * string as success. The only instance state is countRestore, the retry counter of
 * RestoreDatabaseAllData.
 */
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using NLog;
using WelreNix.Util.Properties;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace WelreNix.Util
{
    /// <summary>
    /// Instance and static members share the one class logger; besides it, the only state an
    /// instance holds is countRestore.
    /// </summary>
    public class Utility
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Depth of the current chain of rollback retries in RestoreDatabaseAllData; a retry is
        /// made only while it is below 3, and every call sets it back to 0 as it returns.
        /// </summary>
        public int countRestore { get; set; }

        public Utility()
        {
            countRestore = 0;
        }

        /// <summary>
        /// Compresses sourceDirectory with all its subfolders (the recursive flag is true and the
        /// filter is null) into zipFileName, so empty folders are kept as entries; returns false
        /// and logs the reason when FastZip throws.
        /// </summary>
        public static bool CreateZip(string zipFileName, string sourceDirectory)
        {
            try
            {
                // FastZip walks the folder tree itself and writes every file it finds into the new
                // archive.
                FastZip fastZip = new FastZip();
                fastZip.CreateEmptyDirectories = true;
                fastZip.CreateZip(zipFileName, sourceDirectory, true, null);
                return true;
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Unable to compress data in the file '{0}'. Reason: [{1}].", zipFileName, exception.Message));
                return false;
            }
        }

        /// <summary>
        /// Unpacks an uncompressed tar file into destDir; returns true only when opening,
        /// extracting and both closes all finish without an exception.
        /// </summary>
        public static bool ExtractTar(string tarFile, string destDir)
        {
            try
            {
                FileStream inStream = File.OpenRead(tarFile);
                TarArchive tarArchive = TarArchive.CreateInputTarArchive(inStream);
                // The handler does nothing; extraction proceeds without progress output.
                tarArchive.ProgressMessageEvent += delegate (TarArchive archive, TarEntry tarEntry, string output) { };
                tarArchive.ExtractContents(destDir);
                tarArchive.Close();
                inStream.Close();
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Unable to extract the file '{0}' in '{1}'. Reason: [{2}].", tarFile, destDir, exception.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds, but does not run, a batch that creates C:\pgsql_data, initializes a cluster
        /// there, copies the two configuration files from .\content over the generated ones,
        /// registers the cluster as a Windows service and starts it; calling it already writes the
        /// password file through CreateUserFile.
        /// </summary>
        public StringBuilder PostgresService()
        {
            var content = Path.GetFullPath(@".\content\");
            var hbaPath = Path.Combine(content, "pg_hba.conf");
            var configPath = Path.Combine(content, "postgresql.conf");
            StringBuilder batchSB = new StringBuilder();


            batchSB.AppendLine("cd \"C:\\\"");
            batchSB.AppendLine("mkdir pgsql_data");
            batchSB.AppendLine("cd \"C:\\pgsql\"");

            batchSB.AppendLine("cd bin");
            // initdb creates superuser postgres with md5 authentication and C locale, reading the
            // password from the first line of the hidden file whose full path CreateUserFile
            // returns.
            batchSB.AppendLine("initdb.exe -U postgres -A md5 --locale=C -D \"C:\\pgsql_data\" --pwfile=\"" + CreateUserFile() + "\"");
            // The copies only find their sources if LoadFiles has already written pg_hba.conf and
            // postgresql.conf into .\content, which ReloadDatabaseConfiguration does before
            // running this batch.
            batchSB.AppendLine("copy /Y \"" + hbaPath + "\" C:\\pgsql_data");
            batchSB.AppendLine("copy /Y \"" + configPath + "\" C:\\pgsql_data");
            // pg_ctl register creates the Windows service under the given name for this data
            // folder, running as the NetworkService account; net start then launches it.
            batchSB.AppendLine("pg_ctl.exe register -N postgresql-9.3 -D \"C:\\pgsql_data\" -U \"NT AUTHORITY\\NetworkService\"");
            batchSB.AppendLine("net start postgresql-9.3");
            return batchSB;
        }

        /// <summary>
        /// Load the configuration files.
        /// </summary>
        /// <returns></returns>
        public static bool LoadFiles()
        {
            // Resources are matched by substring with Contains, so namespace prefixes on resource
            // names do not matter; no match gives null and CreateStream turns that into a null
            // stream.
            string[] names = Assembly.GetExecutingAssembly().GetManifestResourceNames();

            Stream hbaStream = CreateStream(names.FirstOrDefault(o => o.Contains("pg_hba.conf")));
            Stream configStream = CreateStream(names.FirstOrDefault(o => o.Contains("postgresql.conf")));

            // Because && short-circuits, postgresql.conf is not written when pg_hba.conf fails;
            // the result is true only when both files were written.
            return LoadFile(hbaStream, "pg_hba.conf") && LoadFile(configStream, "postgresql.conf");
        }

        /// <summary>
        /// Create a file for executing the batch.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="strSB"></param>
        /// <returns></returns>
        public static string CreateFile(string fileName, StringBuilder strSB, bool hideFile = true, string pathFile = "")
        {
            // Stays empty only if building the path itself throws, and the catch then returns it
            // empty.
            string path = string.Empty;

            try
            {
                // An explicit folder wins; otherwise the file goes into .\content resolved against
                // the current working directory.
                if (pathFile != string.Empty)
                {
                    path = Path.Combine(pathFile, fileName);
                }
                else
                {
                    path = Path.Combine(Path.GetFullPath(@".\content\"), fileName);
                }
                // StreamWriter overwrites any existing file, and WriteLine adds a line break after
                // the builder's text.
                StreamWriter sw = new StreamWriter(path);
                sw.WriteLine(strSB);
                sw.Dispose();
                sw.Close();

                // The hidden attribute is added after writing; on any failure the error is logged
                // and the computed path is still returned, so callers get a path whether or not
                // the file exists.
                if (hideFile)
                    File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error creating the file '{0}'. Path returned: '{1}'. Reason: [{2}].", fileName, path, exception.Message));
            }
            return path;
        }

        /// <summary>
        /// Removes every generated batch, the password file and every extracted resource from
        /// .\content; DeleteFile skips missing files and only logs failures, so this can run any
        /// number of times in any state.
        /// </summary>
        public void DeleteFiles()
        {
            string content = Path.GetFullPath(@".\content\");
            DeleteFile(Path.Combine(content, "user"));
            DeleteFile(Path.Combine(content, "postgres.bat"));
            DeleteFile(Path.Combine(content, "restore.bat"));
            DeleteFile(Path.Combine(content, "check.bat"));
            DeleteFile(Path.Combine(content, "update.bat"));
            DeleteFile(Path.Combine(content, "pg_hba.conf"));
            DeleteFile(Path.Combine(content, "postgresql.conf"));
            DeleteFile(Path.Combine(content, "WelreNix_backup"));
            DeleteFile(Path.Combine(content, "Database_update_01_to_02"));
            DeleteFile(Path.Combine(content, "Database_update_02_to_03"));
            DeleteFile(Path.Combine(content, "Database_update_03_to_04"));
            DeleteFile(Path.Combine(content, "Database_update_04_to_05"));
        }

        /// <summary>
        /// Execute a .bat file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="isAdmin"></param>
        /// <returns></returns>
        public static string ExecuteCommandInDos(string fileName, bool isAdmin = false, bool checkOutput = false)
        {
            // Runs the given file with redirected streams and returns its standard output when
            // checkOutput is true, otherwise its standard error; any non-empty standard error is
            // logged either way, and the exit code is not read.
            ProcessStartInfo info = new ProcessStartInfo();

            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            // Redirecting the standard streams needs UseShellExecute false, and CreateNoWindow
            // keeps a console from appearing.
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.FileName = fileName;
            if (isAdmin)
                info.Verb = "runas";


            Process p = new Process();

            p.StartInfo = info;
            p.Start();
            // Both pipes are drained while the batch runs, so a long output cannot fill one and block it.
            var errorRead = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            // Result blocks until standard error has been read to its end, which happens once the
            // process closes it.
            string err = errorRead.Result;
            // Both streams are at their end here, so WaitForExit only waits for the process itself
            // to finish.
            p.WaitForExit();
            if (!string.IsNullOrWhiteSpace(err))
            {
                logger.Error(string.Format("{0} executed; standard error: '{1}'", fileName, err));
            }
            // Example: a psql query run with checkOutput true returns the echoed commands and the
            // result table; without it, an empty string means nothing was written to standard
            // error.
            if (checkOutput)
                return output;
            return err;
        }

        /// <summary>
        /// Restore the database from backup.
        /// </summary>
        /// <returns></returns>
        public string RestoreDatabase()
        {
            // Creates the WelreNix database from the embedded backup unless it already exists, and
            // reports "batPath#stderr" so the caller can split on '#'.
            try
            {
                var content = Path.GetFullPath(@".\content\");
                string batPath = string.Empty;
                // Kept as "error" when the backup resource is not found, giving "#error" because
                // batPath stays empty.
                string log = "error";

                // An existing database short-circuits to "#", an empty path and an empty log.
                if (CheckIfDatabaseExists())
                {
                    return "#";
                }

                // LoadFile writes the embedded backup to .\content\WelreNix_backup; a missing
                // resource yields a null stream and false.
                if (LoadFile(CreateStream(Assembly.GetExecutingAssembly().GetManifestResourceNames().FirstOrDefault(o => o.Contains("WelreNix_backup"))), "WelreNix_backup"))
                {
                    var backupPath = Path.Combine(content, "WelreNix_backup");

                    // psql connects to the maintenance database postgres and passes DATABASE_NAME
                    // as a psql variable the script can read.
                    StringBuilder strSB = GetStringBuilder("psql.exe", "-d postgres -v DATABASE_NAME=WelreNix -f \"" + backupPath + "\"");

                    // restore.bat is written visible into .\content and left there; DeleteFiles
                    // removes it later.
                    batPath = CreateFile("restore.bat", strSB, false);

                    log = ExecuteCommandInDos(batPath);
                }
                // Example: a clean run returns something like "...\content\restore.bat#", with
                // nothing after the '#'; any psql error text follows the '#'.
                return string.Format("{0}#{1}", batPath, log);
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error restoring database. Reason: [{0}].", exception.Message));
                // An empty string, with no '#', marks an exception rather than a script failure.
                return string.Empty;
            }
        }

        /// <summary>
        /// Update the database to the given version.
        /// </summary>
        public string UpdateDatabase(int version)
        {
            // Upgrades the database step by step to the last embedded script and returns
            // "scriptName#stderr" of the last script tried, or "#message" when a precondition
            // fails.
            var content = Path.GetFullPath(@".\content\");
            string scriptPath = string.Empty;
            string log = "error";

            // The checks run in order: the database must exist, the data folder copy must succeed,
            // and the stored version must differ from the requested one.
            if (!CheckIfDatabaseExists())
            {
                return "#Unable to find the database.";
            }

            if (!BackupData())
            {
                return "#Unable to update database data. The backup didn't complete successfully.";
            }

            // The requested version is only compared here and written to the log; the scripts run
            // always end with Database_update_04_to_05.
            int databaseVersion = GetDatabaseVersion();
            if (databaseVersion == version)
            {
                return "#The version of database is already up to date.";
            }

            string[] names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            try
            {
                // Example: stored version 2 runs 02_to_03, then 03_to_04 only if the first left
                // standard error empty, then 04_to_05; if 02_to_03 writes any error, the result is
                // "Database_update_02_to_03#<error text>" and no reload happens.
                if (databaseVersion == 1)
                {
                    scriptPath = "Database_update_01_to_02";
                    log = RunUpdate(content, scriptPath, names);
                    if (string.IsNullOrEmpty(log))
                    {
                        scriptPath = "Database_update_02_to_03";
                        log = RunUpdate(content, scriptPath, names);
                        if (string.IsNullOrEmpty(log))
                        {
                            scriptPath = "Database_update_03_to_04";
                            log = RunUpdate(content, "Database_update_03_to_04", names);
                            if (string.IsNullOrEmpty(log))
                            {
                                // The last script's error text is returned but is not checked
                                // before the configuration reload and the success log line.
                                scriptPath = "Database_update_04_to_05";
                                log = RunUpdate(content, "Database_update_04_to_05", names);
                                ReloadDatabaseConfiguration();
                                LoggingUpdateDatabase(databaseVersion, version);
                            }
                        }
                    }
                }
                else if (databaseVersion == 2)
                {
                    scriptPath = "Database_update_02_to_03";
                    log = RunUpdate(content, "Database_update_02_to_03", names);
                    if (string.IsNullOrEmpty(log))
                    {
                        scriptPath = "Database_update_03_to_04";
                        log = RunUpdate(content, "Database_update_03_to_04", names);
                        if (string.IsNullOrEmpty(log))
                        {
                            scriptPath = "Database_update_04_to_05";
                            log = RunUpdate(content, "Database_update_04_to_05", names);
                            ReloadDatabaseConfiguration();
                            LoggingUpdateDatabase(databaseVersion, version);
                        }
                    }
                }
                else if (databaseVersion == 3)
                {
                    scriptPath = "Database_update_03_to_04";
                    log = RunUpdate(content, "Database_update_03_to_04", names);
                    if (string.IsNullOrEmpty(log))
                    {
                        scriptPath = "Database_update_04_to_05";
                        log = RunUpdate(content, "Database_update_04_to_05", names);
                        ReloadDatabaseConfiguration();
                        LoggingUpdateDatabase(databaseVersion, version);
                    }
                }
                else if (databaseVersion == 4)
                {
                    scriptPath = "Database_update_04_to_05";
                    log = RunUpdate(content, "Database_update_04_to_05", names);
                    ReloadDatabaseConfiguration();
                    LoggingUpdateDatabase(databaseVersion, version);
                }
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Database could not be updated from version {0} to version {1}. Reason: {2}", databaseVersion, version, exception.Message));
            }
            // Reached after any script chain, after a caught exception and also when no branch
            // matched, so extracted scripts and batches never stay in .\content on these paths.
            DeleteFiles();
            return string.Format("{0}#{1}", scriptPath, log);
        }

        /// <summary>
        /// Run the service.
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        public bool StartService(string service)
        {
            // Stays false unless the wait below confirms the Running state.
            bool isRunning = false;
            try
            {
                // A missing service skips straight to the final "not running" log and false.
                if (CheckService(service))
                {
                    ServiceController sc = new ServiceController(service);
                    // Start is only requested from Stopped or StopPending; a service already
                    // running or starting is just waited on.
                    if (sc.Status.Equals(ServiceControllerStatus.Stopped) || sc.Status.Equals(ServiceControllerStatus.StopPending))
                        sc.Start();

                    // WaitForStatus throws a timeout after 5 seconds when Running is not reached;
                    // the catch logs it and the method returns false.
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(5));
                    isRunning = sc.Status == ServiceControllerStatus.Running;
                    logger.Info(string.Format("The service '{0}' is {1} running.", service, GetStatusText(isRunning)));
                    return isRunning;
                }
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error starting the service '{0}'. Reason: [{1}]", service, exception.Message));
            }
            // Reached when the service does not exist or when starting or waiting threw.
            logger.Info(string.Format("The service '{0}' is not running.", service));
            return false;
        }

        /// <summary>
        /// Stop the service.
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        public bool StopService(string service)
        {
            // Returns false for a missing service; exceptions from Stop itself are not caught here
            // and reach the caller.
            if (CheckService(service))
            {
                ServiceController sc = new ServiceController(service);
                // Stop is only sent from Running or StartPending; other states are just checked
                // after the wait.
                if (sc.Status.Equals(ServiceControllerStatus.Running) || sc.Status.Equals(ServiceControllerStatus.StartPending))
                    sc.Stop();

                try
                {
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(5));
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    // Still stopping: logged and returned as not stopped below.
                }
                // After a timeout the status is read as it stands, so a service still in
                // StopPending gives false.
                bool stopped = sc.Status == ServiceControllerStatus.Stopped;
                logger.Info(string.Format("The service '{0}' is {1} stopped.", service, GetStatusText(stopped)));
                return stopped;
            }
            return false;
        }

        /// <summary>
        /// Returns the output message, according to the state of 
        /// service and validation of database existence.
        /// </summary>
        /// <param name="service"></param>
        /// <param name="isUpdating"></param>
        /// <returns></returns>
        public string CheckStatus(string service, bool isUpdating = false)
        {
            // Chooses one message key by descending checks: service missing, not running, running
            // without the WelreNix database, then database present.
            string result = string.Empty;
            if (CheckService(service))
            {
                if (IsRunning(service))
                {
                    if (CheckIfDatabaseExists())
                    {
                        string content = Path.GetFullPath(@".\content\");
                        // CheckIfDatabaseExists already deletes this file after its query; this is
                        // a second removal from .\content.
                        DeleteFile(Path.Combine(content, "check.bat"));

                        // The stored database version must equal the one
                        // Constants.CompatibleVersions lists for this build's Major.Minor.Build
                        // text; the version query runs even when isUpdating decides the message.
                        bool compatible = GetDatabaseVersion() == Constants.CompatibleVersions[GetBuildVersion()];
                        // isUpdating takes priority over the compatibility result; TryGetValue
                        // leaves result null when the key is missing from OutputMessage.
                        Constants.OutputMessage.TryGetValue(isUpdating ? Constants.MSG_DATA_UPDATED : compatible ? Constants.MSG_DATA_LOADED : Constants.MSG_INCOMPATIBLE_DATA_VERSION, out result);
                        return result;
                    }
                    Constants.OutputMessage.TryGetValue(Constants.MSG_SERVICE_RUNNING, out result);
                    return result;
                }
                Constants.OutputMessage.TryGetValue(Constants.MSG_SERVICE_NOT_RUNNING, out result);
                return result;
            }
            Constants.OutputMessage.TryGetValue(Constants.MSG_UNABLE_TO_FIND_SERVICE, out result);
            return result;
        }

        /// <summary>
        /// Check if the service exists.
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        public bool CheckService(string service)
        {
            // Looks through every installed service with an exact, case-sensitive comparison on
            // ServiceName, logging an error when none matches.
            List<ServiceController> listservice = new List<ServiceController>(ServiceController.GetServices());
            foreach (ServiceController s in listservice)
            {
                if (s.ServiceName == service)
                {
                    return true;
                }
            }
            logger.Error(string.Format("The service '{0}' does not exist.", service));

            return false;
        }

        /// <summary>
        /// Return a service.
        /// </summary>
        public ServiceController GetService(string service)
        {
            // Same scan as CheckService, but returns the matching controller itself, or null after
            // logging that the service does not exist.
            List<ServiceController> listservice = new List<ServiceController>(ServiceController.GetServices());
            foreach (ServiceController s in listservice)
            {
                if (s.ServiceName == service)
                {
                    return s;
                }
            }
            logger.Error(string.Format("The service '{0}' does not exist.", service));

            return null;
        }

        /// <summary>
        /// Check if the service is running.
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        public bool IsRunning(string service)
        {
            // Creating the controller does not touch the service; thanks to && short-circuiting,
            // Status is only read after CheckService found the service.
            ServiceController myService = new ServiceController(service);
            if (CheckService(service) && myService.Status == ServiceControllerStatus.Running)
                return true;

            logger.Info(string.Format("The service '{0}' is not running.", service));
            return false;
        }

        /// <summary>
        /// Check if the service is running.
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        public bool IsRunning(ServiceController service)
        {
            // Reports the Status of the controller passed in and logs the outcome with the same
            // wording as StartService.
            bool isRunning = service.Status == ServiceControllerStatus.Running;
            logger.Info(string.Format("The service '{0}' is {1} running.", service.ServiceName, GetStatusText(isRunning)));
            return isRunning;
        }

        /// <summary>
        /// Check if the database exists.
        /// </summary>
        public bool CheckIfDatabaseExists()
        {
            try
            {
                // Pauses one second before each query.
                Thread.Sleep(1000);
                // Counts rows in pg_database named WelreNix, connecting to the maintenance
                // database postgres so the query works whether or not WelreNix exists.
                StringBuilder strSB = GetStringBuilder("psql.exe", "-d postgres -c \"select count(*) from pg_catalog.pg_database where datname = 'WelreNix'\"");

                var batPath = CreateFile("check.bat", strSB, false);

                string result = ExecuteCommandInDos(batPath, false, true);

                string content = Path.GetFullPath(@".\content\");
                DeleteFile(Path.Combine(content, "check.bat"));
                // psql prints the count under a " count " header and a dash line, right-aligned in
                // the column; Contains skips the echoed batch commands around the table. A count
                // of 0 or a failed connection leaves this text absent and gives false.
                var exists = result.Contains("count \r\n-------\r\n     1");
                if (!exists)
                {
                    logger.Info("Database not located.");
                }
                else
                {
                    logger.Info("Database located successfully.");
                }
                return exists;
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error checking if database exists. Reason: [{0}]", exception.Message));
                return false;
            }
        }

        /// <summary>
        /// Returns the stored database version read from the "Version" table, or 0 when the query,
        /// the parsing or anything else fails.
        /// </summary>
        public int GetDatabaseVersion()
        {
            int version = 0;
            try
            {
                Thread.Sleep(1000);
                StringBuilder strSB = GetStringBuilder("psql.exe", "-d WelreNix -c \"select version from \\\"Version\\\";\"");

                // This check.bat goes hidden into the current directory, not into .\content, and
                // is deleted right after the run.
                var batPath = CreateFile("check.bat", strSB, true, Directory.GetCurrentDirectory());

                string result = ExecuteCommandInDos(batPath, false, true);

                DeleteFile(Path.Combine(Directory.GetCurrentDirectory(), "check.bat"));

                // Index 6 is expected to be the first data row, below the echoed batch lines and
                // psql's header and dash lines; its first two characters are parsed, so " 4" gives
                // 4 and "12" gives 12, while non-numeric text leaves version at 0. Fewer than
                // seven lines or a shorter row throws and also ends at 0.
                int.TryParse(Regex.Split(result, "\r\n")[6].Substring(0, 2), out version);

                logger.Info(string.Format("Database version: {0}", version));

                return version;
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error getting database version. Reason: [{0}]", exception.Message));
                return 0;
            }
        }

        /// <summary>
        /// Backup the C:\pgsql_data data folder in the folder C:\pgsql_data_backup.
        /// </summary>
        /// <returns></returns>
        public bool BackupData()
        {
            // Copies the live data folder to C:\pgsql_data_backup and reports success only when
            // both trees hold the same number of files.
            try
            {
                // No data folder means nothing to back up and counts as failure.
                if (!Directory.Exists("C:\\pgsql_data"))
                    return false;
                // An old backup is deleted first because DirectoryCopy does not overwrite existing
                // files.
                if (Directory.Exists("C:\\pgsql_data_backup"))
                    Directory.Delete("C:\\pgsql_data_backup", true);

                DirectoryCopy("C:\\pgsql_data", "C:\\pgsql_data_backup");

                DirectoryInfo sourceDir = new DirectoryInfo("C:\\pgsql_data");
                DirectoryInfo destDir = new DirectoryInfo("C:\\pgsql_data_backup");

                FileInfo[] sourceFiles = sourceDir.GetFiles("*.*", SearchOption.AllDirectories);
                FileInfo[] destFiles = destDir.GetFiles("*.*", SearchOption.AllDirectories);

                // DirectoryCopy logs its own errors without throwing, so this file count
                // comparison is the only sign of a partial copy; sizes and contents are not
                // compared.
                return destFiles.Length == sourceFiles.Length;
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Unable to backup data. Reason: [{0}]", exception.Message));
                return false;
            }
        }

        /// <summary>
        /// Dumps WelreNix in pg_dump's custom format into fileName; the logger parameter hides the
        /// static logger inside this method.
        /// </summary>
        public bool BackupDatabase(string fileName, Logger logger)
        {
            try
            {
                // cmd's > redirection writes pg_dump's output to the file; the name passes through
                // EscapeBatchArgument so it cannot close the quotes or be expanded as a variable.
                StringBuilder strSB = GetStringBuilder("pg_dump.exe", "-F c WelreNix > \"" + EscapeBatchArgument(fileName) + "\"");

                var batPath = CreateFile("backup.bat", strSB, true, Directory.GetCurrentDirectory());

                string result = ExecuteCommandInDos(batPath);

                DeleteFile(Path.Combine(Directory.GetCurrentDirectory(), "backup.bat"));

                if (result == string.Empty)
                {
                    // An empty standard error alone is not enough: the dump file must also exist
                    // and be non-empty.
                    return File.Exists(fileName) && new FileInfo(fileName).Length > 0;
                }
                logger.Info(string.Format("Unable to backup the database '{0}'.", fileName));
                return false;
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Unable to backup the database '{0}'. Reason: [{1}]", fileName, exception.Message));

                return false;
            }
        }

        /// <summary>
        /// Replaces WelreNix with the contents of fileName after taking a safety dump to backup.pg
        /// in the current directory, and rolls back from that dump when the restore reports errors.
        /// </summary>
        public bool RestoreDatabaseAllData(string fileName, Logger logger, bool error = false)
        {
            string backupFilePath = Path.Combine(Directory.GetCurrentDirectory(), "backup.pg");
            bool result = false;
            try
            {
                // When error is false the safety dump must succeed first; when error is true the
                // expression is simply true, so rollback calls restore directly without dumping
                // again.
                if (!error ? BackupDatabase(backupFilePath, logger) : error)
                {
                    // pg_restore -c drops each object before recreating it from the archive.
                    StringBuilder strSB = GetStringBuilder("pg_restore.exe", "-d WelreNix -c \"" + EscapeBatchArgument(fileName) + "\"");

                    var batPath = CreateFile("restore.bat", strSB, true, Directory.GetCurrentDirectory());

                    string errorOutput = ExecuteCommandInDos(batPath, false);

                    DeleteFile(Path.Combine(Directory.GetCurrentDirectory(), "restore.bat"));

                    // Any text on standard error, warnings included, counts as failure.
                    if (errorOutput == string.Empty)
                    {
                        result = true;
                    }
                    else
                    {
                        // Each failure restores backup.pg again with error set; the counter allows
                        // three nested retries, and their results are not passed back, so this
                        // call still returns false.
                        if (countRestore < 3)
                        {
                            countRestore++;
                            RestoreDatabaseAllData(backupFilePath, logger, true);
                        }

                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Unable to restore all data of the database '{0}'. Reason: [{1}]", fileName, exception.Message));
            }
            // Runs at every level of the retry chain, but only after the nested calls have
            // returned, so backup.pg is still there while they use it.
            DeleteFile(Path.Combine(Directory.GetCurrentDirectory(), "backup.pg"));
            countRestore = 0;
            return result;
        }

        /// <summary>
        /// Restores only the tables in Constants.SettingsTables from fileName into an emptied
        /// database of the current version, rolling back to backup.pg when a table or the final
        /// script fails.
        /// </summary>
        public bool RestoreDatabaseOnlySettings(string fileName, Logger logger)
        {
            string backupFilePath = string.Empty;
            string filePath = string.Empty;
            bool isFileRestored = false;
            try
            {
                // ClearTables dumps the current data to backup.pg and restores an empty schema; an
                // empty path means that failed and nothing else is attempted.
                backupFilePath = ClearTables(GetDatabaseVersion(), logger);
                if (backupFilePath != string.Empty)
                {
                    bool isOneTableNotRestored = false;
                    foreach (string table in Constants.SettingsTables)
                    {
                        // Every successful call returns the same restoreTable.pg path, to which
                        // each table's data is appended, so the last value names the combined
                        // file.
                        filePath = RestoreOneTable(fileName, table);
                        if (filePath == string.Empty)
                        {
                            isOneTableNotRestored = true;
                        }
                    }

                    // One failed table sends the whole database back to the state saved in
                    // backup.pg.
                    if (!isOneTableNotRestored)
                    {
                        // A data-only restore brings no sequence: each id sequence goes on from its table's largest id
                        // (ContactInstallation has no id).
                        File.AppendAllLines(filePath, Constants.SettingsTables.Where(table => table != "ContactInstallation").Select(table =>
                            string.Format("SELECT pg_catalog.setval(pg_catalog.pg_get_serial_sequence('public.\"{0}\"', 'id'), MAX(id)) FROM public.\"{0}\";", table)));
                        // psql runs the combined data file with the sequence updates appended at
                        // its end.
                        StringBuilder strSB = GetStringBuilder("psql.exe", "-d WelreNix -f \"" + filePath + "\"");

                        var batPath = CreateFile("restore.bat", strSB, true, Directory.GetCurrentDirectory());

                        string result = ExecuteCommandInDos(batPath);

                        DeleteFile(Path.Combine(Directory.GetCurrentDirectory(), "restore.bat"));
                        if (result == string.Empty)
                        {
                            isFileRestored = true;
                        }
                        else
                        {
                            RestoreDatabaseAllData(backupFilePath, logger, true);
                        }
                    }
                    else
                    {
                        RestoreDatabaseAllData(backupFilePath, logger, true);
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Unable to restore only settings of the database '{0}'. Reason: [{1}]", fileName, exception.Message));
            }
            // DeleteFile ignores an empty or missing path, so these are harmless when ClearTables
            // failed or no table was restored.
            DeleteFile(backupFilePath);
            DeleteFile(filePath);

            return isFileRestored;
        }

        /// <summary>
        /// Reads the version stored in a custom-format dump without touching any database; returns
        /// -1 when it cannot be found.
        /// </summary>
        public int ReadVersion(string fileName, Logger logger)
        {
            string fileTemp = Path.Combine(Directory.GetCurrentDirectory(), "restore.sql");
            // Set before the try so cleanup has a path even if CreateFile is never reached.
            string batPath = Path.Combine(Directory.GetCurrentDirectory(), "restore.bat");
            var version = -1;

            try
            {
                StringBuilder arguments = new StringBuilder();
                arguments.AppendLine("SET \"PGPASSWORD=" + Constants.USERDB_PASSWORD + "\"");
                // Without -d, pg_restore only converts the archive into a plain SQL script written
                // to restore.sql.
                arguments.AppendLine("\"C:\\pgsql\\bin\\pg_restore.exe\" -f \"" + fileTemp + "\" \"" + EscapeBatchArgument(fileName) + "\"");

                batPath = CreateFile("restore.bat", arguments, true, Directory.GetCurrentDirectory());

                if (ExecuteCommandInDos(batPath) == string.Empty)
                {
                    if (File.Exists(fileTemp) && new FileInfo(fileTemp).Length > 0)
                    {
                        var lines = File.ReadAllLines(fileTemp);
                        for (var i = 0; i < lines.Length; i++)
                        {
                            // Stripping "public." lets schema-qualified and unqualified COPY lines
                            // both match.
                            if (lines[i].Replace("public.", "") == "COPY \"Version\" (id, version) FROM stdin;")
                            {
                                // The line after COPY is the first data row, tab-separated as id
                                // then version, so the second field holds the version.
                                string version_aux = lines[i + 1].Split('\t')[1];
                                // Only the part before the first dot counts: "4.2" gives 4 and "3"
                                // gives 3; a COPY line with no following line or a non-numeric
                                // value throws, leaving -1.
                                version = version_aux.Contains('.') ? System.Convert.ToInt32(version_aux.Split('.')[0]) : System.Convert.ToInt32(version_aux);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error reading version of the file '{0}'. Reason: [{1}]", fileName, exception.Message));
            }

            DeleteFile(batPath);
            DeleteFile(fileTemp);

            return version;
        }

        /// <summary>
        /// Get the application software version.
        /// </summary>
        /// <returns></returns>
        public static string GetSoftwareVersion()
        {
            try
            {
                // GetEntryAssembly can be null in some hosts; the resulting exception is logged
                // and an empty string returned.
                Version version = Assembly.GetEntryAssembly().GetName().Version;
                return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.MajorRevision);
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error getting the software version as is written in the Windows registry. Returning a string empty. Reason: [{0}].", exception.Message));
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the application released software version.
        /// </summary>
        /// <returns></returns>
        public static string GetReleasedSoftwareVersion()
        {
            try
            {
                // GetSoftwareVersion already catches its own errors, so this returns the same
                // text.
                return string.Format("{0}", GetSoftwareVersion());
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error getting the software version. Returning a string empty. Reason: [{0}].", exception.Message));
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the application display version.
        /// </summary>
        /// <returns></returns>
        public static string GetBuildVersion()
        {
            try
            {
                Version version = Assembly.GetEntryAssembly().GetName().Version;
                return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error getting the display version. Returning a string empty. Reason: [{0}].", exception.Message));
                return string.Empty;
            }
        }

        /// <summary>
        /// Create a copy of a directory in a specific location.
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        public static void DirectoryCopy(string sourceDirName, string destDirName)
        {
            // Recursively copies files and subfolders; each level has its own catch, so a failure
            // skips the rest of that folder while the calling level goes on with its other
            // subfolders.
            try
            {
                // Get the subdirectories for the specified directory.
                DirectoryInfo dir = new DirectoryInfo(sourceDirName);
                DirectoryInfo[] dirs = dir.GetDirectories();

                if (!Directory.Exists(destDirName))
                {
                    Directory.CreateDirectory(destDirName);
                }

                // Get the files in the directory and copy them to the new location.
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    string temppath = Path.Combine(destDirName, file.Name);
                    // CopyTo without overwrite throws when the target file already exists.
                    file.CopyTo(temppath);
                }

                foreach (DirectoryInfo subdir in dirs)
                {
                    // Copy subdirectories.
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath);
                }
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error creating a copy of a directory. Reason: [{0}].", exception.Message));
            }
        }

        /// <summary>
        /// Lists the browsers registered for the whole machine: a subkey named exactly FIREFOX.EXE
        /// adds "FF", and any other name adds "IE" once.
        /// </summary>
        public Dictionary<string, string> ObtainCompatibleBrowsers()
        {
            var compatibles = new Dictionary<string, string>();
            try
            {
                var startMenuInternetPath = @"SOFTWARE\Clients\StartMenuInternet";

                // A missing key gives null, and the NullReferenceException it causes is caught,
                // returning an empty dictionary.
                RegistryKey startMenuInternet = Registry.LocalMachine.OpenSubKey(startMenuInternetPath);
                // Example: subkeys FIREFOX.EXE, IEXPLORE.EXE and one other name give the keys FF
                // and IE, since IE is only added once.
                foreach (string browserName in startMenuInternet.GetSubKeyNames().ToList())
                {
                    if (browserName == "FIREFOX.EXE")
                        compatibles.Add("FF", Resources.Mozilla_Firefox_FF);
                    else if (!compatibles.ContainsKey("IE"))
                        compatibles.Add("IE", Resources.Internet_Explorer_IE);
                }
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error getting compatible browsers. Reason: [{0}].", exception.Message));
            }
            return compatibles;
        }

        public string ObtainDefaultBrowserId(Dictionary<string, string> compatibleBrowsers, Logger logger)
        {
            // The configuration file is looked up next to this assembly; opening it is outside the
            // try, so errors there reach the caller.
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ReasonDRManager.exe.config");
            string id = string.Empty;

            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = path
            }, ConfigurationUserLevel.None);

            try
            {
                // A non-empty Browser setting wins over everything read from the registry.
                if (config.AppSettings.Settings["Browser"] != null)
                {
                    id = config.AppSettings.Settings["Browser"].Value;
                }

                if (string.IsNullOrEmpty(id))
                {
                    string registerKeyValue = string.Empty;

                    try
                    {
                        RegistryKey currentUser = Registry.CurrentUser.OpenSubKey(@"Software\Clients\StartMenuInternet");
                        // GetValue(null) reads the key's default value, the current user's browser
                        // choice; a missing key or value throws NullReferenceException, which is
                        // logged and leaves registerKeyValue empty.
                        registerKeyValue = currentUser.GetValue(null).ToString();
                    }
                    catch (NullReferenceException)
                    {
                        logger.Error("Could not determine default browser.Selecting one from the list of available browsers.");
                    }

                    // Without a Firefox choice the fallback prefers IE, then FF, from the
                    // compatible list; with neither the id stays empty.
                    if (registerKeyValue == "FIREFOX.EXE")
                        id = "FF";
                    else if (compatibleBrowsers.ContainsKey("IE"))
                        id = "IE";
                    else if (compatibleBrowsers.ContainsKey("FF"))
                        id = "FF";
                }
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error getting default browser ID. Reason: [{0}].", exception.Message));
            }
            return id;
        }

        /// <summary>
        /// Writes the Browser setting into the configuration file next to this assembly; a missing
        /// Browser entry makes the indexer return null, so the call fails and returns false.
        /// </summary>
        public bool SetBrowser(string browser)
        {
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ReasonDRManager.exe.config");

                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
                {
                    ExeConfigFilename = path
                }, ConfigurationUserLevel.None);

                config.AppSettings.Settings["Browser"].Value = browser;
                config.Save();
                return true;
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error setting the browser '{0}'. Reason: [{1}].", browser, exception.Message));
                return false;
            }
        }

        /// <summary>
        /// Returns the executable path registered under App Paths for FIREFOX.EXE when browser is
        /// "FF", and for IEXPLORE.EXE for any other value; empty when not found.
        /// </summary>
        public string GetBrowserPath(string browser)
        {
            string appPathKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths";
            // Opened outside the try, but a null result only throws inside it at GetSubKeyNames,
            // where it is caught.
            RegistryKey localRegisterKey = Registry.LocalMachine.OpenSubKey(appPathKey);
            try
            {
                string executableName = browser == "FF" ? "FIREFOX.EXE" : "IEXPLORE.EXE";
                var subKeyNames = new List<string>(localRegisterKey.GetSubKeyNames());

                if (subKeyNames.Contains(executableName, StringComparer.InvariantCultureIgnoreCase))
                {
                    foreach (var keyName in subKeyNames)
                    {
                        if (keyName.Equals(executableName, StringComparison.OrdinalIgnoreCase))
                        {
                            using (var key = localRegisterKey.OpenSubKey(keyName))
                            {
                                // The key's default value holds the full path of the executable.
                                if (key != null && key.GetValue(string.Empty) != null)
                                    return key.GetValue(string.Empty).ToString();
                            }
                        }
                    }
                }

                return string.Empty;
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error getting path of the browser '{0}'. Reason: [{1}].", browser, exception.Message));
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the comtrade trigger based on the file name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetComtradeTrigger(string name)
        {
            // Expects at least three comma-separated fields: yyMMdd, HHmmss followed by a
            // fraction, and an offset that is either a single number or two numbers joined by 'h'.
            var parts = name.Split(',');
            int localFraction = 0, utcFraction = 0;

            // Two-digit years are taken as 2000 plus the value.
            var year = Convert.ToInt32(parts[0].Substring(0, 2)) + 2000;
            var month = Convert.ToInt32(parts[0].Substring(2, 2));
            var day = Convert.ToInt32(parts[0].Substring(4, 2));

            var hour = Convert.ToInt32(parts[1].Substring(0, 2));
            var minute = Convert.ToInt32(parts[1].Substring(2, 2));
            var second = Convert.ToInt32(parts[1].Substring(4, 2));
            // The fraction is everything after the six time digits, copied verbatim; "1030451234"
            // gives 10:30:45 and fraction "1234".
            var fraction = parts[1].Substring(6);

            // Example: "5h30" sets local 5 and utc 30; "-3" sets only local -3 and leaves utc at
            // 0.
            var localTimeUtcTime = parts[2].Split('h');
            if (localTimeUtcTime.Length > 1)
            {
                localFraction = Convert.ToInt32(localTimeUtcTime[0]);
                utcFraction = Convert.ToInt32(localTimeUtcTime[1]);
            }
            else
            {
                localFraction = Convert.ToInt32(parts[2]);
            }

            var dt = new DateTime(year, month, day, hour, minute, second);

            string dt_str = dt.ToString("yyyy-MM-ddTHH:mm:ss");
            string dtGenerated = string.Empty;
            // D2 pads to two digits and keeps the sign, so 5 and 30 give ".1234+0530", while -3
            // and 0 give ".1234-0300" with no added '+'.
            if (localFraction > -1)
                dtGenerated = string.Format("{0}.{1}+{2,2:D2}{3,2:D2}", dt_str, fraction, localFraction, utcFraction);
            else
                dtGenerated = string.Format("{0}.{1}{2,2:D2}{3,2:D2}", dt_str, fraction, localFraction, utcFraction);

            return dtGenerated;
        }

        /// <summary>
        /// Formats a DateTime the same way as the string overload, with fraction 0 and both offsets
        /// 0, so the text always ends ".0+0000".
        /// </summary>
        public static string GetComtradeTrigger(DateTime date)
        {
            int localFraction = 0, utcFraction = 0;
            string dt_str = date.ToString("yyyy-MM-ddTHH:mm:ss");
            string dtGenerated = string.Empty;
            if (localFraction > -1)
                dtGenerated = string.Format("{0}.{1}+{2,2:D2}{3,2:D2}", dt_str, 0, localFraction, utcFraction);
            else
                dtGenerated = string.Format("{0}.{1}{2,2:D2}{3,2:D2}", dt_str, 0, localFraction, utcFraction);

            return dtGenerated;
        }

        public static string GetComtradeName(DateTime date)
        {
            // Commas inside the custom format are literal, so the result is the six-digit date, a
            // comma, the six-digit time, then ",0,,,".
            return string.Format("{0:yyMMdd,HHmmss},0,,,", date);
        }

        /// <summary>
        /// Reads a date from whitespace-separated fields counted back from lastPosition: month name
        /// at -4 looked up in Constants.Months, day at -3, H:m:s at -2, year at -1.
        /// </summary>
        public static DateTime GetComtradeDateTime(string[] text, int lastPosition)
        {
            int year = Convert.ToInt32(text[lastPosition - 1]);
            int month = Constants.Months[text[lastPosition - 4]];
            int day = Convert.ToInt32(text[lastPosition - 3]);
            string[] time = text[lastPosition - 2].Split(':');
            int hour = Convert.ToInt32(time[0]);
            int minute = Convert.ToInt32(time[1]);
            int second = Convert.ToInt32(time[2]);

            return new DateTime(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Returns the last field of the first line whose date, rebuilt as a COMTRADE name, equals
        /// comtradeName; empty when no line matches.
        /// </summary>
        public static string GetComfedeFile(string comtradeName, string[] lines)
        {
            foreach (string line in lines.ToList())
            {
                // An empty separator array splits on any whitespace, and RemoveEmptyEntries drops
                // runs of spaces.
                string[] parts = line.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
                int lastPosition = parts.Length - 1;
                // Matching is to the second, since GetComtradeName writes no fraction; a line
                // without the expected fields throws, and the exception is not caught here.
                string fileComtradeName = GetComtradeName(GetComtradeDateTime(parts, lastPosition));

                if (fileComtradeName == comtradeName)
                {
                    return parts[lastPosition];
                }
            }
            return string.Empty;
        }

        private void ReloadDatabaseConfiguration()
        {
            try
            {
                // Building the batch first writes the password file; then the service is stopped,
                // the configuration files are written into .\content, and the batch runs before
                // the service is started again.
                StringBuilder strSB = PostgresService();
                StopService("postgresql-9.3");
                LoadFiles();
                var batPath = CreateFile("postgres.bat", strSB);
                // The results of the batch and of the service calls are not checked; only
                // exceptions are logged.
                ExecuteCommandInDos(batPath, true);
                StartService("postgresql-9.3");
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error reloading database configuration. Reason: [{0}].", exception.Message));
            }
        }

        /// <summary>
        /// Returns psql's standard error for the named script, or "error" when the resource cannot
        /// be found or an exception occurs, which stops UpdateDatabase's chain.
        /// </summary>
        private string RunUpdate(string path, string scriptName, string[] resourceNames)
        {
            string resultado = "error";
            string scriptPath = Path.Combine(path, scriptName);
            try
            {
                // The script is written to .\content under its resource name before psql reads it
                // with -f.
                if (LoadFile(CreateStream(resourceNames.FirstOrDefault(o => o.Contains(scriptName))), scriptName))
                {
                    StringBuilder strSB = GetStringBuilder("psql.exe", "-d WelreNix -f \"" + scriptPath + "\"");

                    // update.bat is visible and stays in .\content until DeleteFiles runs.
                    var batPath = CreateFile("update.bat", strSB, false);

                    resultado = ExecuteCommandInDos(batPath);

                }
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error updating database '{0}'. Reason: [{1}]", scriptPath, exception.Message));
            }
            return resultado;
        }

        /// <summary>
        /// Extracts one table's data as SQL from the backup and appends it to restoreTable.pg,
        /// returning that path on success or an empty string otherwise.
        /// </summary>
        private string RestoreOneTable(string backupFile, string tableName)
        {
            try
            {
                string fileTemp = Path.Combine(Directory.GetCurrentDirectory(), "restoreTable.pg");
                string tableFile = Path.Combine(Directory.GetCurrentDirectory(), "restoreOneTable.pg");
                StringBuilder strSB = new StringBuilder();
                strSB.AppendLine("SET \"PGPASSWORD=" + Constants.USERDB_PASSWORD + "\"");
                // --data-only --table writes only that table's rows, as COPY statements, into a
                // scratch file; no database is touched.
                strSB.AppendLine("\"C:\\pgsql\\bin\\pg_restore.exe\" --data-only --table=\"" + EscapeBatchArgument(tableName) + "\" -f \"" + tableFile + "\" \"" + EscapeBatchArgument(backupFile) + "\"");
                // cmd's type with >> appends the scratch output, so successive calls collect every
                // table in one file, and the scratch file is then removed.
                strSB.AppendLine("type \"" + tableFile + "\" >> \"" + fileTemp + "\"");
                strSB.AppendLine("del \"" + tableFile + "\"");

                var batPath = CreateFile("restore.bat", strSB, true, Directory.GetCurrentDirectory());

                string result = ExecuteCommandInDos(batPath);

                DeleteFile(Path.Combine(Directory.GetCurrentDirectory(), "restore.bat"));

                // Success needs an empty standard error and a non-empty combined file.
                if (result == string.Empty && File.Exists(fileTemp) && new FileInfo(fileTemp).Length > 0)
                {
                    strSB = GetStringBuilder("pg_restore.exe", "-f \"" + fileTemp + "\" -t \"" + EscapeBatchArgument(tableName) + "\"");

                    batPath = CreateFile("restore.bat", strSB, true, Directory.GetCurrentDirectory());

                    ExecuteCommandInDos(batPath);

                    DeleteFile(Path.Combine(Directory.GetCurrentDirectory(), "restore.bat"));

                    return fileTemp;
                }
                else
                {
                    logger.Info(string.Format("Unable to restore the table '{0}' of the backup '{1}'.", tableName, backupFile));
                    return string.Empty;
                }
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error restoring the table '{0}' of the backup '{1}'. Reason: [{2}]", tableName, backupFile, exception.Message));
                return string.Empty;
            }
        }

        /// <summary>
        /// Every script it builds sets PGPASSWORD in the batch's own environment so the tool does
        /// not prompt, then runs the tool as user postgres against localhost; parameters go in
        /// unchanged, so callers quote their own paths.
        /// </summary>
        private StringBuilder GetStringBuilder(string app, string parameters)
        {
            StringBuilder strSB = new StringBuilder();
            // The quotes around the whole assignment keep trailing spaces out of the value.
            strSB.AppendLine("SET \"PGPASSWORD=" + Constants.USERDB_PASSWORD + "\"");
            strSB.AppendLine("\"C:\\pgsql\\bin\\" + app + "\" -U postgres -h localhost " + parameters);
            return strSB;
        }

        /// <summary>
        /// Saves the current database to backup.pg, restores the empty dump embedded for this
        /// version over it, and clears two more tables; returns the backup path only when all three
        /// steps report no error.
        /// </summary>
        private string ClearTables(int version, Logger logger)
        {
            string path = string.Empty;
            string backupPath = Path.Combine(Directory.GetCurrentDirectory(), "backup.pg");
            string[] names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            // Version 4 gives "WelreNix_db_v04.dump"; version 12 gives "WelreNix_db_v012.dump".
            string scriptName = string.Format("WelreNix_db_v0{0}.dump", version);
            var content = Path.GetFullPath(@".\content\");

            if (BackupDatabase(backupPath, logger))
            {
                if (LoadFile(CreateStream(names.FirstOrDefault(o => o.Contains(scriptName))), scriptName))
                {
                    var scriptPath = Path.Combine(content, scriptName);

                    // pg_restore -c drops and recreates the objects from the embedded dump,
                    // replacing the existing data.
                    StringBuilder strSB = GetStringBuilder("pg_restore.exe", "-d WelreNix -c \"" + scriptPath + "\"");

                    var batPath = CreateFile("clear.bat", strSB, false, Directory.GetCurrentDirectory());

                    if (ExecuteCommandInDos(batPath) == string.Empty)
                    {
                        DeleteFile(scriptPath);
                        // Both DELETE statements run in one psql -c call; the tables are
                        // double-quoted because their names are mixed case.
                        strSB = GetStringBuilder("psql.exe", " -d WelreNix -c \"DELETE FROM \\\"EquipmentPoolManagerConfig\\\";DELETE FROM \\\"FaultLocationAlgorithm\\\";\"");

                        batPath = CreateFile("clear.bat", strSB, false, Directory.GetCurrentDirectory());

                        if (ExecuteCommandInDos(batPath) == string.Empty)
                            path = backupPath;

                        DeleteFile(Path.Combine(Directory.GetCurrentDirectory(), "clear.bat"));
                    }
                }
            }
            return path;
        }

        private static Stream CreateStream(string resourceName)
        {
            // Null or empty names give null, which LoadFile treats as "not found".
            return string.IsNullOrEmpty(resourceName) ? null : Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
        }

        /// <summary>
        /// Copies a whole resource stream into .\content under fileName, overwriting any existing
        /// file; returns false for a null stream, and logs and returns false on any error, such as
        /// a missing content folder.
        /// </summary>
        private static bool LoadFile(Stream stream, string fileName)
        {
            try
            {
                if (stream != null)
                {
                    StreamReader reader = new StreamReader(stream);

                    // The stream length sets both the buffer size of the new file and the size of
                    // the byte array.
                    using (var fileStream = File.Create(Path.Combine(Path.GetFullPath(@".\content\"), fileName), (int)reader.BaseStream.Length))
                    {
                        byte[] bytesInStream = new byte[reader.BaseStream.Length];
                        reader.BaseStream.Read(bytesInStream, 0, bytesInStream.Length);
                        fileStream.Write(bytesInStream, 0, bytesInStream.Length);
                        fileStream.Close();
                        reader.BaseStream.Close();
                        reader.Close();
                    }
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error loading the file '{0}'. Reason: [{1}]", fileName, exception.Message));
                return false;
            }
        }

        /// <summary>
        /// Writes the database password as the only line of a hidden file in .\content and returns
        /// its full path for initdb's --pwfile.
        /// </summary>
        private string CreateUserFile()
        {
            StringBuilder arguments = new StringBuilder();
            arguments.Append(Constants.USERDB_PASSWORD);

            return CreateFile("user", arguments);
        }

        /// <summary>
        /// A missing or empty path does nothing, and delete failures are only logged, so cleanup
        /// never throws.
        /// </summary>
        private void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error deleting the file '{0}'.Reason: [{1}].", path, exception.Message));
            }
        }

        /// <summary>
        /// Make a value safe to place inside a quoted argument of a batch file.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeBatchArgument(string value)
        {
            if (value == null)
                return null;
            // Removes every double quote so the value cannot end the quotes around it, and doubles
            // % so cmd reads it as a literal percent sign instead of a variable: 50%a"b becomes
            // 50%%ab.
            return value.Replace("\"", string.Empty).Replace("%", "%%");
        }

        /// <summary>
        /// Get the text of the service status.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private string GetStatusText(bool status)
        {
            // An empty string for true makes log lines read "is  running", and false gives "is not
            // running".
            return status ? string.Empty : "not";
        }

        /// <summary>
        /// Called only after the last update script has run, whatever that script reported.
        /// </summary>
        private void LoggingUpdateDatabase(int databaseVersion, int version)
        {
            logger.Info(string.Format("Database successfully updated from version {0} to version {1}.", databaseVersion, version));
        }
    }
}
