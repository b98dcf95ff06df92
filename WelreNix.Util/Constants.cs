/*
 * Holds the program's shared fixed values. These are integer codes for record types and messages
 * with dictionaries mapping them to text, file, folder and service names for installing, backing
 * up, restoring and updating the PostgreSQL data, and lookup tables for build versions, record
 * descriptions, alarm texts and month names. The static readonly collections are built once when
 * the type is initialized. Entries read from Resources are therefore fixed in the culture active
 * at that moment, and later culture changes are not seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using WelreNix.Util.Properties;

namespace WelreNix.Util
{
    public static class Constants
    {
        /// <summary>
        /// The record-type codes 0 to 5 are the keys of RecordsItemSource, with 0 standing for
        /// every type rather than one recorder.
        /// </summary>
        public const int TYPE_ALL = 0;
        public const int TYPE_FAULT = 1;        
        public const int TYPE_DISTURBANCE = 2;
        public const int TYPE_TRAVELING_WAVE = 3;
        public const int TYPE_STEADY_STATE = 4; 
        public const int TYPE_SOE = 5;

        /// <summary>
        /// SCLManager.Load binds this namespace to the "scl" prefix so XPath queries against loaded
        /// files can use it.
        /// </summary>
        public const string NAMESPACENAME = "http://www.iec.ch/61850/2003/SCL";

        /// <summary>
        /// A duplicate key in any dictionary initializer here throws ArgumentException during type
        /// initialization, so the first access to Constants would fail with
        /// TypeInitializationException.
        /// </summary>
        public static readonly Dictionary<int, string> RecordsItemSource = new Dictionary<int, string>
        {
             {TYPE_ALL, Resources.All},
             {TYPE_FAULT, Resources.Fault_recorder},
             {TYPE_DISTURBANCE, Resources.Disturbance_recorder},
             {TYPE_TRAVELING_WAVE, Resources.Traveling_Wave_recorder},
             {TYPE_STEADY_STATE, Resources.Steady_state},
             {TYPE_SOE, Resources.SOE}
        };

        public const string POSTGRES_BAT = "postgres.bat";

        public const string POSTGRESQL_SERVICE = "postgresql-9.3";
        public const string PGSQL_TAR = "pgsql.tar";
        /// <summary>
        /// PGSQL_PATH ends with a backslash and can be prefixed directly to a file name, while the
        /// two data folders below do not and need Path.Combine or an added separator.
        /// </summary>
        public const string PGSQL_PATH = @"C:\pgsql\";
        public const string PGSQL_DATA = @"C:\pgsql_data";
        public const string PGSQL_DATA_BACKUP = @"C:\pgsql_data_backup";
        public const string PGHBA_CONF = "pg_hba.conf";
        public const string POSTGRESQL_CONF = "postgresql.conf";        
        public const string WELRENIX_BACKUP_FILE = "WelreNix_backup";        
        /// <summary>
        /// The update file names step through data versions 01 to 05, the same numbers used as
        /// values in CompatibleVersions.
        /// </summary>
        public const string DATABASE_UPDATE_FILE_01_TO_02 = "Database_update_01_to_02";
        public const string DATABASE_UPDATE_FILE_02_TO_03 = "Database_update_02_to_03";
        public const string DATABASE_UPDATE_FILE_03_TO_04 = "Database_update_03_to_04";
        public const string DATABASE_UPDATE_FILE_04_TO_05 = "Database_update_04_to_05";
        public const string USER_FILENAME = "user";
        public const string USERDB_PASSWORD = "<db-password>";
        /// <summary>
        /// A relative path like this resolves against the process's current directory, which can
        /// differ from the executable's folder.
        /// </summary>
        public const string BASE_PATH = @".\content\";

        /// <summary>
        /// The assembly's own folder is used instead of the working directory, so this path stays
        /// the same however the program is launched.
        /// </summary>
        public static readonly string TEMP_PATH = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "temp");
        
        public const string RESTORE_BAT = "restore.bat";
        public const string CHECK_BAT = "check.bat";
        public const string CLEAR_BAT = "clear.bat";
        public const string UPDATE_BAT = "update.bat";
        public const string BACKUP_BAT = "backup.bat";

        public const string BACKUP_PG = "backup.pg";

        public const string DATABASE_HOST = "localhost";
        public const string DATNAME = "WelreNix";
        public const string RESTORE_SQL = "restore.sql";
        public const string RESTORE_TABLE_PG = "restoreTable.pg";
        /// <summary>
        /// The version is inserted after a literal "v0": string.Format with 5 gives
        /// "WelreNix_db_v05.dump", but 10 would give "WelreNix_db_v010.dump".
        /// </summary>
        public const string DATA_BACKUP = "WelreNix_db_v0{0}.dump";

        /// <summary>
        /// Slot {0} takes the password and {1} the database name, for example DATNAME. With pooling
        /// off, every open makes a new physical connection.
        /// </summary>
        public const string CONNECTION_STRING_PG = "Server=127.0.0.1;Port=5432;Pooling=False;Timeout=60;User Id=postgres;Password={0};" + "Database={1}";
        /// <summary>
        /// The double quotes keep the table name's case, since PostgreSQL folds unquoted
        /// identifiers to lower case. Formatting with "Alarm" and 3 gives SELECT exists(select 1
        /// from "Alarm" where id=3).
        /// </summary>
        public const string QUERY_SELECT_EXISTS = "SELECT exists(select 1 from \"{0}\" where id={1})";

        public const string WELRENIX_SOFTWARE_NAME = "RPV Manager";
        public const string RPV_SOFTWARE_FILE_CONFIG = "WelreNix.exe.config";

        public const string DRMANAGER_SOFTWARE_NAME = "Reason DR Manager";
        public const string SOFTWARE_FILE_CONFIG = "ReasonDRManager.exe.config";
        public const string SOFTWARE_NAME = "DRManager";

        public const string CID_FILENAME = "cfg.cid";

        public const string LOGS_DIR_NAME = "logs";

        /// <summary>
        /// These type strings are also keys in DescriptionTypes, where "tw" and "traveling_wave"
        /// map to the same resource text.
        /// </summary>
        public const string TW_TYPE = "tw";
        public const string FAULT_TYPE = "fault";

        public const string ZIC_EXTENSION = ".zic";

        public const string RPV_MODEL = "RPV";
        public const string DR60_MODEL = "DR60";

        public const string CFG_USER = "cfg";
        public const string ADM_USER = "adm";

        /// <summary>
        /// Each build string is a key of CompatibleVersions and must match it character for
        /// character.
        /// </summary>
        public const string BUILD_5 = "5.0.0";
        public const string BUILD_6 = "6.0.0";
        public const string BUILD_6_1 = "6.1.0";
        public const string BUILD_6_2 = "6.2.0";
        public const string BUILD_7 = "7.0.0";
        public const string BUILD_8 = "8.0.0";
        public const string BUILD_8_1 = "8.1.0";
        public const string BUILD_9 = "9.0.0";
        public const string BUILD_9_1_0 = "9.1.0";
        public const string BUILD_9_2_0 = "9.2.0";
        public const string BUILD_9_3_0 = "9.3.0";

        /// <summary>
        /// These distinguish the two encodings a .dat file may use: 0 for binary and 1 for ASCII.
        /// </summary>
        public const int DAT_FILE_BINARY = 0;
        public const int DAT_FILE_ASCII = 1;

        /// <summary>
        /// The codes 0 to 12 are the keys of OutputMessage, and each message text begins with the
        /// same number written as two digits.
        /// </summary>
        public const int MSG_SERVICE_RUNNING = 0;
        public const int MSG_SERVICE_NOT_RUNNING = 1;
        public const int MSG_UNABLE_TO_FIND_SERVICE = 2;
        public const int MSG_UNABLE_TO_START_SERVICE = 3;
        public const int MSG_SERVICE_STOPPED = 4;
        public const int MSG_UNABLE_TO_STOP_SERVICE = 5;
        public const int MSG_DATA_LOADED = 6;
        public const int MSG_UNABLE_TO_LOAD_DATA = 7;
        public const int MSG_DATA_UPDATED = 8;
        public const int MSG_UNABLE_TO_UPDATE_DATA = 9;
        public const int MSG_BACKUP_MADE = 10;
        public const int MSG_UNABLE_TO_BACKUP_DATA = 11;
        public const int MSG_INCOMPATIBLE_DATA_VERSION = 12;

        public const string MOZILLA_FIREFOX_SETTINGS_KEY = "FF";
        public const string INTERNET_EXPLORER_SETTINGS_KEY = "IE";

        public const string MOZILLA_FIREFOX_NAME = "FIREFOX.EXE";
        public const string INTERNET_EXPLORER_NAME = "IEXPLORE.EXE";

        /// <summary>
        /// This path and the next differ only in letter case, and registry key names are not
        /// case-sensitive. Which hive each is opened under is up to the code that reads them.
        /// </summary>
        public const string REGISTER_KEY_FOR_AVAILABLE_BROWSERS = @"SOFTWARE\Clients\StartMenuInternet";
        public const string REGISTER_KEY_FOR_DEFAULT_BROWSER = @"Software\Clients\StartMenuInternet";
        public const string REGISTER_KEY_FOR_APP_PATHS = @"Software\Microsoft\Windows\CurrentVersion\App Paths";

        public const string HOST_OR_IP_LABEL = "HostOrIp";
        public const string INSTALLATION_LABEL = "Installation";
        public const string MODEL_LABEL = "Model";
        public const string NAME_LABEL = "Name";

        public const string SOE_TYPE = "soe";

        /// <summary>
        /// These are typed long because 5000000000 exceeds int.MaxValue (2147483647). The first
        /// limit is 25 times smaller than the second.
        /// </summary>
        public const long TRAVELING_WAVE_RECORD_TIME_DIFFERENCE_LIMIT = 200000000; 
        public const long WAVE_FORM_RECORD_TIME_DIFFERENCE_LIMIT = 5000000000;
        public const double MAXIMUM_DISTANCE_DIFFERENCE_BETWEEN_FAULTS_KM = 0.5;

        public const string PHASE_N = "N";

        /// <summary>
        /// 60 × 60 × 24 evaluates to 86400, the number of seconds in a day.
        /// </summary>
        public const int TIME_MULTIPLIER = 60 * 60 * 24;

        /// <summary>
        /// The build version is interpolated into message 12 only once, at type initialization, so
        /// it cannot change while the program runs.
        /// </summary>
        public static readonly Dictionary<int, string> OutputMessage = new Dictionary<int, string>
        {
             {MSG_SERVICE_RUNNING, "00:The database service is running."},
             {MSG_SERVICE_NOT_RUNNING, "01:The database service isn't running. Please try to start the service."},
             {MSG_UNABLE_TO_FIND_SERVICE, "02:Unable to find the database service. Please try to install the service again."},
             {MSG_UNABLE_TO_START_SERVICE, "03:Unable to start database service. Please try to install the service again."},
             {MSG_SERVICE_STOPPED, "04:The database service is stopped."},
             {MSG_UNABLE_TO_STOP_SERVICE, "05:Unable to stop database service."},
             {MSG_DATA_LOADED, "06:The database service is running and database data were loaded."},
             {MSG_UNABLE_TO_LOAD_DATA, "07:Unable to load database data. Please try to install the service again."},
             {MSG_DATA_UPDATED, "08:The update of database data was successful."},
             {MSG_UNABLE_TO_UPDATE_DATA, "09:Unable to update database data. Please try to update the data again."},
             {MSG_BACKUP_MADE, "10:The backup of database data was successful."},
             {MSG_UNABLE_TO_BACKUP_DATA, "11:Unable to backup database data. Please try to backup the data again."},
             {MSG_INCOMPATIBLE_DATA_VERSION, $"12:The database service is running but the version of database data is incompatible with Reason DR Manager {Utility.GetBuildVersion()}. Please try to update the data again."}
        };

        /// <summary>
        /// Thirteen table names in alphabetical order. The casing must match the quoted identifiers
        /// used in queries such as QUERY_SELECT_EXISTS.
        /// </summary>
        public static readonly List<string> DatabaseTables = new List<string>
        {
            {"Alarm"},
            {"Comtrade"},
            {"Contact"},
            {"ContactInstallation"},
            {"Equipment"},
            {"EquipmentPoolManagerConfig"},
            {"FaultLocation"},
            {"FaultLocationAlgorithm"},
            {"Installation"},
            {"LocationFaultLine"},
            {"MailConfig"},
            {"Powerline"},
            {"Version"}
        };

        /// <summary>
        /// These nine entries are a subset of DatabaseTables that leaves out Comtrade,
        /// FaultLocation, LocationFaultLine and Version. A List keeps the order written here, so
        /// callers that iterate it follow this sequence.
        /// </summary>
        public static readonly List<string> SettingsTables = new List<string>
        {
            {"EquipmentPoolManagerConfig"},
            {"FaultLocationAlgorithm"},
            {"MailConfig"},
            {"Installation"},
            {"Contact"},
            {"ContactInstallation"},
            {"Equipment"},
            {"Alarm"},
            {"Powerline"}
        };

        /// <summary>
        /// Maps a build string to a data version number. The empty string maps to 0, and several
        /// builds share one number: 6.0.0, 6.1.0 and 6.2.0 all give 2, while 9.0.0 through 9.3.0
        /// give 5.
        /// </summary>
        public static readonly Dictionary<string, int> CompatibleVersions = new Dictionary<string, int>
        {
            {string.Empty, 0},
            {BUILD_5, 1},
            { BUILD_6,2},
            { BUILD_6_1,2},
            { BUILD_6_2,2},
            { BUILD_7, 3},
            { BUILD_8,4},
            { BUILD_8_1,4},
            { BUILD_9,5},
            { BUILD_9_1_0, 5},
            { BUILD_9_2_0, 5},
            { BUILD_9_3_0, 5}
        };

        /// <summary>
        /// The keys are record type strings, and lookups use the default case-sensitive comparer,
        /// so "Fault" would not match "fault". The "soe" literal equals SOE_TYPE, so adding
        /// SOE_TYPE as a key would be a duplicate.
        /// </summary>
        public static readonly Dictionary<string, string> DescriptionTypes = new Dictionary<string, string>
        {
            { FAULT_TYPE, Resources.Fault },
            { "disturbance", Resources.Disturbance },
            { "traveling_wave", Resources.Traveling_Wave},
            { "steadystate", Resources.Steady_state},
            { "soe", Resources.SOE},
            { "continuous", Resources.Disturbance_Continuous},
            { "plt", Resources.Flicker_PLT},
            { "pst", Resources.Flicker_PST },
            { "avgs", Resources.Average_series },
            {"oharmp01", Resources.Odd_Harmonics_P01},
            { "oharmp10", Resources.Odd_Harmonics_P10 },
            { "oharmp50", Resources.Odd_Harmonics_P50 },
            { "oharmp90", Resources.Odd_Harmonics_P90 },
            { "oharmp95", Resources.Odd_Harmonics_P95 },
            { "oharmp99", Resources.Odd_Harmonics_P99 },
            { "eharmp01", Resources.Even_Harmonics_P01},
            { "eharmp10", Resources.Even_Harmonics_P10 },
            { "eharmp50", Resources.Even_Harmonics_P50 },
            { "eharmp90", Resources.Even_Harmonics_P90 },
            { "eharmp95", Resources.Even_Harmonics_P95 },
            { "eharmp99", Resources.Even_Harmonics_P99 },
            { "waveform", Resources.Wave_Form },
            { "syncrophasors", Resources.Syncrophasors },
            { TW_TYPE, Resources.Traveling_Wave },
            { "faultcontinuous", Resources.Fault_Continuous }
        };

        /// <summary>
        /// The keys are exact English alarm texts, including spacing and the hyphen, and they are
        /// compared case-sensitively.
        /// </summary>
        public static readonly Dictionary<string,string> DescriptionAlarms = new Dictionary<string, string>{
            {"Communication error",Resources.Communication_error},
            {"Equipment not ready",Resources.Equipment_not_ready},
            {"Primary power not found",Resources.Primary_power_not_found},
            {"High temperature",Resources.High_temperature},
            {"Cooler fail",Resources.Cooler_fail},
            {"Equipment not sync",Resources.Equipment_not_sync},
            {"Low memory - fault",Resources.Low_memory_fault},
            {"Low memory - disturbance",Resources.Low_memory_disturbance},
            {"Low memory - continuous",Resources.Low_memory_continuous},
            {"Low memory - Soe",Resources.Low_memory_Soe},
            {"Low memory - Tw",Resources.Low_memory_Tw},
            {"Slot or enlace problem",Resources.Slot_or_enlace_problem},
            {"Class C Chain OK",Resources.Class_C_Chain_OK},
            {"Internal failure",Resources.Internal_failure},
            {"No records in period",Resources.No_records_in_period},
            {"Too many records in period",Resources.Too_many_records_in_period},
            {"Lost TW link",Resources.LostTWlink}
        };

        /// <summary>
        /// Turns three-letter English month abbreviations into 1 to 12. Because lookup is
        /// case-sensitive, "jan" or "JAN" is not found.
        /// </summary>
        public static readonly Dictionary<string, int> Months = new Dictionary<string, int>{
            {"Jan",1},
            {"Feb",2},
            {"Mar",3},
            {"Apr",4},
            {"May",5},
            {"Jun",6},
            {"Jul",7},
            {"Aug",8},
            {"Sep",9},
            {"Oct",10},
            {"Nov",11},
            {"Dec",12}
        };
        
    }
}
