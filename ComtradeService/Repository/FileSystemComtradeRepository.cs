/*
 * Serves COMTRADE records from a directory tree. Each subdirectory named 'station,device' is a
 * terminal, and each terminal folder holds one subfolder per record type whose files become
 * records. GetTerminals and ListRecords refresh the directory info first so they see what is on
 * disk now. ListRecords stores each file's full path as the record Id, and LoadRecord later hands
 * that Id to a ComtradeFileReader built around the same record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ComtradeService.Exceptions;
using ComtradeService.Interfaces;
using ComtradeService.Models;
using ComtradeService.Readers;

namespace ComtradeService.Repository
{
    /// <summary>
    /// File System Repostory of Comtrade.
    /// The directory organization is defined in Comtrade Library documentation
    /// </summary>
    public class FileSystemComtradeRepository : IComtradeRepository
    {
        #region Constants

        private const char _FIELD_SEPARATOR = ',';
        private const int _LOCATION_IDX = 0;
        private const int _NAME_IDX = 1;

        private const string _TRAVELING_WAVE_DIRECTORY_NAME = "tw";
        private const string _WAVE_FORM_DIRECTORY_NAME = "fault";
        private const string _STEADY_STATE_DIRECTORY_NAME = "steadystate";
        private const string _DISTURBANCE_DIRECTORY_NAME = "disturbance";

        #endregion

        #region Attributes

        /// <summary>
        /// Internal representation of file system directory.
        /// </summary>
        public DirectoryInfo Repository { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="path" ><see cref="Path" /></param>
        public FileSystemComtradeRepository(string path)
        {
            // DirectoryInfo does not require the path to exist here; a missing root shows up when
            // directories are listed.
            this.Repository = new DirectoryInfo(path);
        }
        #endregion

        #region Public

        /// <summary>
        /// Implements <see cref="ComtradeService.Interfaces.GetTerminals"/>
        /// </summary>
        public List<ITerminal> GetTerminals()
        {
            List<ITerminal> terminals = new List<ITerminal>();

            // Drops cached state so folders created or removed since construction are seen.
            this.Repository.Refresh();
            var subDirectories = this.Repository.GetDirectories();
            foreach (var subDirectory in subDirectories)
            {
                // 'North,Relay1' gives station 'North' and identifier 'Relay1'. Extra comma fields
                // are ignored, and names without a comma are skipped.
                string[] fields = subDirectory.Name.Split(_FIELD_SEPARATOR);
                if (fields.Length <= _NAME_IDX)
                    continue;

                Terminal terminal = new Terminal()
                {
                    StationName = fields[_LOCATION_IDX],
                    RecordingDeviceIdentifier = fields[_NAME_IDX]
                };

                terminals.Add(terminal);
            }

            return terminals;
        }

        /// <summary>
        /// Implements <see cref="ComtradeService.Interfaces.ListRecords"/>
        /// </summary>
        /// <returns><see cref="Path" /> is used to initialize <see cref="ComtradeRecord.Id" /></returns>
        public List<IComtradeRecord> ListRecords(ITerminal terminal, ComtradeRecordType type)
        {
            this.Repository.Refresh();
            string recordTypeDirectory = GetRecordsDirectoryName(type);
            List<IComtradeRecord> result = new List<IComtradeRecord>();

            // The terminal's ToString() text is used as the folder name, giving for example
            // root/<terminal text>/fault for WaveForm. A folder that does not exist makes GetFiles
            // throw DirectoryNotFoundException.
            DirectoryInfo recordsDirectory = new DirectoryInfo(System.IO.Path.Combine(this.Repository.FullName, terminal.ToString(), recordTypeDirectory));

            // Every file in the folder becomes a record, with no extension filter.
            var records = recordsDirectory.GetFiles();
            for (int i = 0; i < records.Length; i++)
            {
                IComtradeRecord record = new FileSystemComtradeRecord();
                // The full path is the key LoadRecord later passes to the reader.
                record.Id = records[i].FullName;
                result.Add(record);
            }
            return result;
        }


        /// <summary>
        /// Loads references to record channels and sample data.
        /// </summary>
        public void LoadRecord(IComtradeRecord record)
        {
            IFileReader comtradeReader = new ComtradeFileReader(record);
            // Read is given the record's Id path and null as its second argument.
            comtradeReader.Read(record.Id, null);
        }

        public string GetPath()
        {
            return this.Repository.FullName;
        }
        #endregion

        #region Private

        /// <summary>
        /// Maps each of the four supported types to its folder name.
        /// </summary>
        private string GetRecordsDirectoryName(ComtradeRecordType type)
        {
            string recordsDirectoryName = "";

            switch (type)
            {
                case ComtradeRecordType.TravelingWave:
                    recordsDirectoryName = _TRAVELING_WAVE_DIRECTORY_NAME;
                    break;
                case ComtradeRecordType.WaveForm:
                    recordsDirectoryName = _WAVE_FORM_DIRECTORY_NAME;
                    break;
                case ComtradeRecordType.SteadyState:
                    recordsDirectoryName = _STEADY_STATE_DIRECTORY_NAME;
                    break;
                case ComtradeRecordType.Disturbance:
                    recordsDirectoryName = _DISTURBANCE_DIRECTORY_NAME;
                    break;
                // Any other enum value throws, carrying the type name.
                default:
                    throw new InvalidComtradeRecordTypeException(type.ToString());
            }

            return recordsDirectoryName;
        }

        #endregion
    }
}
