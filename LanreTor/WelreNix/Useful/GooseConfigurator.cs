/*
 * Starts the Goose Configurator, an external tool installed beside the program, and keeps its
 * process so the main window can tell whether it still runs. Execute returns an error text for
 * the user, or an empty string when the tool was started.
 */
using System;
using System.Diagnostics;
using System.IO;
using NLog;
using WelreNix.Util.Properties;

namespace WelreNix.Useful
{
    public class GooseConfigurator
    {
        private const string EXECUTABLE = "GooseConfigurator.exe";
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private Process process;

        public string Execute()
        {
            if (process != null && !process.HasExited)
            {
                return Resources.Goose_Configurator_is_already_running;
            }
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, EXECUTABLE);
            if (!File.Exists(path))
            {
                return Resources.The_executable_file_is_not_found;
            }
            try
            {
                process = Process.Start(new ProcessStartInfo(path) { WorkingDirectory = Path.GetDirectoryName(path) });
                return string.Empty;
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Unable to execute '{0}'. Reason: [{1}]", path, exception.Message));
                return Resources.Unable_to_execute_Goose_Configurator;
            }
        }

        public Process GetProcess()
        {
            return process;
        }
    }
}
