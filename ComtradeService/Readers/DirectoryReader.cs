/*
 * Loads a recording that is already unpacked in a directory, taking the record name from the
 * directory's own name. It parses that name and, when given a type string, overrides the parsed
 * type. It then reads only the configuration and data files, with the same retry under a name
 * without duration. It extracts nothing, deletes nothing, and does not load information or header
 * files. All results go into the record given to the constructor, and the parsed name and
 * directory are per-call fields.
 */
using System;
using System.IO;
using Interfaces = ComtradeService.Interfaces;
using Models = ComtradeService.Models;
using Readers = ComtradeService.Readers;
using Exceptions = ComtradeService.Exceptions;

namespace ComtradeService.Readers
{
    public class DirectoryReader : Interfaces.IFileReader
    {
        private const string _CONFIGURATION_FILE_EXTENSION = ".cfg";
        private const string _DATA_FILE_EXTENSION = ".dat";
        /// <summary>
        /// Set at the start of each Read and used by every later step to build file names.
        /// </summary>
        private Models.Comname _comname;
        private DirectoryInfo _directory;

        private Interfaces.IComtradeRecord _record;

        public DirectoryReader(Interfaces.IComtradeRecord record)
        {
            _record = record;
        }

        public void Read(string fileName, string comtradeRecordType = null)
        {
            // The path is only wrapped and its existence is not checked here, so a missing
            // directory first shows up when a file inside it is read.
            _directory = new DirectoryInfo(fileName);
            try
            {
                // A non-null type stops ComnameReader from cutting at the first dot, and then
                // replaces whatever type field the name had; for example, directory
                // "aaaaaa,bbbb,c,d,e,f" with type "soe" yields SequenceOfEvents.
                LoadComname(_directory.Name, comtradeRecordType);
                if (comtradeRecordType != null) {
                    _comname.Type = comtradeRecordType;
                }

                LoadComtradeRecordType();
                // Configuration comes before data, since the data reader depends on the
                // configuration's data type, channels and rate.
                LoadConfiguration();
                LoadData();
            } catch(Exception ex) {
                // Any exception from these steps reaches the caller; nothing needs cleaning up
                // because no temporary files were created.
                throw ex;
            }
        }

        private void LoadComname(string directoryName, string comtradeRecordType)
        {
            _comname = new Models.Comname();
            Interfaces.IFileReader reader = new Readers.ComnameReader(_comname);
            
            // The record type is forwarded, so a name containing dots stays whole when a type is
            // given.
            reader.Read(directoryName, comtradeRecordType);
            
            _record.StartDate = _comname.StartDate;
            _record.StartTime = _comname.StartTime;
        }

        private void LoadComtradeRecordType()
        {
            Models.ComtradeRecordType type = Models.ComtradeRecordType.Invalid;
            // Exact, case-sensitive mapping; unmatched or null types leave the record as Invalid.
            switch(_comname.Type)
            {
                case "tw":
                    type = Models.ComtradeRecordType.TravelingWave;
                    break;
                case "fault":
                    type = Models.ComtradeRecordType.WaveForm;
                    break;
                case "faultcontinuous":
                    type = Models.ComtradeRecordType.FaultContinuous;
                    break;
                case "disturbance":
                    type = Models.ComtradeRecordType.Disturbance;
                    break;
                case "steadystate":
                    type = Models.ComtradeRecordType.SteadyState;
                    break;
                case "syncrophasors":
                    type = Models.ComtradeRecordType.Syncrophasors;
                    break;
                case "soe":
                    type = Models.ComtradeRecordType.SequenceOfEvents;
                    break;
                case "avgs":
                    type = Models.ComtradeRecordType.AverageSeries;
                    break;
                case "pst":
                    type = Models.ComtradeRecordType.FlickerPst;
                    break;
                case "plt":
                    type = Models.ComtradeRecordType.FlickerPlt;
                    break;
                case "oharmp01":
                    type = Models.ComtradeRecordType.OddHarmonicsP01;
                    break;
                case "oharmp10":
                    type = Models.ComtradeRecordType.OddHarmonicsP10;
                    break;
                case "oharmp50":
                    type = Models.ComtradeRecordType.OddHarmonicsP50;
                    break;
                case "oharmp90":
                    type = Models.ComtradeRecordType.OddHarmonicsP90;
                    break;
                case "oharmp95":
                    type = Models.ComtradeRecordType.OddHarmonicsP95;
                    break;
                 case "oharmp99":
                    type = Models.ComtradeRecordType.OddHarmonicsP99;
                    break;
                 case "eharmp01":
                    type = Models.ComtradeRecordType.EvenHarmonicsP01;
                    break;
                case "eharmp10":
                    type = Models.ComtradeRecordType.EvenHarmonicsP10;
                    break;
                case "eharmp50":
                    type = Models.ComtradeRecordType.EvenHarmonicsP50;
                    break;
                case "eharmp90":
                    type = Models.ComtradeRecordType.EvenHarmonicsP90;
                    break;
                case "eharmp95":
                    type = Models.ComtradeRecordType.EvenHarmonicsP95;
                    break;
                case "eharmp99":
                    type = Models.ComtradeRecordType.EvenHarmonicsP99;
                    break;
            }
            
            _record.Type = type;
        }

