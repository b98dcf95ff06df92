/*
 * Checks installed software and a PostgreSQL database for the installer. Both registry views of
 * HKLM are scanned under the Uninstall key, matching entries whose DisplayName contains a given
 * text, either to confirm presence (optionally with a version) or to fetch the uninstall command.
 * CheckTablesDB uses the connection prepared by the constructor to list the tables of the WelreNix
 * database and compare them with the required names in Constants.
 */
using Microsoft.Win32;
using Npgsql;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using WelreNix.Util;

namespace WelreNix.InstallerWizard
{
    class VerifyInstalledPrograms
    {
        /// <summary>
        /// Created but not opened by the constructor; CheckTablesDB opens and closes it on each
        /// call.
        /// </summary>
        public NpgsqlConnection connection { get; private set; }

        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        const string softwareKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Both the 32-bit and 64-bit views are opened so entries registered under either view are
        /// found.
        /// </summary>
        readonly RegistryKey baseKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        readonly RegistryKey baseKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        RegistryKey[] registryKeys;

        public VerifyInstalledPrograms(string host = "localhost")
        {
            try
            {
                // Connects as user postgres on port 5432 to template1 with pooling off, so Close
                // ends the session; only the host varies.
                string connectionString = "Server=" + host + " ;Port=5432;User Id=postgres;Password=" + Constants.USERDB_PASSWORD + "; Database=template1; Pooling=False;";
                connection = new NpgsqlConnection(connectionString);
                registryKeys = new RegistryKey[] { baseKey32, baseKey64 };
            }
            catch (Exception ex)
            {
                Logger.Error($"Error verifying installed programs. Reason: [{ex.Message}]");
            }
        }
        /// <summary>
        /// Returns the verdict of the first entry, 32-bit view first, whose DisplayName contains
        /// program, without searching further even if that entry's version fails. Example: program
        /// "PostgreSQL", version "9.6", DisplayVersion "9.6.3" gives true; an empty version skips
        /// the version test.
        /// </summary>
        public bool IsInstalled(string program, string version = "")
        {
            foreach (var key in registryKeys)
            {
                using (RegistryKey software = key.OpenSubKey(softwareKey))
                {
                    if (software == null)
                        continue;

                    foreach (string keyName in software.GetSubKeyNames())
                    {
                        using (RegistryKey productData = software.OpenSubKey(keyName))
                        {
                            try
                            {
                                if (productData != null && productData.GetValue("DisplayName") != null && productData.GetValue("DisplayName").ToString().Contains(program))
                                {
                                    bool status = true;
                                    if (version != string.Empty)
                                    {
                                        // A missing DisplayVersion makes ToString throw; the catch
                                        // logs it and moves on to the next entry.
                                        status = productData.GetValue("DisplayVersion").ToString().Contains(version);
                                    }
                                    return status;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error($"Error checking if software '{program}' is installed. Reason: [{ex.Message}]");
                                continue;
                            }
                        }
                    }
                }
            }
            Logger.Info($"Software '{program}' version '{version}' is not installed.");

            return false;
        }

        /// <summary>
        /// Returns the UninstallString of the first entry whose DisplayName contains program, or
        /// the literal text "Path not found." when neither view has a match.
        /// </summary>
        public string GetPathUninstall(string program)
        {
            foreach (var key in registryKeys)
            {
                using (RegistryKey software = key.OpenSubKey(softwareKey))
                {
                    // Unlike IsInstalled, a view without the Uninstall key ends the search at once
                    // with an empty string, without trying the other view.
                    if (software == null)
                        return "";

                    foreach (string keyName in software.GetSubKeyNames())
                    {
                        using (RegistryKey productData = software.OpenSubKey(keyName))
                        {
                            try
                            {
                                bool status = false;
                                if (productData != null && productData.GetValue("DisplayName") != null)
                                {
                                    status = productData.GetValue("DisplayName").ToString().Contains(program);
                                }
                                if (status)
                                {
                                    // An entry without UninstallString throws here and is logged
                                    // and skipped.
                                    return productData.GetValue("UninstallString").ToString();
                                }
                            }
                            catch(Exception ex)
                            {
                                Logger.Error($"Error getting path to uninstall of the '{program}'. Reason: [{ex.Message}]");
                                continue;
                            }
                        }
                    }
                }
            }
            Logger.Info($"Path of the '{program}' not found.");

            return "Path not found.";
        }

        /// <summary>
        /// Returns true only if every name in Constants.DatabaseTables appears exactly,
        /// case-sensitively, among the WelreNix tables; each missing table is logged, and any
        /// exception also gives false.
        /// </summary>
        public bool CheckTablesDB()
        {
            bool result = true;
            try
            {
                connection.Open();
                // pg_tables lists tables of every schema in the database now selected.
                connection.ChangeDatabase("WelreNix");

                DataSet bancos = new DataSet();
                NpgsqlCommand bdCommand = new NpgsqlCommand(@"SELECT tablename FROM pg_tables", connection);
                NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(bdCommand);
                adapter.Fill(bancos);
                bdCommand.Dispose();
                adapter.Dispose();

                List<string> tablesDB = bancos.Tables[0].Rows.Cast<DataRow>().Select(linha => linha["tablename"].ToString()).ToList();

                // Closing before the comparison lets Open succeed on the next call; the catch
                // closes it for the same reason.
                connection.ChangeDatabase("postgres");
                connection.Close();
                
                foreach (var databaseTable in Constants.DatabaseTables)
                {
                    if (!tablesDB.Exists(o => o == databaseTable))
                    {
                        Logger.Error($"The table '{databaseTable}' does not exist.");

                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error checking Database tables. Reason: [{ex.Message}]");

                result = false;

                connection.Close();
            }
            
            return result;
        }
    }
}
