/*
 * Reads data from a remote recorder by running shell commands over SSH. GetRecordsList and
 * GetSOEList get a /data/{type}/ folder from GetDataDirectory and a find/ls command from
 * GetListRecordsCommand, run it and parse the listing. GetRecordsList turns each usable line into
 * a Comtrade entry. GetFirmwareVersion reads a file on the device. ReceiveConfiguration runs a
 * packing command on the device, downloads cfg.tar and unpacks it locally. Every method that
 * contacts the device builds its own connection from the equipment's host and credentials.
 */
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Useful;
using LanreTor.Useful.Enum;
using WelreNix.Util;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanreTor.Domain.Service
{
    public class ReadDR60
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string LS_COMMAND = "/bin/ls";
        private const string FIND_COMMAND = "/usr/bin/find";

        /// <summary>
        /// Entries come in the order ls -t prints them, which is by modification time. Only lines
        /// that yield a trigger string become records and count toward limit, so a limit of 0
        /// returns an empty list.
        /// </summary>
        public static List<Model.Comtrade.Comtrade> GetRecordsList(Model.Equipment.Equipment equipment, string type, int time, int limit, string typeDetails = null)
        {
            var records = new List<Model.Comtrade.Comtrade>();
            var directory = GetDataDirectory(type);

            var sshConnection = new SSHConnection(equipment.HostOrIp, equipment.WebUser, equipment.WebPassword);
            sshConnection.Connect();

            string listRecords = string.Empty;
            string command = GetListRecordsCommand(type, directory);

            // Parsing happens only if the folder exists, the command succeeds and it prints
            // something; otherwise the empty list is returned after disconnecting.
            if (sshConnection.FileExists(directory) && sshConnection.RunCommand(command, ref listRecords) == Result.Success && listRecords != string.Empty)
            {
                foreach (var record in listRecords.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (records.Count >= limit)
                        break;

                    Model.Comtrade.Comtrade comtrade = new Model.Comtrade.Comtrade();

                    string trigger = string.Empty;
                    if (type == "soe")
                    {
                        // Splitting on an empty separator array splits on whitespace. The last
                        // field is the file name, and the whole array goes to
                        // Utility.GetComtradeDateTime together with that index.
                        string[] register = record.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
                        int index = register.Length - 1;

                        if (register[index].Contains(".ced"))
                        {
                            DateTime dateTime = Utility.GetComtradeDateTime(register, index);
                            comtrade.Name = Utility.GetComtradeName(dateTime);
                            trigger = Utility.GetComtradeTrigger(dateTime);
                        }
                    }
                    else if (record.Contains(".dat"))
                    {
                        int directoryLength = directory.Length;
                        // Strips the folder prefix and the four-character extension. With
                        // directory /data/fault/ (12 characters) and record /data/fault/REC001.dat
                        // (22 characters), Substring(12, 6) gives REC001. This relies on find
                        // printing paths that start with the directory it was given.
                        comtrade.Name = record.Substring(directoryLength, record.Length - directoryLength - 4);
                        trigger = Utility.GetComtradeTrigger(comtrade.Name);
                    }

                    if (trigger != string.Empty)
                    {
                        // A record whose trigger doesn't parse under the invariant culture is
                        // still added, just without Trigger and TriggerUtc.
                        if (DateTime.TryParse(trigger, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime))
                        {
                            comtrade.Trigger = dateTime;
                            comtrade.TriggerUtc = trigger;
                        }

                        // fault and waveform both map to AvailableTypes.Fault. Any other type
                        // takes the enum value whose string value equals it, and the last match
                        // wins; with no match, Type keeps its default.
                        if (type == "fault" || type == "waveform")
                            comtrade.Type = AvailableTypes.Fault;
                        else
                            foreach (AvailableTypes availableType in System.Enum.GetValues(typeof(AvailableTypes)).Cast<AvailableTypes>().Where(availableTypes => availableTypes.GetStringValue() == type))
                                comtrade.Type = availableType;

                        comtrade.EquipmentId = equipment.Id;
                        records.Add(comtrade);
                    }
                }
            }

            sshConnection.Disconnect();
            return records;
        }

        /// <summary>
        /// Returns the raw SOE lines, or null when the folder is missing, the command fails or it
        /// prints nothing. Empty entries are kept, so a trailing newline gives a final empty
        /// string. The finally block disconnects on both return paths.
        /// </summary>
        public static string[] GetSOEList(Model.Equipment.Equipment equipment)
        {
            SSHConnection sshConnection = new SSHConnection(equipment.HostOrIp, equipment.WebUser, equipment.WebPassword);
            sshConnection.Connect();

            string listRecords = string.Empty;
            string directory = GetDataDirectory("soe");
            string command = GetListRecordsCommand("soe", directory);

            try
            {
                if (sshConnection.FileExists(directory) && sshConnection.RunCommand(command, ref listRecords) == Result.Success && listRecords != string.Empty)
                    return listRecords.Split('\n');

                return null;
            }
            finally
            {
                sshConnection.Disconnect();
            }
        }

        /// <summary>
        /// Only writes a debug log entry; it neither contacts the device nor changes the equipment.
        /// </summary>
        public static void LoadEquipmentStatus(Model.Equipment.Equipment equipment)
        {
            Logger.Debug("Requesting equipment status. Equipment Name: {0}, Equipment Address: {1}.",
                         equipment.Name, equipment.HostOrIp);
        }

        /// <summary>
        /// Returns the trimmed output of cat /etc/fwver. It returns an empty string if the
        /// connection fails and null if an exception is thrown. The command's result code isn't
        /// checked.
        /// </summary>
        public static string GetFirmwareVersion(Model.Equipment.Equipment equipment)
        {
            Logger.Debug("Requesting firmware version from: " + equipment.Name);

            try
            {
                SSHConnection sshConnection = new SSHConnection(equipment.HostOrIp, equipment.WebUser, equipment.WebPassword);
                string response = string.Empty;

                if (sshConnection.Connect() == Result.Success)
                {
                    sshConnection.RunCommand("sudo cat /etc/fwver", ref response);
                    sshConnection.Disconnect();
                }

                return response.Trim();
            }
            catch (Exception e)
            {
                Logger.ErrorException($"Error getting firmware version from: {equipment.Name}.", e);
                return null;
            }
        }

        public static string ReceiveConfiguration(Model.Equipment.Equipment equipment)
        {
            Logger.Debug("Receiving configuration from:  " + equipment.HostOrIp);

            // The extraction folder name holds the host and a timestamp down to milliseconds, so
            // repeated calls for one host get different folders.
            string temp = System.IO.Path.Combine(Constants.TEMP_PATH, "tmp_" + equipment.HostOrIp + DateTime.Now.ToString("_ddMMyyyy_HHmmss.fff"));
            string cfg = System.IO.Path.Combine(temp, "cfg");

            // Deletes the whole TEMP_PATH tree, including what earlier calls for any equipment
            // left there, before recreating it; a failed delete is only logged.
            if (System.IO.Directory.Exists(Constants.TEMP_PATH))
            {
                try
                {
                    System.IO.Directory.Delete(Constants.TEMP_PATH, true);
                }
                catch (Exception e)
                {
                    Logger.ErrorException($"Error deleting files in Temp: {equipment.HostOrIp}.", e);
                }
            }
            System.IO.Directory.CreateDirectory(Constants.TEMP_PATH);

            SSHConnection sshConnection = null;
            string source = "cfg.tar";
            string fileName = "cfg" + DateTime.Now.ToString("_ddMMyyyy_HHmmss.fff") + ".tar";
            string destiny = System.IO.Path.Combine(Constants.TEMP_PATH, fileName);
            string response = string.Empty;

            try
            {
                sshConnection = new SSHConnection(equipment.HostOrIp, equipment.WebUser, equipment.WebPassword);
                string command = "sudo /bin/downloadconfig";
                string output = string.Empty;

                if (sshConnection.Connect() == Result.Success)
                {
                    if (sshConnection.RunCommand(command, ref output) == Result.Success)
                    {
                        // Each step runs only if the one before it succeeded: connect, run
                        // downloadconfig, fetch cfg.tar into TEMP_PATH, extract it into temp. Any
                        // failure leaves response empty.
                        if (sshConnection.ReceiveFile(source, destiny) == Result.Success)
                        {
                            if (Utility.ExtractTar(destiny, temp))
                            {
                                // The result is the path temp/cfg/cfg.cid, but only if extraction
                                // actually produced that file.
                                response = System.IO.Path.Combine(cfg, "cfg.cid");

                                if (!System.IO.File.Exists(response))
                                    response = string.Empty;
                            }

                            // The tar is removed whether or not extraction worked; the extracted
                            // folder stays for the caller.
                            System.IO.File.Delete(destiny);
                        }
                    }
                    sshConnection.Disconnect();
                }
            }
            catch(Exception e)
            {
                // The exception is logged, the connection is closed if still open, and response is
                // returned as set so far.
                Logger.ErrorException($"Error receiving configuration from: {equipment.HostOrIp}.", e);
                if (sshConnection != null && sshConnection.IsConnected)
                    sshConnection.Disconnect();
            }
            return response;
        }

        /// <summary>
        /// Gets the data folder of the given type: /data/{type}/
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>System.String.</returns>
        private static string GetDataDirectory(string type)
        {
            return $"/data/{type}/";
        }

        /// <summary>
        /// Gets the command to list the records.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="directory">The directory.</param>
        /// <returns>System.String.</returns>
        private static string GetListRecordsCommand(string type, string directory)
        {
            try
            {
                // Turns each embedded single quote into '\'' and wraps the result in single quotes
                // so the shell sees one word: /data/fault/ becomes '/data/fault/'.
                string quotedDirectory = "'" + directory.Replace("'", "'\\''") + "'";

                // The escaped asterisks reach find as patterns rather than shell globs. With -exec
                // and +, ls receives many paths per run, and {"{}"} interpolates to the literal {}
                // placeholder. SOE lists *.ced.* files with ls -et, and other types list *.dat
                // with ls -t, both under sudo.
                if (type == "soe")
                    return $"sudo {FIND_COMMAND} {quotedDirectory} -name \\*.ced.\\* -exec {LS_COMMAND} -et {"{}"} +";

                return $"sudo {FIND_COMMAND} {quotedDirectory} -name \\*.dat -exec {LS_COMMAND} -t {"{}"} +";
            }
            catch(Exception ex)
            {
                Logger.Error(ex, $"Unable to get command to list records for {type} type. Reason: {ex.Message}");
                return string.Empty;
            }
        }
    }
}
