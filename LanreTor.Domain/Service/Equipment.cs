/*
 * Talks to recording devices: it reads and saves their XML configuration, lists the COMTRADE
 * records they hold, downloads chosen records into a local folder tree and registers them through
 * the comtrade repository. For traveling-wave records it also runs fault location and can publish
 * the distances over Modbus. The static List* methods pick a device directory name and query
 * ReadDR60, ReadXml or ReadRPV311 based on DeviceModel. The ListAvailable* wrappers add download
 * status, and ListAvailableComtradeRecords gathers those lists into a dictionary keyed by each
 * type's string value. Downloads map a record type to a remote path, fetch the file, then insert
 * the record, returning false on failure, null when a file arrived but a database insert failed,
 * and true otherwise. The only state is the injected repositories and algorithms, set once in the
 * constructor.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Repository;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Useful.Enum;
using WelreNix.Util;
using System.IO.Compression;
using ComtradeService;

namespace LanreTor.Domain.Service
{
    /// <summary>
    /// Keeps no per-device state. Each method receives the device model object and writes its
    /// results, such as ConfigurationHasChanged, Name or Location, straight back into that object,
    /// so one instance can serve many devices.
    /// </summary>
    public class Equipment
    {
        #region Attributes

        /// <summary>
        /// Directory to backup fault comtrade records
        /// </summary>
        private const string FAULT_REMOTE_DIRECTORY = "/data/fault/";

        /// <summary>
        /// Directory to backup wave form comtrade records
        /// </summary>
        private const string WAVE_FORM_REMOTE_DIRECTORY = "/data/waveform/";

        /// <summary>
        /// Directory to backup disturbance comtrade records
        /// </summary>
        private const string DISTURBANCE_REMOTE_DIRECTORY = "/data/disturbance/";

        /// <summary>
        /// Directory to backup syncrophasors comtrade records
        /// </summary>
        private const string SYNCROPHASORS_REMOTE_DIRECTORY = "/data/syncrophasors/";

        /// <summary>
        /// Directory to backup traveling wave comtrade records
        /// </summary>
        private const string TRAVELING_WAVE_REMOTE_DIRECTORY = "/data/tw/";

        /// <summary>
        /// Directory to backup sequence of events comtrade records
        /// </summary>
        private const string SEQUENCE_OF_EVENTS_REMOTE_DIRECTORY = "/data/soe/";
        
		/// <summary>
        /// Directory to backup steady state comtrade records
        /// </summary>
        private const string STEADY_STATE_REMOTE_DIRECTORY = "/data/steadystate/";
		
        #endregion

        #region Loggers

        /// <summary>
        /// Logger for this class
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Private Variables

        /// <summary>
        /// Basic fault location algorithm
        /// </summary>
        private FaultLocationAlgorithm basicAlgorithm;

        /// <summary>
        /// Advanced fault location algorithm
        /// </summary>
        private FaultLocationAlgorithm advancedAlgorithm;

        /// <summary>
        /// Interface for comtrade repository
        /// </summary>
        private IComtradeRepository comtradeRepository;

        /// <summary>
        /// Interface for power transmission line repository
        /// </summary>
        private IPowerlineRepository powerTransmissionLineRepository;

        /// <summary>
        /// Interface for fault location repository
        /// </summary>
        private IFaultLocationRepository faultLocationRepository;

        /// <summary>
        /// Interface for location fault line repository
        /// </summary>
        private ILocationFaultLineRepository locationFaultLineRepository;

        /// <summary>
        /// Interface for equipment repository
        /// </summary>
        private IEquipmentRepository equipmentRepository;

        #endregion

        #region public methods

        /// <summary>
        /// Equipment constructor.
        /// </summary>
        /// <param name="comtradeRepository">Comtrade repository</param>
        /// <param name="equipmentRepository">Equipment repository</param>
        /// <param name="powerTransmissionLineRepository">Power transmission line repository</param>
        /// <param name="faultLocationRepository">Fault location repository</param>
        /// <param name="locationFaultLineRepository">Location fault line repository</param>
        /// <param name="basicAlgorithm">Basic algorithm</param>
        /// <param name="advancedAlgorithm">Advanced algorithm</param>
        public Equipment(IComtradeRepository comtradeRepository, IEquipmentRepository equipmentRepository, IPowerlineRepository powerTransmissionLineRepository,
                         IFaultLocationRepository faultLocationRepository, ILocationFaultLineRepository locationFaultLineRepository, FaultLocationAlgorithm basicAlgorithm,
                         FaultLocationAlgorithm advancedAlgorithm)
        {
            // Dependencies are stored as given and never replaced afterwards, so a null repository
            // fails only when a method that needs it runs.
            this.comtradeRepository = comtradeRepository;
            this.equipmentRepository = equipmentRepository;
            this.powerTransmissionLineRepository = powerTransmissionLineRepository;
            this.faultLocationRepository = faultLocationRepository;
            this.locationFaultLineRepository = locationFaultLineRepository;
            this.basicAlgorithm = basicAlgorithm;
            this.advancedAlgorithm = advancedAlgorithm;
        }

        /// <summary>
        /// Comparing information between remote configuration and local configuration.
        /// </summary>
        /// <param name="equipment">Equipment to be compared</param>
        /// <param name="recordsPath">Path for local records</param>
        public void CompareRemoteConfiguration(Model.Equipment.Equipment equipment, String recordsPath)
        {
            // Reset first, so a device with no remote configuration reports no change even if an
            // earlier call had set the flag.
            equipment.ConfigurationHasChanged = false;

            // With no remote configuration the flag stays false and LocalConfigurationVersion is
            // left as it was, since there is nothing to compare.
            if (!string.IsNullOrEmpty(equipment.XMLConfiguration))
            {
                String localConfigurationPath = GetLocalConfigurationPath(equipment, recordsPath);

                if (File.Exists(localConfigurationPath))
                {
                    // The whole local file is read into memory because it is compared as one
                    // string against the remote configuration further down.
                    StreamReader reader = new StreamReader(localConfigurationPath);
                    String localConfiguration = reader.ReadToEnd();
                    reader.Close();

                    // The lookbehind needs "revision", then anything on the same line, then '>'
                    // just before the match. The lazy body then stops at the first following
                    // "</revision", so the match is the text inside the first revision element. If
                    // nothing matches, Value is an empty string.
                    Regex regexRevision = new Regex(@"(?<=revision.*\>)[\S\s]*?(?=\</revision)");
                    Match matchRevision = regexRevision.Match(localConfiguration);

                    // Example: a captured value "$Revision: 1.23 $" splits on ':' into " 1.23 $",
                    // the '$' becomes a space, and splitting on '.' gives "23" followed by spaces,
                    // which is stored as the version.
                    equipment.LocalConfigurationVersion = matchRevision.Value.Trim();
                    // If the captured text has no ':' (including an empty match),
                    // ElementAtOrDefault returns null and the null-conditional operators leave the
                    // version null, with no exception.
                    equipment.LocalConfigurationVersion = equipment.LocalConfigurationVersion.Split(':').ElementAtOrDefault(1)?.Replace('$', ' ');
                    equipment.LocalConfigurationVersion = equipment.LocalConfigurationVersion?.Split('.').ElementAtOrDefault(1);

                    // A plain ordinal string comparison, so any difference in whitespace or line
                    // endings also counts as a change.
                    equipment.ConfigurationHasChanged = localConfiguration != equipment.XMLConfiguration;
                }
                else
                {
                    // A missing local file counts as a change, which lets SaveConfiguration write
                    // the first local copy.
                    equipment.ConfigurationHasChanged = true;
                }
            }
        }

        /// <summary>
        /// Returns the raw configuration that UpdateEquipmentInfo consumes. For DR60 this is the
        /// result of ReadDR60.ReceiveConfiguration, which UpdateEquipmentInfo treats as a file
        /// path; for every other model it is the text returned by ReadXml.LoadConfiguration. The
        /// model check is an exact, case-sensitive match on "DR60".
        /// </summary>
        public string GetEquipmentInfo(Model.Equipment.Equipment equipment)
        {
            Logger.Debug("Getting information from {0} ({1}).", equipment.Name, equipment.HostOrIp);

            string equipmentInfo = string.Empty;

            if (equipment.DeviceModel == "DR60")
            {
                equipmentInfo = ReadDR60.ReceiveConfiguration(equipment);
            }
            else
            {
                equipmentInfo = ReadXml.LoadConfiguration(equipment);
            }

            return equipmentInfo;
        }

        /// <summary>
        /// Parses the configuration obtained by GetEquipmentInfo into a scratch object and copies
        /// Name, Location and Owner onto the device. Returns true only when the name or the
        /// location changed; an empty or null cfg returns false straight away.
        /// </summary>
        public bool UpdateEquipmentInfo(Model.Equipment.Equipment equipment, string cfg)
        {
            if (!String.IsNullOrEmpty(cfg)) 
            {
                Logger.Debug("Updating information from {0} ({1}).", equipment.Name, equipment.HostOrIp);

                // A scratch object keeps the parse from touching the live device until the
                // comparison below has run.
                Model.Equipment.Equipment equipmentInformation = new Model.Equipment.Equipment();

                if(equipment.DeviceModel == "DR60")
                {
                    // For DR60, cfg is a path to a downloaded file rather than XML text, so the
                    // configuration is loaded from that file.
                    ReadXml.LoadConfiguration(equipmentInformation, cfg);
                    // Deletes, recursively, the directory two levels above the file. For example,
                    // cfg "C:\tmp\a\b\dev.xml" removes "C:\tmp\a" and everything in it, so the
                    // file is gone after this call.
                    Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(cfg)), true);
                }
                else
                {
                    // For other models cfg is the XML text itself; it must be stored before
                    // SetEquipmentInfo, which reads XMLConfiguration.
                    equipmentInformation.XMLConfiguration = cfg;
                    this.SetEquipmentInfo(equipmentInformation);
                }

                // Owner is not part of the test, so a change in owner alone is neither copied nor
                // persisted.
                if (equipment.Name != equipmentInformation.Name || equipment.Location != equipmentInformation.Location)
                {
                    Logger.Debug("Updating local information for {0} ({1}).", equipment.Name, equipment.HostOrIp);

                    equipment.Name = equipmentInformation.Name;
                    equipment.Location = equipmentInformation.Location;
                    // A null owner is stored as an empty string, so later code never sees null
                    // here.
                    equipment.Owner = equipmentInformation.Owner ?? string.Empty;

                    // Devices not yet saved (Id 0 or less) are updated only in memory, yet the
                    // method still reports a change.
                    if(equipment.Id > 0)
                    {
                        equipmentRepository.Update(equipment);
                    }

                    // The caller learns that Name or Location changed, which also changes the
                    // local folder name built from "Location,Name".
                    return true;
                }
            }

            // Reached for an empty cfg and for a configuration whose name and location match the
            // device.
            return false;
        }

        /// <summary>
        /// Fills Name, Owner and Location from XMLConfiguration with three regular expressions
        /// instead of an XML parser, so the text does not have to be well-formed XML.
        /// </summary>
        private void SetEquipmentInfo(Model.Equipment.Equipment equipment)
        {
            // Each pattern starts right after the first '>' that follows the tag name on the same
            // line, then lazily takes text, across lines if needed, up to the next '<', '/', tag
            // name sequence. So "<identifier>RPV A</identifier>" gives "RPV A".
            Regex regexName = new Regex(@"(?<=identifier.*\>)[\S\s]*?(?=\<.*\/.*identifier)");
            Regex regexOwner = new Regex(@"(?<=owner.*\>)[\S\s]*?(?=\<.*\/.*owner)");
            Regex regexLocation = new Regex(@"(?<=location.*\>)[\S\s]*?(?=\<.*\/.*location)");

            Match matchName = regexName.Match(equipment.XMLConfiguration);
            // A failed match has an empty Value, so a missing tag sets the field to an empty
            // string rather than null.
            equipment.Name = matchName.Value.Trim();

            Match matchOwner = regexOwner.Match(equipment.XMLConfiguration);
            equipment.Owner = matchOwner.Value.Trim();

            Match matchLocation = regexLocation.Match(equipment.XMLConfiguration);
            equipment.Location = matchLocation.Value.Trim();
        }

        /// <summary>
        /// Get local configuration path.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="recordsPath">Comtrade directory</param>
        /// <returns>Local configuration path</returns>
        public String GetLocalConfigurationPath(Model.Equipment.Equipment equipment, String recordsPath)
        {
            // Example: Location "North" and Name "R1" under "C:\rec" give
            // "C:\rec\North,R1\North,R1.xml". The download methods build the same "Location,Name"
            // folder name, so renaming a device moves where its files are looked for.
            String locationName = equipment.Location + "," + equipment.Name;
            String configurationPath = Path.Combine(Path.Combine(recordsPath, locationName), locationName + ".xml");

            return configurationPath;
        }

        /// <summary>
        /// Save configuration locally.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="equipmentPoolManagerConfig">Equipment pool manager configuration object</param>
        /// <returns>True if save the configuration file successfully, otherwise false</returns>
        public Boolean SaveConfiguration(Model.Equipment.Equipment equipment, EquipmentPoolManagerConfig equipmentPoolManagerConfig)
        {
            // Nothing is written or backed up without a loaded configuration, so an existing local
            // file is left untouched.
            if (string.IsNullOrEmpty(equipment.XMLConfiguration))
            {
                Logger.Debug("Null Configuration. Load configuration first!");
                return false;
            }

            String localConfigurationPath = GetLocalConfigurationPath(equipment, equipmentPoolManagerConfig.ComtradeDirectory);

            if (File.Exists(localConfigurationPath))
            {
                // Only one backup is kept: the previous configuration becomes "<name>.xml.bak" and
                // any older backup is discarded.
                String localConfigurationBackupPath = localConfigurationPath + ".bak";

                if (File.Exists(localConfigurationBackupPath))
                {
                    // File.Move throws when the destination already exists, so the stale backup
                    // has to be removed first.
                    File.Delete(localConfigurationBackupPath);
                }

                File.Move(localConfigurationPath, localConfigurationBackupPath);
            }
            
			// Creates the device folder before writing; on the first save nothing exists yet and
			// the StreamWriter would otherwise fail to open the file.
			Directory.CreateDirectory(Comtrade.GetLocalEquipmentPath(equipment, equipmentPoolManagerConfig.ComtradeDirectory));

            // The false argument overwrites rather than appends. IO errors from here are not
            // caught and reach the caller instead of a false return.
            StreamWriter writer = new StreamWriter(localConfigurationPath, false);
            writer.Write(equipment.XMLConfiguration);
            writer.Close();

            Logger.Debug("RPV configuration saved - " + equipment.Name);

            return true;
        }

        /// <summary>
        /// Download and evalute a comtrade record.
        /// </summary>
        /// <param name="comtradeRecord">Comtrade record</param>
        /// <param name="equipment">Equipment</param>
        /// <param name="contactItems">Available contact items</param>
        /// <param name="contactInstallationItems">Available contact installation items</param>
        /// <param name="repositoryPath">Local repository path</param>
        /// <param name="locateFault">Flag to determine whether the fault shold be located</param>
        /// <param name="convertToAscii">Flag to determine whether the file shold be converted</param>
        /// <param name="serverModbusService">Modbus server service to publish located faults.</param>
        /// <returns>Success of the download</returns>
        public Boolean? DownloadAndEvaluateComtradeRecord(Model.Comtrade.Comtrade comtradeRecord, Model.Equipment.Equipment equipment, List<Contact> contactItems, List<ContactInstallation> contactInstallationItems,
                                                                string repositoryPath, bool locateFault, bool convertToAscii, ServerModbusService serverModbusService = null)
        {
            // Download Comtrade
            if (equipment.FirmwareVersion == null && ReadXml.GetFirmwareVersion(equipment) == null)
            {
                // Reached only when FirmwareVersion is null and ReadXml.GetFirmwareVersion also
                // returns null; because of the &&, the device is queried only while the version is
                // unknown.
                return false;
            }

            // Results: false for a missing firmware version, a failed transfer or any exception;
            // null when the file arrived but the record, or one of its located faults, could not
            // be stored; true on success or when the record was already known.
            try
            {
                string remoteFileName, remoteFilePath, equipmentDirectory, localEquipmentTypeDirectory, localFilePath, localFile;
                
                // Records are fetched as one ".zic" file named after the record, and that same
                // name is used locally.
                remoteFileName = comtradeRecord.Name + ".zic";
                // The remote folder depends on record type, model and firmware number; see
                // ObtainComtradeRecordRemotePath.
                remoteFilePath = ObtainComtradeRecordRemotePath(remoteFileName, comtradeRecord.Type, equipment.Model, equipment.FirmwareNumber);
                equipmentDirectory = equipment.Location + "," + equipment.Name;
                localEquipmentTypeDirectory = equipment.GetLocalTypeDirectory(comtradeRecord.Type);
                // Example: repository "C:\rec", device "North,R1" and a type directory "Fault"
                // give "C:\rec\North,R1\Fault\<record>.zic".
                localFilePath = Path.Combine(repositoryPath, equipmentDirectory, localEquipmentTypeDirectory);
                localFile = Path.Combine(localFilePath, remoteFileName);

                // CreateDirectory does nothing if the folder exists, so repeated downloads are
                // fine.
                Directory.CreateDirectory(localFilePath);

                // RPV311 from firmware 15 up is fetched over SFTP; every other model and firmware
                // goes through pscp.
                if (equipment.FirmwareNumber >= 15 && equipment.Model == Model.Equipment.Equipment.RPV_311_ID)
                {
                    if (!equipment.GetSFTPFile(remoteFilePath, localFile))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!equipment.GetPscpFile(remoteFilePath, localFile))
                    {
                        return false;
                    }
                }

                // From here on the file is on disk, so failures below do not remove it.
                Logger.Debug("Record Downloaded.");

                // Record exists?
                if (comtradeRepository.Exists(comtradeRecord, equipment.Id))
                {
                    // The transfer above has already run, but a known record returns at once,
                    // skipping the insert, ASCII conversion, fault-line check and fault location.
                    return true;
                }

                // Insert on database
                comtradeRecord.EquipmentId = equipment.Id;
                // EquipmentId and Equipment are set before Create, and LocalData is set true so
                // the record is stored as locally available.
                comtradeRecord.Equipment = equipment;
                comtradeRecord.LocalData = true;
                comtradeRepository.Create(comtradeRecord, equipment.Id);

                // Create reports failure only by leaving Id at 0, so this check is the only sign
                // the insert did not happen.
                if (comtradeRecord.Id == 0)
                {
                    // LocalData is cleared so the in-memory record no longer claims a local copy;
                    // null tells the caller the file is on disk but not in the database.
                    comtradeRecord.LocalData = false;
                    Logger.Error(string.Format("The record '{0}' was downloaded but it was not added in database because unable to find equipment ID '{1}' ('{2}') on database", comtradeRecord.Name, equipment.Id, equipment.Name));
                    return null;
                }

                Logger.Debug("Record info inserted on database.");

                if (convertToAscii)
                {
                    // Runs after the insert, so a conversion error falls into the catch and
                    // returns false even though the record is already stored.
                    DataConverter.ConvertComtradeBinaryDataToAscii(localFilePath, remoteFileName);
                }

                // Check the comtrade record and possible location fault lines
                Comtrade.CheckLocationFaultLine(comtradeRepository, locationFaultLineRepository, equipment, comtradeRecord, contactInstallationItems, contactItems, localFile);

                ///******************************
                ///** FAULT LOCATION EXECUTION **
                ///******************************
                if (locateFault && comtradeRecord.LocalData)
                {
                    // Only traveling-wave records are located; other types end here with true.
                    if (comtradeRecord.Type == AvailableTypes.TravelingWave1 || comtradeRecord.Type == AvailableTypes.TravelingWave2)
                    {
                        // The fault location repository is passed in, but each result is still
                        // inserted one by one below.
                        List<FaultLocation> faultLocationList = Comtrade.LocateFault(comtradeRepository, powerTransmissionLineRepository, faultLocationRepository, comtradeRecord, basicAlgorithm, advancedAlgorithm, repositoryPath, null).ToList();

                        if (faultLocationList.Count > 0)
                        {
                            foreach (FaultLocation faultLocation in faultLocationList)
                            {
                                // Each fault is inserted in list order. If one fails, those
                                // inserted before it stay in the database.
                                faultLocationRepository.Create(faultLocation);

                                if (faultLocation.Id == 0)
                                {
                                    // An Id of 0 means the insert failed; the method returns null
                                    // at once, so no distances are published to Modbus, not even
                                    // for faults already stored.
                                    Logger.Error(string.Format("The fault related to comtrade '{0}' was located but it was not added in database because unable to find " +
                                                                "the related comtrade(s) or powerline on database during updating status of devices.", comtradeRecord.Name));
                                    return null;
                                }
                            }

                            if (serverModbusService != null)
                            {
                                for (int i = 0; i < faultLocationList.Count; i++)
                                {
                                    // Distances that are NaN are skipped, so Modbus receives only
                                    // numeric results, each keyed by its transmission line id.
                                    if (!Double.IsNaN(faultLocationList[i].DistanceFromSource))
                                    {
                                        serverModbusService.AddModbusUpdate(faultLocationList[i].PowerTransmissionLineId, faultLocationList[i].DistanceFromSource);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An empty result list is not an error: the record stays stored and
                            // the method still returns true.
                            Logger.Info("Unable to locate fault by traveling wave: {0}", comtradeRecord.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace; any exception here
                // becomes false.
                Logger.Error(string.Format("Error in the process of downloading and evaluating the comtrade '{0}' from '{1}' - ip - '{2}'. Reason: {3}",
                    comtradeRecord.Name, equipment.Name, equipment.HostOrIp, ex.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Download path that uses ReadDR60 for the firmware check and SFTP for every transfer.
        /// Unlike the first overload, each record gets its own subfolder, data arrives as separate
        /// files, and there is no ASCII conversion, fault-line check or fault location. Return
        /// values have the same meaning.
        /// </summary>
        public Boolean? DownloadAndEvaluateComtradeRecord(
            Model.Comtrade.Comtrade comtradeRecord, 
            Model.Equipment.Equipment equipment, 
            string repositoryPath, 
            bool convertToAscii)
        {
            // Download Comtrade
            if (equipment.FirmwareVersion == null && ReadDR60.GetFirmwareVersion(equipment) == null)
            {
                // Here the firmware version is taken from ReadDR60 instead of ReadXml when the
                // device has none yet.
                return false;
            }

            try
            {
                string equipmentDirectory;
                string localEquipmentTypeDirectory;
                string localRecordDirectory;

                equipmentDirectory = equipment.Location + "," + equipment.Name;
                localEquipmentTypeDirectory = equipment.GetLocalTypeDirectory(comtradeRecord.Type);
                // Example: "C:\rec" plus "North,R1", type directory "Fault" and record "X1" give
                // "C:\rec\North,R1\Fault\X1", a folder holding that record's files.
                localRecordDirectory = Path.Combine(repositoryPath, equipmentDirectory, localEquipmentTypeDirectory, comtradeRecord.Name);

                Directory.CreateDirectory(localRecordDirectory);

                string datFileLocal;
                string cfgFileLocal;
                string datFileRemote;
                string cfgFileRemote;

                // Sequence-of-events records are not found through a fixed remote path; their
                // remote file name is looked up in the list the device returns.
                if (comtradeRecord.Type == AvailableTypes.SequenceOfEvents)
                {
                    // A null list means the device could not be listed, and the method returns
                    // false.
                    string[] list = ReadDR60.GetSOEList(equipment);
                    if (list != null)
                    {
                        // Utility.GetComfedeFile matches the record name against the list; an
                        // empty result means no match and the method returns false.
                        var remoteFile = WelreNix.Util.Utility.GetComfedeFile(comtradeRecord.Name, list);

                        if (remoteFile != String.Empty)
                        {
                            // The file is saved as "<record>.ced" inside the record's folder,
                            // whatever its remote name.
                            string localFile = Path.Combine(localRecordDirectory, comtradeRecord.Name + ".ced");

                            if (!equipment.GetSFTPFile(remoteFile, localFile))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Any other type is fetched as a COMTRADE pair of ".dat" and ".cfg" files,
                    // each mapped to its remote folder in the same way.
                    datFileLocal = comtradeRecord.Name + ".dat";
                    cfgFileLocal = comtradeRecord.Name + ".cfg";

                    datFileRemote = ObtainComtradeRecordRemotePath(datFileLocal, comtradeRecord.Type, equipment.Model, equipment.FirmwareNumber);
                    cfgFileRemote = ObtainComtradeRecordRemotePath(cfgFileLocal, comtradeRecord.Type, equipment.Model, equipment.FirmwareNumber);

                    string datFileFullLocal = Path.Combine(localRecordDirectory, datFileLocal);
                    string cfgFileFullLocal = Path.Combine(localRecordDirectory, cfgFileLocal);

                    // The data file is fetched first. If it fails, the configuration file is not
                    // tried; if it succeeds and the ".cfg" fails, the ".dat" stays on disk and
                    // false is returned.
                    if (!equipment.GetSFTPFile(datFileRemote, datFileFullLocal))
                    {
                        return false;
                    }

                    if (!equipment.GetSFTPFile(cfgFileRemote, cfgFileFullLocal))
                    {
                        return false;
                    }
                }

                Logger.Debug("Record Downloaded.");

                // Record exists?
                if (comtradeRepository.Exists(comtradeRecord, equipment.Id))
                {
                    // As in the other overload, the files are fetched even when the record is
                    // already stored, and true is returned without a second insert.
                    return true;
                }

                // Insert on database
                comtradeRecord.EquipmentId = equipment.Id;
                // Same insert rules as the other overload: LocalData is set before Create and an
                // Id of 0 afterwards means the insert failed.
                comtradeRecord.Equipment = equipment;
                comtradeRecord.LocalData = true;
                comtradeRepository.Create(comtradeRecord, equipment.Id);

                // Failure to insert leaves the files on disk, clears LocalData and returns null.
                if (comtradeRecord.Id == 0)
                {
                    comtradeRecord.LocalData = false;
                    Logger.Error(string.Format("The record '{0}' was downloaded but it was not added in database because unable to find equipment ID '{1}' ('{2}') on database", comtradeRecord.Name, equipment.Id, equipment.Name));
                    return null;
                }

                Logger.Debug("Record info inserted on database.");
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error in the process of downloading and evaluating the comtrade '{0}' from '{1}' - ip - '{2}'. Reason: {3}",
                    comtradeRecord.Name, equipment.Name, equipment.HostOrIp, ex.Message));
                // Any exception, including one from the repository, gives false.
                return false;
            }

            // No fault location runs here, so true only means the files are on disk and the record
            // is in the database.
            return true;
        }

        /// <summary>
        /// Obtain comtrade record remote path.
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="comtradeRecordType">Comtrade record type</param>
        /// <param name="equipmentModel">Equipment model</param>
        /// <param name="equipmentFirmwareNumber">Equipment firmware number</param>
        /// <returns>Comtrade record remote path</returns>
        private String ObtainComtradeRecordRemotePath(String fileName, AvailableTypes comtradeRecordType, String equipmentModel, Int32 equipmentFirmwareNumber)
        {
            // Stays empty for any type not listed in the second switch, so the result is then just
            // the bare file name.
            String remoteFilePath = String.Empty;

            // Local copies start from the defaults; the first switch changes them per model and
            // firmware, and the second switch picks one by record type.
            String RemoteFaultDirectory = FAULT_REMOTE_DIRECTORY;
            String RemoteDisturbanceDirectory = DISTURBANCE_REMOTE_DIRECTORY;
            String RemoteTravelingWaveDirectory = TRAVELING_WAVE_REMOTE_DIRECTORY;
            
            // A null model also falls to default, because a C# string switch sends null to the
            // default branch.
            switch (equipmentModel)
            {
                // FIRMWARE 311
                case Model.Equipment.Equipment.RPV_311_ID:
                    // Example: RPV311 firmware 5 maps Fault to "/data/waveform/" and Disturbance
                    // to "/data/syncrophasors/"; from firmware 6 on they keep "/data/fault/" and
                    // "/data/disturbance/".
                    if (equipmentFirmwareNumber < 6)
                    {
                        RemoteFaultDirectory = WAVE_FORM_REMOTE_DIRECTORY;
                        RemoteDisturbanceDirectory = SYNCROPHASORS_REMOTE_DIRECTORY;
                    }

                    break;

                // FIRMWARE 310
                case Model.Equipment.Equipment.RPV_310_ID:
                    // Only firmware 34 and 35 switch these two folders; 33 or 36 keep the
                    // defaults.
                    if (equipmentFirmwareNumber == 34 || equipmentFirmwareNumber == 35)
                    {
                        RemoteFaultDirectory = WAVE_FORM_REMOTE_DIRECTORY;
                        RemoteDisturbanceDirectory = SYNCROPHASORS_REMOTE_DIRECTORY;
                    }

                    // Example: RPV310 firmware 33 reads traveling-wave records from
                    // "/data/fault/"; firmware 34 and above keep "/data/tw/".
                    if (equipmentFirmwareNumber < 34)
                    {
                        RemoteTravelingWaveDirectory = FAULT_REMOTE_DIRECTORY;
                    }
                    break;

                // Other firmwares.
                default:
                    // Models other than RPV310 and RPV311 always read traveling-wave records from
                    // the fault folder.
                    RemoteTravelingWaveDirectory = FAULT_REMOTE_DIRECTORY;
                    break;
            }

            switch (comtradeRecordType)
            {
                // Fault and WaveForm share one folder, so they resolve to the same path for the
                // same file name.
                case AvailableTypes.Fault:
                case AvailableTypes.WaveForm:
                    remoteFilePath = RemoteFaultDirectory;
                    break;

                case AvailableTypes.Disturbance:
                case AvailableTypes.DisturbanceContinuous:
                case AvailableTypes.Syncrophasors:
                    remoteFilePath = RemoteDisturbanceDirectory;
                    break;

                // Both traveling-wave types share a folder. Example: "R1.zic", TravelingWave1,
                // RPV310 firmware 40 give "/data/tw/R1.zic".
                case AvailableTypes.TravelingWave1:
                case AvailableTypes.TravelingWave2:
                    remoteFilePath = RemoteTravelingWaveDirectory;
                    break;
                
				// Every steady-state and power-quality type resolves to one fixed folder whatever
				// the model or firmware.
				case AvailableTypes.SteadyState:
                case AvailableTypes.Plt:
                case AvailableTypes.Pst:
                case AvailableTypes.Avgs:
                case AvailableTypes.Oharmp01:
                case AvailableTypes.Oharmp10:
                case AvailableTypes.Oharmp50:
                case AvailableTypes.Oharmp90:
                case AvailableTypes.Oharmp95:
                case AvailableTypes.Oharmp99:
                case AvailableTypes.Eharmp01:
                case AvailableTypes.Eharmp10:
                case AvailableTypes.Eharmp50:
                case AvailableTypes.Eharmp90:
                case AvailableTypes.Eharmp95:
                case AvailableTypes.Eharmp99:
                    remoteFilePath = STEADY_STATE_REMOTE_DIRECTORY;
                    break;
                
				case AvailableTypes.SequenceOfEvents:
                    remoteFilePath = SEQUENCE_OF_EVENTS_REMOTE_DIRECTORY;
                    break;
            }

            // Plain concatenation: "/data/fault/" plus "R1.zic" gives "/data/fault/R1.zic".
            return remoteFilePath + fileName;
        }

        /// <summary>
        /// List wave form records.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="comtradeTime">Desired comtrade time</param>
        /// <returns>List of comtrade records</returns>
        public static List<Model.Comtrade.Comtrade> ListWaveFormRecords(Model.Equipment.Equipment equipment, Int32 comtradeTime)
        {
            // Gives up with null only for non-DR60 devices whose model is unknown and whose
            // firmware version cannot be read; DR60 devices skip the check.
            if (equipment.DeviceModel != "DR60" && equipment.Model == null && ReadXml.GetFirmwareVersion(equipment) == null)
            {
                return null;
            }

            // These directory names carry no "/data/" prefix and no trailing slash; they are
            // passed to the readers as names.
            String directory = "fault";
            String extraData = null;

            // Models other than RPV310 and RPV311 keep "fault" and pass null extra data.
            switch (equipment.Model)
            {
                case Model.Equipment.Equipment.RPV_311_ID:
                    if (equipment.FirmwareNumber < 6)
                    {
                        directory = "waveform";
                    }

                    extraData = "continuous=\"1\" triggered=\"1\""; // Option 'Save continuous' from RPV311 must be enabled to read waveform records
                    break;

                case Model.Equipment.Equipment.RPV_310_ID:
                    // Same firmware rule as ObtainComtradeRecordRemotePath, so listing and
                    // download look in matching folders.
                    if (equipment.FirmwareNumber == 34 || equipment.FirmwareNumber == 35)
                    {
                        directory = "waveform";
                    }

                    extraData = "continuous=\"1\" triggered=\"1\"";// Option 'Save continuous' from RPV310 must be enabled to read waveform records

                    break;
            }

            if (equipment.DeviceModel == "DR60")
            {
                // DR60 devices are listed only through ReadDR60, with no fallback.
                return ReadDR60.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, extraData);
            }
            else
            {
                List<Model.Comtrade.Comtrade> list = ReadXml.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, extraData);

                // A null or empty answer from ReadXml is retried with ReadRPV311 using the same
                // arguments; the fallback's result is returned as is, even when it is null or
                // empty too.
                if(list == null || list.Count == 0)
                {
                    list = ReadRPV311.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, extraData);
                }

                return list;
            }
        }

        /// <summary>
        /// List disturbance records.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="comtradeTime">Desired comtrade time</param>
        /// <returns>List of comtrade records</returns>
        public List<Model.Comtrade.Comtrade> ListDisturbanceRecords(Model.Equipment.Equipment equipment, Int32 comtradeTime)
        {
            // Same early exit as ListWaveFormRecords. Unlike the other listers this one is an
            // instance method, but it uses no instance state.
            if (equipment.DeviceModel != "DR60" && equipment.Model == null && ReadXml.GetFirmwareVersion(equipment) == null)
            {
                return null;
            }

            // Models other than RPV310 and RPV311 keep "disturbance".
            String directory = "disturbance";
            String extraData;

            switch (equipment.Model)
            {
                case Model.Equipment.Equipment.RPV_311_ID:
                    if (equipment.FirmwareNumber < 6)
                    {
                        directory = "syncrophasors";
                    }

                    break;

                case Model.Equipment.Equipment.RPV_310_ID:
                    if (equipment.FirmwareNumber == 34 || equipment.FirmwareNumber == 35)
                    {
                        directory = "syncrophasors"; // OK, that's correct. Did not invert it by mistake. RPV310 has the same history.
                    }

                    break;
            }

            // Unlike wave form listing, the extra data is set for every model, DR60 and unknown
            // models included.
            extraData = "continuous=\"1\" triggered=\"1\"";// Option 'Save continuous' from RPV310/311 must be enabled to read disturbance records

            if (equipment.DeviceModel == "DR60")
            {
                return ReadDR60.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, extraData);
            }
            else
            {
                List<Model.Comtrade.Comtrade> list = ReadXml.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, extraData);

                if (list == null || list.Count == 0)
                {
                    list = ReadRPV311.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, extraData);
                }

                return list;
            }
        }

        /// <summary>
        /// List traveling wave records.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="comtradeTime">Desired comtrade time</param>
        /// <returns>List of comtrade records</returns>
        public static List<Model.Comtrade.Comtrade> ListTravelingWaveRecords(Model.Equipment.Equipment equipment, Int32 comtradeTime)
        {
            // No firmware check is made before listing traveling-wave records, and no extra data
            // is sent to any reader.
            String directory = "traveling_wave";

            if (equipment.DeviceModel == "DR60")
            {
                return ReadDR60.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, null);
            }
            else
            {
                // Same ReadXml then ReadRPV311 fallback as the other listers.
                List<Model.Comtrade.Comtrade> list = ReadXml.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, null);

                if (list == null || list.Count == 0)
                {
                    list = ReadRPV311.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, null);
                }

                return list;
            }
        }

        /// <summary>
        /// List steady state records
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="comtradeTime">Desired comtrade time</param>
        /// <returns>List of comtrade records</returns>
        public static List<Model.Comtrade.Comtrade> ListSteadyStateRecords(Model.Equipment.Equipment equipment, Int32 comtradeTime)
        {
            String directory = "steadystate";
            // This attribute string goes only to ReadXml; DR60 and the ReadRPV311 fallback receive
            // null.
            String extraData = "average=\"1\" harmonics=\"1\" plt=\"1\" pst=\"1\"";

            if (equipment.DeviceModel == "DR60")
            {
                return ReadDR60.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, null);
            }
            else
            {
                List<Model.Comtrade.Comtrade> list = ReadXml.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, extraData);

                if (list == null || list.Count == 0)
                {
                    list = ReadRPV311.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, null);
                }

                return list;
            }
        }

        /// <summary>
        /// List sequence of events records.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="comtradeTime">Desired comtrade time</param>
        /// <returns>List of comtrade records</returns>
        public static List<Model.Comtrade.Comtrade> ListSequenceOfEventsRecords(Model.Equipment.Equipment equipment, Int32 comtradeTime)
        {
            String directory = "soe";

            if (equipment.DeviceModel == "DR60")
            {
                // DR60 devices are listed through ReadDR60 as for the other types.
                return ReadDR60.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, null);
            }
            else
            {
                // Sequence-of-events lists have no ReadRPV311 fallback; whatever ReadXml returns,
                // null included, goes to the caller.
                return ReadXml.GetRecordsList(equipment, directory, comtradeTime, equipment.Limit, null);
            }
        }

        /// <summary>
        /// List avaialable traveling wave records
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="intervalTime">Interval time</param>
        /// <returns>List of traveling wave records</returns>
        public List<Model.Comtrade.Comtrade> ListAvailableTravelingWaveRecords(Model.Equipment.Equipment equipment, Int32 intervalTime)
        {
            Logger.Debug("Listing traveling wave records.");

            // The static lister reaches the device; this wrapper only adds repository status and
            // logging.
            List<Model.Comtrade.Comtrade> listTravelingWaveRecords = Equipment.ListTravelingWaveRecords(equipment, intervalTime);

            if (listTravelingWaveRecords != null)
            {
                // Asks the repository to load download status for the listed records; a null list
                // is only logged and passed back.
                comtradeRepository.LoadRecordsDownloadStatus(listTravelingWaveRecords, equipment.Id);
            }
            else
            {
                Logger.Debug("Error listing traveling wave records!");
            }

            return listTravelingWaveRecords;
        }

        /// <summary>
        /// List available wave form records.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="intervalTime">Interval time</param>
        /// <returns>List of wave form records</returns>
        public List<Model.Comtrade.Comtrade> ListAvailableWaveFormRecords(Model.Equipment.Equipment equipment, Int32 intervalTime)
        {
            Logger.Debug("Listing wave form records.");

            // Null from the lister (unknown model or firmware) is logged here and returned as
            // null.
            List<Model.Comtrade.Comtrade> listWaveFormRecords = Equipment.ListWaveFormRecords(equipment, intervalTime);

            if (listWaveFormRecords != null)
            {
                comtradeRepository.LoadRecordsDownloadStatus(listWaveFormRecords, equipment.Id);
            }
            else
            {
                Logger.Debug("Error listing wave form records!");
            }

            return listWaveFormRecords;
        }

        /// <summary>
        /// List available disturbance records.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="intervalTime">Interval time</param>
        /// <returns>List of disturbance records</returns>
        public List<Model.Comtrade.Comtrade> ListAvailableDisturbanceRecords(Model.Equipment.Equipment equipment, Int32 intervalTime)
        {
            Logger.Debug("Listing disturbance records.");

            // Calls the instance lister directly, since ListDisturbanceRecords is not static.
            List<Model.Comtrade.Comtrade> listDisturbanceRecords = ListDisturbanceRecords(equipment, intervalTime);

            if (listDisturbanceRecords != null)
            {
                comtradeRepository.LoadRecordsDownloadStatus(listDisturbanceRecords, equipment.Id);
            }
            else
            {
                Logger.Debug("Error listing disturbance records!");
            }

            return listDisturbanceRecords;
        }

        /// <summary>
        /// List available steady state records
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="intervalTime">Interval time</param>
        /// <returns>List of comtrade records</returns> 
        public List<Model.Comtrade.Comtrade> ListAvailableSteadyStateRecords(Model.Equipment.Equipment equipment, Int32 intervalTime)
        {
            Logger.Debug("Listing steady state records.");

            List<Model.Comtrade.Comtrade> listSteadyStateRecords = Equipment.ListSteadyStateRecords(equipment, intervalTime);

            if (listSteadyStateRecords != null)
            {
                // Same pattern as the other ListAvailable wrappers: status is loaded only for a
                // non-null list.
                comtradeRepository.LoadRecordsDownloadStatus(listSteadyStateRecords, equipment.Id);
            }
            else
            {
                Logger.Debug("Error listing steady state records!");
            }

            return listSteadyStateRecords;
        }

        /// <summary>
        /// List available sequence of events records
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="intervalTime">Interval time</param>
        /// <returns>List of comtrade records</returns> 
        public List<Model.Comtrade.Comtrade> ListAvailableSequenceOfEventsRecords(Model.Equipment.Equipment equipment, Int32 intervalTime)
        {
            Logger.Debug("Listing sequence of events records.");

            List<Model.Comtrade.Comtrade> listAvailableSequenceOfEventsRecords = Equipment.ListSequenceOfEventsRecords(equipment, intervalTime);

            if (listAvailableSequenceOfEventsRecords != null)
            {
                // An empty list still goes through LoadRecordsDownloadStatus; only null is
                // skipped.
                comtradeRepository.LoadRecordsDownloadStatus(listAvailableSequenceOfEventsRecords, equipment.Id);
            }
            else
            {
                Logger.Debug("Error listing sequence of events records!");
            }

            return listAvailableSequenceOfEventsRecords;
        }

        /// <summary>
        /// List available comtrade records.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="equipmentPoolManagerConfig">Configurations</param>
        /// <param name="comtradeTime">Comtrade time (hours)</param>
        /// <returns>Comtrade records mapped by type</returns>
        public Dictionary<String, List<Model.Comtrade.Comtrade>> ListAvailableComtradeRecords(Model.Equipment.Equipment equipment, EquipmentPoolManagerConfig equipmentPoolManagerConfig, Int32 comtradeTime)
        {
            // Polls only the types enabled in the configuration. Each non-null list is stored
            // under its type's string value, and any exception discards what was gathered and
            // returns null.
            Logger.Debug("Listing available comtrade records from '{0}', Ip - '{1}'.", equipment.Name, equipment.HostOrIp);

            Dictionary<String, List<Model.Comtrade.Comtrade>> listComtradeRecords = new Dictionary<string, List<Model.Comtrade.Comtrade>>();
            List<Model.Comtrade.Comtrade> listRecords;

            try
            {
                ///*********************
                ///** WAVE FORM (LIST) **
                ///*********************
                if (equipmentPoolManagerConfig.AutoPollingFaultEnabled)
                {
                    listRecords = ListAvailableWaveFormRecords(equipment, comtradeTime);

                    // Wave form records are stored under the Fault key, which is the key the
                    // local-repository overload also uses for them.
                    AddComtradeRecords(listComtradeRecords, listRecords, AvailableTypes.Fault, equipment.Id);
                }

                ///*************************
                ///** DISTURBANCE (LIST) **
                ///************************
                if (equipmentPoolManagerConfig.AutoPollingDisturbanceEnabled)
                {
                    listRecords = ListAvailableDisturbanceRecords(equipment, comtradeTime);

                    AddComtradeRecords(listComtradeRecords, listRecords, AvailableTypes.Disturbance, equipment.Id);
                }

                ///*************************
                ///** SEQUENCE OF EVENTS (LIST) **
                ///************************
                if (equipmentPoolManagerConfig.AutoPollingSequenceOfEventsEnabled)
                {
                    listRecords = ListAvailableSequenceOfEventsRecords(equipment, comtradeTime);

                    AddComtradeRecords(listComtradeRecords, listRecords, AvailableTypes.SequenceOfEvents, equipment.Id);
                }

                ///********************
                ///** STEADY STATE (LIST) **
                ///********************
                if (equipmentPoolManagerConfig.AutoPollingSteadyStateEnabled)
                {
                    listRecords = ListAvailableSteadyStateRecords(equipment, comtradeTime);

                    AddComtradeRecords(listComtradeRecords, listRecords, AvailableTypes.SteadyState, equipment.Id);
                }

                ///*************************
                ///** TRAVELING WAVE (LIST) **
                ///*************************
                if (equipment.DeviceModel == "RPV" && equipmentPoolManagerConfig.AutoPollingTravelingWaveEnabled)
                {
                    listRecords = ListAvailableTravelingWaveRecords(equipment, comtradeTime);

                    // Traveling-wave records need DeviceModel exactly "RPV" and are stored under
                    // the TravelingWave1 key.
                    AddComtradeRecords(listComtradeRecords, listRecords, AvailableTypes.TravelingWave1, equipment.Id);
                }
            }
            catch (Exception exception)
            {
                // Returns null instead of a partial dictionary, so callers cannot tell which type
                // failed.
                Logger.ErrorException(string.Format("Error listing available comtrade records from: {0}.", equipment.Name), exception);
                return null;
            }

            return listComtradeRecords;
        }


        /// <summary>
        /// List available comtrade records.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="timeInterval">Comtrade time (hours)</param>
        /// <returns>Comtrade records mapped by type</returns>
        public Dictionary<String, List<Model.Comtrade.Comtrade>> ListAvailableComtradeRecords(Model.Equipment.Equipment equipment, Int32 timeInterval)
        {
            // Same keys as the configuration-driven overload, but every type is polled regardless
            // of polling flags.
            Logger.Debug("Listing available comtrade records from '{0}', Ip - '{1}'.", equipment.Name, equipment.HostOrIp);

            Dictionary<String, List<Model.Comtrade.Comtrade>> listComtradeRecords = new Dictionary<string, List<Model.Comtrade.Comtrade>>();

            try
            {
                // Get disturbance records
                List<Model.Comtrade.Comtrade> listRecords = ListAvailableDisturbanceRecords(equipment, timeInterval);
                // Disturbance is listed first here; dictionary lookups by key do not depend on
                // this order.
                AddComtradeRecords(listComtradeRecords, listRecords, AvailableTypes.Disturbance, equipment.Id);

                // Get waveform records
                listRecords = ListAvailableWaveFormRecords(equipment, timeInterval);
                AddComtradeRecords(listComtradeRecords, listRecords, AvailableTypes.Fault, equipment.Id);

                // Get sequence of events records
                listRecords = ListAvailableSequenceOfEventsRecords(equipment, timeInterval);
                AddComtradeRecords(listComtradeRecords, listRecords, AvailableTypes.SequenceOfEvents, equipment.Id);

                // Get steady state records
                listRecords = ListAvailableSteadyStateRecords(equipment, timeInterval);
                AddComtradeRecords(listComtradeRecords, listRecords, AvailableTypes.SteadyState, equipment.Id);

                // As in the other overload, traveling-wave records are listed only for DeviceModel
                // "RPV".
                if (equipment.DeviceModel == "RPV")
                {
                    // Get traveling wave records
                    listRecords = ListAvailableTravelingWaveRecords(equipment, timeInterval);
                    AddComtradeRecords(listComtradeRecords, listRecords, AvailableTypes.TravelingWave1, equipment.Id);
                }
            }
            catch (Exception exception)
            {
                Logger.ErrorException(string.Format("Error listing available comtrade records from: {0}.", equipment.Name), exception);
                // Any exception from any of the listings discards the whole result.
                return null;
            }

            return listComtradeRecords;
        }

        /// <summary>
        /// List available comtrade records.
        /// </summary>
        /// <param name="equipment">Equipment</param>
        /// <param name="faultLocationResultService">Fault location service to list the fault location results</param>
        /// <returns>Comtrade records mapped by type</returns>
        public Dictionary<String, List<Model.Comtrade.Comtrade>> ListAvailableComtradeRecords(Model.Equipment.Equipment equipment, FaultLocationResultService faultLocationResultService)
        {
            // Reads only the local database, never the device. Each list is capped by RowsLimit,
            // and a null list is logged and its key left out instead of failing the call.
            Logger.Debug("Listing available records in the local repository for equipment '{0}'.", equipment.Name);

            try
            {
                Dictionary<String, List<Model.Comtrade.Comtrade>> listComtradeRecords = new Dictionary<string, List<Model.Comtrade.Comtrade>>();
                List<Model.Comtrade.Comtrade> listRecords;

                ///*********************
                ///** WAVE FORM (LIST) **
                ///*********************
                listRecords = comtradeRepository.ListWaveFormRecords(equipment.RowsLimit, equipment.Id);

                if (listRecords != null)
                {
                    // Wave form records go under the Fault key, matching the two device-polling
                    // overloads.
                    listComtradeRecords.Add(StringEnum.GetStringValue(AvailableTypes.Fault), listRecords);
                }
                else
                {
                    Logger.Debug("Error listing local wave form records!");
                }

                ///*************************
                ///** DISTURBANCE (LIST) **
                ///*************************
                listRecords = comtradeRepository.ListDisturbanceRecords(equipment.RowsLimit, equipment.Id);

                if (listRecords != null)
                {
                    listComtradeRecords.Add(StringEnum.GetStringValue(AvailableTypes.Disturbance), listRecords);
                }
                else
                {
                    Logger.Debug("Error listing local disturbance records!");
                }

                ///***********************
                ///** DISTURBANCE CONTINUOUS (LIST) **
                ///***********************
                listRecords = comtradeRepository.ListDisturbanceContinuousRecords(equipment.RowsLimit, equipment.Id);

                if (listRecords != null)
                {
                    // This type has its own key here; the device-polling overloads never produce
                    // it.
                    listComtradeRecords.Add(StringEnum.GetStringValue(AvailableTypes.DisturbanceContinuous), listRecords);
                }
                else
                {
                    Logger.Debug("Error listing local distubance continuous records!");
                }


                ///*************************
                ///** TRAVELING WAVE (LIST) **
                ///*************************
                listRecords = comtradeRepository.ListTravelingWaveRecords(equipment.RowsLimit, equipment.Id);

                // Fault location results are loaded into the traveling-wave list before it is
                // stored, so callers receive records with their results attached.
                faultLocationResultService.LoadFaultLocationResultList(listRecords);

                if (listRecords != null)
                {
                    // Stored under the TravelingWave1 key, matching the polling overloads, though
                    // this overload lists them for every device model.
                    listComtradeRecords.Add(StringEnum.GetStringValue(AvailableTypes.TravelingWave1), listRecords);
                }
                else
                {
                    Logger.Debug("Error listing local traveling wave records!");
                }

                ///********************
                ///** STEADY STATE (LIST) **
                ///********************
                listRecords = comtradeRepository.ListSteadyStateRecords(equipment.RowsLimit, equipment.Id);

                if (listRecords != null)
                {
                    listComtradeRecords.Add(StringEnum.GetStringValue(AvailableTypes.SteadyState), listRecords);
                }
                else
                {
                    Logger.Debug("Error listing local steady state records!");
                }

                ///*************************
                ///** SEQUENCE OF EVENTS (LIST) **
                ///*************************
                listRecords = comtradeRepository.ListSequenceOfEventsRecords(equipment.RowsLimit, equipment.Id);

                if (listRecords != null)
                {
                    listComtradeRecords.Add(StringEnum.GetStringValue(AvailableTypes.SequenceOfEvents), listRecords);
                }
                else
                {
                    Logger.Debug("Error listing local sequence of events records!");
                }

                return listComtradeRecords;
            }
            catch (Exception exception)
            {
                // Repository failures give null for the whole dictionary, not just the failing
                // type.
                Logger.ErrorException("Error listing comtrade records.", exception);
                return null;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Registers all Comtrade records to the container. Comtrade records must already be loaded with status.
        /// </summary>
        /// <param name="container">Container</param>
        /// <param name="comtradeRecords">Comtrade records</param>
        /// <param name="comtradeRecordType">Type of the Comtrade record</param>
        /// <param name="equipmentId">Equipment ID</param>
        private void AddComtradeRecords(Dictionary<String, List<Model.Comtrade.Comtrade>> container, List<Model.Comtrade.Comtrade> comtradeRecords, AvailableTypes comtradeRecordType, Int32 equipmentId)
        {
            // A null list adds no key. A type added twice makes Dictionary.Add throw
            // ArgumentException, which the callers' catch turns into a null result.
            if (comtradeRecords != null)
            {
                // Download status is loaded again here, even though the ListAvailable* wrappers
                // have already loaded it for the same list.
                comtradeRepository.LoadRecordsDownloadStatus(comtradeRecords, equipmentId);
                container.Add(StringEnum.GetStringValue(comtradeRecordType), comtradeRecords);
            }
        }
        #endregion
    }
}
