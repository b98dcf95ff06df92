/*
 * Starts the Configuration Tool (Conftool), an external tool installed in the ConfigurationTool
 * folder beside the program (where PluginsManagementViewModel keeps its plug-ins).
 * Execute returns an error text for the user, or an empty string when the tool was started.
 */
using System;
using System.Diagnostics;
using System.IO;
using NLog;
using WelreNix.Util.Properties;

namespace WelreNix.Useful
{
    public class ConfigurationTool
    {
        private const string EXECUTABLE = "ConfTool.exe";
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public string Execute()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigurationTool", EXECUTABLE);
            if (!File.Exists(path))
            {
                return Resources.The_executable_file_is_not_found;
            }
            try
            {
                Process.Start(new ProcessStartInfo(path) { WorkingDirectory = Path.GetDirectoryName(path) });
                return string.Empty;
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Unable to execute '{0}'. Reason: [{1}]", path, exception.Message));
                return Resources.Unable_to_execute_the_Conftool_The_tool_requires_Internet_Explorer_version_8_0_or_later_or_Firefox_version_17_0_or_later;
            }
        }
    }
}
