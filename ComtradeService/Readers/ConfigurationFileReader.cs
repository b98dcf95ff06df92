/*
 * Parses COMTRADE configuration text, held as Lines by the base reader, into the Configuration
 * object passed to the constructor. Populate runs a chain of loaders. Each loader reads fields at
 * fixed line positions, and most positions after the channel lines are worked out from counts that
 * earlier loaders stored in Cfg. The revision year, read first, decides which optional fields the
 * channel lines carry and whether a time multiplier is read. Bad numbers or missing fields surface
 * as exceptions from the parse calls, and out-of-range line positions surface as
 * MalformedComtradeConfigurationException.
 */
using System;
using System.Globalization;
using ComtradeService.Exceptions;
using ComtradeService.Models;
using Timestamp;

namespace ComtradeService.Readers
{
    /// <summary>
    /// Reader for Comtrade Configuration File .CFG
    /// </summary>
    public class ConfigurationFileReader : BaseTextFileReader
    {
        #region Constants

        private const char _FIELD_SEPARATOR = ',';
        private const ComtradeRevisionYear _DEFAULT_REVISION_YEAR = ComtradeRevisionYear.IEEE_1991;

        private const int _INFORMATION_LINE = 0;

        private const int _RECORDS_HEADER_LINE = 1;
        private const int _FIRST_CHANNEL_LINE = 2;

        private const int _ADD_RATES_LINE = 1;
        private const int _ADD_DATES_LINE = 3;
        private const int _ADD_DATA_TYPE_LINE = 5;
        private const int _ADD_TIME_MULTI_LINE = 6;

        private const int _STATION_NAME_IDX = 0;
        private const int _STATION_IDENTIFIER_IDX = 1;

        private const int _ANALOG_CHANNEL_IDX = 0;
        private const int _ANALOG_CHANNEL_NAME_IDX = 1;
        private const int _ANALOG_CHANNEL_PHASE_NAME_IDX = 2;
        private const int _ANALOG_CHANNEL_POWERLINE_NAME_IDX = 3;
        private const int _ANALOG_CHANNEL_UNIT_IDX = 4;
        private const int _ANALOG_CHANNEL_MULTIPLIER_IDX = 5;
        private const int _ANALOG_CHANNEL_OFFSET_IDX = 6;
        private const int _ANALOG_CHANNEL_SKEW_IDX = 7;
        private const int _ANALOG_CHANNEL_LOWER_LIMIT_IDX = 8;
        private const int _ANALOG_CHANNEL_UPPER_LIMIT_IDX = 9;
        private const int _ANALOG_CHANNEL_PRIMARY_FACTOR_IDX = 10;
        private const int _ANALOG_CHANNEL_SECONDARY_FACTOR_IDX = 11;
        private const int _ANALOG_CHANNEL_SCALING_FACTOR_IDENTIFIER_IDX = 12;

        private const int _DIGITAL_CHANNEL_IDX = 0;
        private const int _DIGITAL_CHANNEL_NAME_IDX = 1;
        private const int _DIGITAL_CHANNEL_PHASE_NAME_IDX = 2;
        private const int _DIGITAL_CHANNEL_POWERLINE_NAME_IDX = 3;
        /// <summary>
        /// The 1991 lines carry the normal state as the third field. The 1999 lines put phase and
        /// circuit fields before it, which moves it to the fifth.
        /// </summary>
        private const int _DIGITAL_CHANNEL_STATE_1991_IDX = 2;
        private const int _DIGITAL_CHANNEL_STATE_1999_IDX = 4;

        private const int _DATE_IDX = 0;
        private const int _TIME_IDX = 1;

        /// <summary>
        /// Time text is split at '.', so index 1 holds the fractional-second digits.
        /// </summary>
        private const int _NANOSECONDS_IDX = 1;

        #endregion

        #region Attributes