        private void LoadConfiguration()
        {
            _record.Configuration = new Models.Configuration();
            var reader = new ConfigurationFileReader(_record.Configuration);
            
            try
            {
                // The first try uses the short form of the name from Comname.ToShortString, not
                // its full string form.
                Read(reader, _CONFIGURATION_FILE_EXTENSION);
            } catch(Exception e) 
            {
                // Only missing file or directory errors trigger the retry; other exceptions are
                // rethrown unchanged.
                if (e is FileNotFoundException || e is DirectoryNotFoundException) {
                    try 
                    {
                        string comnameWithoutDuration = _comname.ToStringWithoutDuration();
                        Read(reader, _CONFIGURATION_FILE_EXTENSION, comnameWithoutDuration);
                    } catch
                    {
                        // Every failure of the retry, of any kind, is reported as
                        // ConfigurationNotFoundException.
                        throw new Exceptions.ConfigurationNotFoundException();
                    }
                }
                else
                    throw;
            }
        }

        private void LoadData()
        {
            _record.Data = new Models.Data();
            Interfaces.IFileReader reader;
            
            // Binary data needs only the channel lists; ASCII data also takes EndRate from the
            // configuration.
            if (_record.Configuration.DataType == Models.DataType.BINARY)
                reader = new BinaryDataFileReader(_record.Data, _record.Configuration.AnalogInputChannels, _record.Configuration.DigitalInputChannels);
            else
                reader = new AsciiDataFileReader(_record.Data, _record.Configuration.AnalogInputChannels, _record.Configuration.DigitalInputChannels, _record.Configuration.EndRate);

            try
            {
                Read(reader, _DATA_FILE_EXTENSION);
            } catch(Exception e) 
            {
                if (e is FileNotFoundException || e is DirectoryNotFoundException) {
                    try 
                    {
                        string comnameWithoutDuration = _comname.ToStringWithoutDuration();
                        Read(reader, _DATA_FILE_EXTENSION, comnameWithoutDuration);
                    } 
                    catch {
                        // Any retry failure is reported as DataSamplesNotFoundException,
                        // discarding the original error.
                        throw new Exceptions.DataSamplesNotFoundException();
                    }
                }
                else
                    throw;
            }
        }

        private void Read(Interfaces.IFileReader reader, string extension)
        {
            // Builds the directory path plus short name plus extension; for example, short name S
            // with ".dat" gives S.dat inside the given directory.
            string filename = Path.Combine(_directory.FullName, $"{_comname.ToShortString()}{extension}");
            reader.Read(filename);
        }

        private void Read(Interfaces.IFileReader reader, string extension, string comname)
        {
            // Explicit-name variant used for the retry without duration.
            string filename = Path.Combine(_directory.FullName, comname + extension);
            reader.Read(filename);
        }

    }
}
