/*
 * xUnit tests that run the installer wizard's view model and the VerifyInstalledPrograms checks
 * against the real machine. They cover assembly metadata, the uninstall text binding, refusing to
 * close, the Windows uninstall registry and a local PostgreSQL server. The tests share the
 * "Database" collection, so xUnit never runs them in parallel with other tests in that collection.
 * The registry and database tests create their own key or database and remove it in finally
 * blocks, so a failing assertion leaves nothing behind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Npgsql;
using Services;
using WelreNix.InstallerWizard;
using WelreNix.InstallerWizard.ViewModel;
using WelreNix.Util;
using WelreNix.Util.Properties;
using Xunit;

namespace LanreTor.Tests
{
    [Collection("Database")]
    public class WizardTests
    {
        /// <summary>
        /// Stub message service that appends error and info texts to Shown in call order;
        /// confirmation and question prompts always answer Cancel, and every dialog returns an
        /// empty path.
        /// </summary>
        private class MessageBoxRecorder : IMessageBoxService
        {
            public readonly List<string> Shown = new List<string>();
            public void ShowErrorMessage(string message) => Shown.Add(message);
            public void ShowInfoMessage(string message) => Shown.Add(message);
            public MessageBoxResult ShowConfirmationMessage(string message) => MessageBoxResult.Cancel;
            public MessageBoxResult ShowQuestionMessage(string message, bool cancelbutton) => MessageBoxResult.Cancel;
            public string OpenFileDialog(string extension, string filter) => string.Empty;
            public string SaveFileDialog(string extension, string filter, string defaultName, string defaultDirectory) => string.Empty;
            public string SelectFolderDialog(string defaultDirectory) => string.Empty;
        }

        [Fact]
        public void WizardAssemblyNamesItsMutexAndCarriesACompatibleVersion()
        {
            var assembly = typeof(MainWindowViewModel).Assembly;
            var version = assembly.GetName().Version;
            // Reads the first GuidAttribute directly, so an assembly without one fails here with
            // IndexOutOfRangeException rather than an assertion message.
            Assert.NotEmpty(((GuidAttribute)assembly.GetCustomAttributes(typeof(GuidAttribute), false)[0]).Value);
            Assert.Equal(5, Constants.CompatibleVersions[$"{version.Major}.{version.Minor}.{version.Build}"]);
        }

        [Fact]
        public void UninstallTextFollowsIsQuadeDexAndNotifiesItsBinding()
        {
            var viewModel = new MainWindowViewModel();
            var changed = new List<string>();
            // Recording every property name lets the last assertion prove that setting IsQuadeDex
            // raises exactly one notification, for UninstallWelreNix.
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.Equal(Resources.Uninstall_RPV_Manager, viewModel.UninstallWelreNix);
            viewModel.IsQuadeDex = true;
            Assert.Equal(Resources.Uninstall_Reason_DR_Manager, viewModel.UninstallWelreNix);
            Assert.Equal(new[] { nameof(MainWindowViewModel.UninstallWelreNix) }, changed);
        }

        [Fact]
        public void ClosingIsRefusedWithAMessageOnlyWhileAJobRuns()
        {
            var messages = new MessageBoxRecorder();
            // Registered before the view model is built, so the view model's refusal message lands
            // in the recorder.
            ServiceContainer.Instance.AddService<IMessageBoxService>(messages);
            var viewModel = new MainWindowViewModel();
            // A true result refuses the close: false and silent while idle, true with exactly one
            // message once ProcessRunning is set.
            Assert.False(viewModel.ClosingWindow());
            Assert.Empty(messages.Shown);
            viewModel.ProcessRunning = true;
            Assert.True(viewModel.ClosingWindow());
            Assert.Equal(new[] { Resources.Unable_to_exit_There_are_some_process_in_running }, messages.Shown);
        }

        [Fact]
        public void RegistryCheckComparesTheVersionAndGivesTheUninstallString()
        {
            // The GUID suffix gives each run its own key name, so no other entry can match;
            // writing under HKLM needs elevated rights.
            string name = "WizardTests " + Guid.NewGuid().ToString("N");
            string keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + name;
            using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                // DisplayName carries an extra " Manager" suffix, yet the test expects IsInstalled
                // to find the entry by the bare name.
                key.SetValue("DisplayName", name + " Manager");
                key.SetValue("DisplayVersion", "9.3.0");
                key.SetValue("UninstallString", "MsiExec.exe /I{0A1B}");
            }
            try
            {
                var programs = new VerifyInstalledPrograms();
                Assert.True(programs.IsInstalled(name, "9.3.0"));
                // The same entry checked with another version must not count as installed.
                Assert.False(programs.IsInstalled(name, "9.2.0"));
                Assert.Equal("MsiExec.exe /I{0A1B}", programs.GetPathUninstall(name));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyPath);
            }
        }

        // The shipped script run by psql on the local server (PGHOST, PGPASSWORD); the product's
        // connection is kept, with a wrong, then the server's password in place of the installed one.
        [Fact]
        public void TableCheckPassesOnlyOnTheShippedDatabase()
        {
            var programs = new VerifyInstalledPrograms(Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1");
            var settings = new NpgsqlConnectionStringBuilder(programs.connection.ConnectionString);
            Assert.Equal(Constants.USERDB_PASSWORD, settings.Password);
            // The connection property is replaced through reflection so the check can be run with
            // other credentials.
            var connection = typeof(VerifyInstalledPrograms).GetProperty("connection");
            settings.Password = "not the password";
            connection.SetValue(programs, new NpgsqlConnection(settings.ConnectionString));
            // A rejected password must make the check return false rather than throw.
            Assert.False(programs.CheckTablesDB());
            settings.Password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "postgres";
            connection.SetValue(programs, new NpgsqlConnection(settings.ConnectionString));
            string script = Path.GetTempFileName();
            var util = typeof(Utility).Assembly;
            // Single throws unless exactly one embedded resource name contains the backup file
            // name; the script is copied to a temp file for psql to read.
            using (var resource = util.GetManifestResourceStream(util.GetManifestResourceNames().Single(n => n.Contains(Constants.WELRENIX_BACKUP_FILE))))
            using (var file = File.Create(script))
                resource.CopyTo(file);
            try
            {
                // Dropping first lets the script build the database on a clean server.
                Execute(settings, "postgres", "DROP DATABASE IF EXISTS \"WelreNix\"");
                // -X skips the user's psqlrc and DATABASE_NAME is handed to the script;
                // UseShellExecute must be false for the environment variable to apply.
                var psql = new ProcessStartInfo("psql", $"-X -q -h {settings.Host} -U postgres -d postgres -v DATABASE_NAME=WelreNix -f \"{script}\"") { UseShellExecute = false };
                psql.EnvironmentVariables["PGPASSWORD"] = settings.Password;
                using (var process = Process.Start(psql))
                    process.WaitForExit();
                // psql's exit code is not checked; this table check is what decides the test.
                Assert.True(programs.CheckTablesDB());
                // Removing one expected table must turn the check false.
                Execute(settings, "WelreNix", "DROP TABLE \"Version\"");
                Assert.False(programs.CheckTablesDB());
            }
            finally
            {
                Execute(settings, "postgres", "DROP DATABASE IF EXISTS \"WelreNix\"");
                File.Delete(script);
            }
        }

        private static void Execute(NpgsqlConnectionStringBuilder settings, string database, string sql)
        {
            // Copies the settings with only the database changed, so the caller's builder is left
            // as it was; one statement per call.
            using (var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(settings.ConnectionString) { Database = database }.ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