        /// <summary>
        /// Configuration storage object.
        /// </summary>
        public Configuration Cfg { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="cfg" ><see cref="Comtrade" /><see cref="Cfg" /></param>
        public ConfigurationFileReader(Configuration cfg)
        {
            // The loaders write into this object rather than into a new one.
            Cfg = cfg;
        }
        #endregion

        #region Protected

        /// <summary>
        /// The order matters. RevisionYear is used when parsing channel lines. TotalInputChannels
        /// places the frequency line and every line after it. NumberOfSampleRates, through
        /// ExtraRatesLines, shifts the date, data type and multiplier lines.
        /// </summary>
        protected override void Populate()
        {
            LoadBasicInformation();
            LoadRecordsHeader();
            LoadAnalogChannelsHeaders();
            LoadDigitalInputChannelsHeaders();
            LoadFrequency();
            LoadRates();
            LoadDates();
            LoadDataType();
            LoadTimeMultiplier();
        }
        #endregion

        #region Private

        private void LoadBasicInformation()
        {
            int lineNumber = _INFORMATION_LINE;
            // Throws with the line index when that index exceeds the line count.
            if (lineNumber > Lines.Count) throw new MalformedComtradeConfigurationException(lineNumber);

            string[] fields = Lines[lineNumber].Trim().Split(_FIELD_SEPARATOR);
            // With fewer than two fields, the names keep whatever values Cfg already had. The
            // revision year is still set below.
            if (fields.Length >= 2)
            {
                Cfg.StationName = fields[_STATION_NAME_IDX].Trim();
                Cfg.DeviceName = fields[_STATION_IDENTIFIER_IDX].Trim();
            }
            // Si no existe un año de revisión para el estándar, se asigna 1991
            Cfg.RevisionYear = fields.Length >= 3 ? ParseComtradeRevisionYear(Convert.ToInt32(fields[2].Trim()))
                                            : _DEFAULT_REVISION_YEAR;
        }

        private ComtradeRevisionYear ParseComtradeRevisionYear(int year)
        {
            // A cast accepts any number, so a year the enum lacks is refused here.
            if (!Enum.IsDefined(typeof(ComtradeRevisionYear), year))
                throw new ComtradeRevisionNotSupportedException(year);

            try
            {
                return (ComtradeRevisionYear)year;
            }
            catch
            {
                throw new ComtradeRevisionNotSupportedException(year);
            }
        }

        /// <summary>
        /// Reads a line such as '5,3A,2D'. The A and D suffixes are stripped, giving 5, 3 and 2.
        /// </summary>
        private void LoadRecordsHeader()
        {
            int lineNumber = _RECORDS_HEADER_LINE;
            if (lineNumber > Lines.Count) throw new MalformedComtradeConfigurationException(lineNumber);

            string[] fields = Lines[lineNumber].Trim().Split(_FIELD_SEPARATOR);
            // With fewer than three fields, all three counts keep their prior values.
            if (fields.Length >= 3)
            {
                // The total is used on its own to place the frequency line, while the analog and
                // digital counts place the channel lines.
                Cfg.TotalInputChannels = Convert.ToInt32(fields[0].Trim());
                // Only upper-case A and D are removed; any other leftover text makes
                // Convert.ToInt32 throw.
                Cfg.AnalogInputChannels = Convert.ToInt32(fields[1].Replace("A", "").Trim());
                Cfg.DigitalInputChannels = Convert.ToInt32(fields[2].Replace("D", "").Trim());
            }
        }

        private void LoadAnalogChannelsHeaders()
        {
            int lineNumber = _FIRST_CHANNEL_LINE;
            int lastLine = _FIRST_CHANNEL_LINE + Cfg.AnalogInputChannels;
            if (lastLine > Lines.Count) throw new MalformedComtradeConfigurationException(lastLine);

            // The array is sized from the header count; zero analog channels gives an empty array
            // and no lines are read.
            Cfg.AnalogInputChannelHeaders = new AnalogInputChannelHeader[Cfg.AnalogInputChannels];
            for (int i = 0; i < Cfg.AnalogInputChannels; i++)
            {
                string line = Lines[lineNumber].Trim();
                Cfg.AnalogInputChannelHeaders[i] = ObtainAnalogChannelHeader(line, _FIELD_SEPARATOR,
                                                                                                Cfg.RevisionYear,
                                                                                                NumberFormat);

                lineNumber++;
            }
        }

        /// <summary>
        /// Reads at least ten fields, or thirteen for 1999; a shorter line throws
        /// IndexOutOfRangeException. Doubles use the '.' format passed in. Index and limits go
        /// through Convert.ToInt32 with the current culture, so a limit like '1.5' throws
        /// FormatException.
        /// </summary>
        private AnalogInputChannelHeader ObtainAnalogChannelHeader(string data, char fieldSeparator,
                                                                    ComtradeRevisionYear revisionYear,
                                                                    NumberFormatInfo doubleNumberFormat)
        {
            AnalogInputChannelHeader header = new AnalogInputChannelHeader();
            string[] fields = data.Split(fieldSeparator);

            header.Index = Convert.ToInt32(fields[_ANALOG_CHANNEL_IDX].Trim());
            header.Name = fields[_ANALOG_CHANNEL_NAME_IDX].Trim();
            header.PhaseName = fields[_ANALOG_CHANNEL_PHASE_NAME_IDX].Trim();
            header.CircuitComponentName = fields[_ANALOG_CHANNEL_POWERLINE_NAME_IDX].Trim();
            header.Unit = fields[_ANALOG_CHANNEL_UNIT_IDX].Trim();
            header.Multiplier = Convert.ToDouble(fields[_ANALOG_CHANNEL_MULTIPLIER_IDX].Trim(), doubleNumberFormat);
            header.Offset = Convert.ToDouble(fields[_ANALOG_CHANNEL_OFFSET_IDX].Trim(), doubleNumberFormat);
            header.TimeSkew = Convert.ToDouble(fields[_ANALOG_CHANNEL_SKEW_IDX].Trim(), doubleNumberFormat);
            header.LowerLimitValue = Convert.ToInt32(fields[_ANALOG_CHANNEL_LOWER_LIMIT_IDX].Trim());
            header.UpperLimitValue = Convert.ToInt32(fields[_ANALOG_CHANNEL_UPPER_LIMIT_IDX].Trim());

            // For other revisions, PrimaryFactor, SecondaryFactor and ScalingFactorIdentifier keep
            // their defaults.
            if (revisionYear == ComtradeRevisionYear.IEEE_1999)
            {
                header.PrimaryFactor = Convert.ToDouble(fields[_ANALOG_CHANNEL_PRIMARY_FACTOR_IDX].Trim(),
                                                doubleNumberFormat);
                header.SecondaryFactor = Convert.ToDouble(fields[_ANALOG_CHANNEL_SECONDARY_FACTOR_IDX].Trim(),
                                                doubleNumberFormat);
                // The text is upper-cased first, so 'p' and 'P' both map to Primary. Any other
                // letter throws ScalingFactorIdentifierNotSupportedException.
                header.ScalingFactorIdentifier = ParseScalingIdentifier(fields[_ANALOG_CHANNEL_SCALING_FACTOR_IDENTIFIER_IDX]
                                                    .Trim()
                                                    .ToUpper());
            }

            return header;
        }

        private ScalingFactorIdentifierType ParseScalingIdentifier(string scalingIdentifier)
        {
            switch (scalingIdentifier)
            {
                case "P":
                case "p":
                    return ScalingFactorIdentifierType.Primary;
                case "S":
                case "s":
                    return ScalingFactorIdentifierType.Secondary;
                default:
                    throw new ScalingFactorIdentifierNotSupportedException(scalingIdentifier);
            }
        }

        /// <summary>
        /// Each access builds a new NumberFormatInfo with '.' as the decimal separator. Otherwise
        /// it uses culture-independent defaults, so '50.0' parses as 50 on any machine.
        /// </summary>
        private static NumberFormatInfo NumberFormat
        {
            get
            {
                NumberFormatInfo nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";
                return nfi;
            }
        }

        /// <summary>
        /// Maps the number to NormalStateType with a plain cast. The whole channel line is what
        /// reaches the exception as its row argument.
        /// </summary>
        private NormalStateType ParseNormalState(int normalState, string channelLine)
        {
            try
            {
                return (NormalStateType)normalState;
            }
            catch
            {
                throw new NormalStateNotSupportedException(normalState, channelLine);
            }
        }

        private void LoadDigitalInputChannelsHeaders()
        {
            int lineNumber = _FIRST_CHANNEL_LINE + Cfg.AnalogInputChannels;
            int lastLine = lineNumber + Cfg.DigitalInputChannels;
            if (lastLine > Lines.Count) throw new MalformedComtradeConfigurationException(lastLine);

            Cfg.DigitalInputChannelHeaders = new DigitalInputChannelHeader[Cfg.DigitalInputChannels];
            // The loop counts from 1, so the array slot is i - 1.
            for (int i = 1; i <= Cfg.DigitalInputChannels; i++)
            {
                string line = Lines[lineNumber].Trim();
                Cfg.DigitalInputChannelHeaders[i - 1] = ObtainDigitalInputChannelHeader(line, _FIELD_SEPARATOR,
                                                                                                Cfg.RevisionYear);

                lineNumber++;
            }
        }

        /// <summary>
        /// The 1991 lines are read as index, name, normal state. The 1999 lines are read as index,
        /// name, phase, circuit component, normal state.
        /// </summary>
        private DigitalInputChannelHeader ObtainDigitalInputChannelHeader(string data, char fieldSeparator,
                                                                            ComtradeRevisionYear revisionYear)
        {
            DigitalInputChannelHeader header = new DigitalInputChannelHeader();
            string[] fields = data.Split(fieldSeparator);
            int normalStateIDX = _DIGITAL_CHANNEL_STATE_1991_IDX;

            header.Index = Convert.ToInt32(fields[_DIGITAL_CHANNEL_IDX].Trim());
            header.Name = fields[_DIGITAL_CHANNEL_NAME_IDX].Trim();

            if (revisionYear == ComtradeRevisionYear.IEEE_1999)
            {
                header.PhaseName = fields[_DIGITAL_CHANNEL_PHASE_NAME_IDX].Trim();
                header.PowerTransmissionLineName = fields[_DIGITAL_CHANNEL_POWERLINE_NAME_IDX].Trim();
                normalStateIDX = _DIGITAL_CHANNEL_STATE_1999_IDX;
            }

            // The normal state must be an integer text; the raw line is passed along for error
            // reporting.
            header.NormalState = ParseNormalState(Convert.ToInt32(fields[normalStateIDX].Trim()), data);
            return header;
        }

        private void LoadFrequency()
        {
            // The frequency line sits right after all channel lines.
            int lineNumber = _FIRST_CHANNEL_LINE + Cfg.TotalInputChannels;
            if (lineNumber > Lines.Count) throw new MalformedComtradeConfigurationException(lineNumber);

            // Parsed with the '.' format, so '60.0' reads as 60.
            Cfg.Frequency = Convert.ToDouble(Lines[lineNumber].Trim(), NumberFormat);
        }

        private void LoadRates()
        {
            // The first of these lines holds the count of rates, and the next holds the first
            // 'rate,end sample' pair.
            int lineNumber = _FIRST_CHANNEL_LINE + Cfg.TotalInputChannels + _ADD_RATES_LINE;
            if (lineNumber > Lines.Count) throw new MalformedComtradeConfigurationException(lineNumber);

            // Stored before anything else here, because ExtraRatesLines reads it for this and
            // every later loader.
            Cfg.NumberOfSampleRates = Convert.ToInt32(Lines[lineNumber].Trim());

            string[] fields = Lines[lineNumber + 1].Trim().Split(_FIELD_SEPARATOR);
            // With fewer than two fields on the first rate line, SampleRate and EndRate keep their
            // prior values.
            if (fields.Length >= 2)
            {
                Cfg.SampleRate = Convert.ToDouble(fields[0].Trim(), NumberFormat);
                // The last rate's end sample is the number of samples in the data file.
                Cfg.EndRate = Convert.ToInt32(Lines[lineNumber + 1 + ExtraRatesLines].Trim().Split(_FIELD_SEPARATOR)[1].Trim());
            }
        }

        /// <summary>
        /// Rate lines after the first: one line for each sampling rate, and one line when there are none.
        /// </summary>
        private int ExtraRatesLines
        {
            // For example, 3 rates give 2 extra lines, while 0 and 1 both give 0.
            get { return Math.Max(Cfg.NumberOfSampleRates, 1) - 1; }
        }

        private void LoadDates()
        {
            // The start timestamp line and, right after it, the trigger timestamp line, each in
            // the form 'date,time'.
            int lineNumber = _FIRST_CHANNEL_LINE + Cfg.TotalInputChannels + _ADD_DATES_LINE + ExtraRatesLines;
            if (lineNumber > Lines.Count) throw new MalformedComtradeConfigurationException(lineNumber);

            string[] startTimestampFields = Lines[lineNumber].Trim().Split(_FIELD_SEPARATOR);

            string[] triggerTimestampFields = Lines[lineNumber + 1].Trim().Split(_FIELD_SEPARATOR);

            // A start date that cannot be parsed ends the whole read with the exception.
            Cfg.StartDate = ConvertFromComtradeDateTimeFormat(startTimestampFields[_DATE_IDX],
                                                                startTimestampFields[_TIME_IDX]);
            // Only MalformedDateTimeException is swallowed, which leaves TriggerDate unchanged. A
            // line without a time field still throws IndexOutOfRangeException.
            try
            {
                Cfg.TriggerDate = ConvertFromComtradeDateTimeFormat(triggerTimestampFields[_DATE_IDX],
                                                                    triggerTimestampFields[_TIME_IDX]);
            }
            catch (MalformedDateTimeException)
            {
                // Stimulus File Datetime could be 0
            }

        }

        /// <summary>
        /// Dates are tried three ways, in order. The first is day-first exact for 1999 files, the
        /// second is invariant general parsing, and the third is the explicit list below. So
        /// '05/03/2020' is 5 March in a 1999 file but 3 May through invariant parsing in a 1991
        /// file.
        /// </summary>
        private NanoDateTime ConvertFromComtradeDateTimeFormat(string date, string time)
        {
            DateTime parsedDate;
            // The 1999 revision writes the date day first (dd/mm/yyyy); the 1991 one month first.
            if (!(Cfg.RevisionYear == ComtradeRevisionYear.IEEE_1999 &&
                    DateTime.TryParseExact(date, "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate)) &&
                !DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
            {
                // Reached only when the earlier attempts fail. The dd/MM forms catch day-first
                // dates that invariant parsing rejects, such as '25/03/2020'.
                string[] dateFormats = { "MM/dd/yyyy", "MM/dd/yy",
                                            "M/dd/yyyy", "M/d/yy",
                                            "dd/MM/yyyy", "dd/MM/yy"};
                if (!DateTime.TryParseExact(date, dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None,
                                                    out parsedDate))
                    throw new MalformedDateTimeException(date, time);
            }


            // 'hh:mm:ss.ffffff' is split so that the whole-second part goes to TimeSpan.TryParse.
            string[] fields = time.Split('.');
            if (fields.Length <= 0) throw new MalformedDateTimeException(date, time);

            TimeSpan timeSpan;
            if (!TimeSpan.TryParse(fields[0], out timeSpan)) throw new MalformedDateTimeException(date, time);

            // The fraction is right-padded to nine digits, so '123456' becomes 123456000 ns and
            // '5' becomes 500000000 ns.
            int nanosecondsSpan = 0;
            if (fields.Length > 1)
            {
                string nanosecondsString = fields[_NANOSECONDS_IDX];
                while (nanosecondsString.Length < 9) nanosecondsString += "0";
                nanosecondsSpan = Convert.ToInt32(nanosecondsString);
            }

            // Whole seconds are added to the date, while the sub-second part travels separately as
            // nanoseconds.
            return new NanoDateTime(parsedDate.Add(timeSpan), nanosecondsSpan);
        }

        private void LoadDataType()
        {
            int lineNumber = _FIRST_CHANNEL_LINE + Cfg.TotalInputChannels + _ADD_DATA_TYPE_LINE + ExtraRatesLines;
            if (lineNumber > Lines.Count) throw new MalformedComtradeConfigurationException(lineNumber);

            // The match is exact and case-sensitive after trimming, so 'binary' or any other text
            // throws DataTypeNotSupportedException.
            string type = Lines[lineNumber].Trim();
            switch (type)
            {
                case "BINARY":
                    Cfg.DataType = DataType.BINARY;
                    break;
                case "ASCII":
                    Cfg.DataType = DataType.ASCII;
                    break;
                default:
                    throw new DataTypeNotSupportedException(type);
            }

        }

        private void LoadTimeMultiplier()
        {
            int lineNumber = _FIRST_CHANNEL_LINE + Cfg.TotalInputChannels + _ADD_TIME_MULTI_LINE + ExtraRatesLines;
            if (lineNumber > Lines.Count) throw new MalformedComtradeConfigurationException(lineNumber);

            // Time multiplier is only present in 1999 Comtrade files
            Cfg.TimeMultiplier = 1d;
            // For other revisions the 1 set above stands and the line is not read.
            if (Cfg.RevisionYear == ComtradeRevisionYear.IEEE_1999)
                Cfg.TimeMultiplier = Convert.ToDouble(Lines[lineNumber].Trim(), NumberFormat);
        }

        #endregion

    }
}
