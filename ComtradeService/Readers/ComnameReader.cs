/*
 * Parses a comma-separated record name into the Comname object handed to the constructor, filling
 * that object's fields in place. The first six fields are required and are checked for count and
 * for minimum start date and start time lengths. Duration, type and geographic position are
 * optional trailing fields.
 */
using System;
using Models = ComtradeService.Models;
using Exceptions = ComtradeService.Exceptions;
using Interfaces = ComtradeService.Interfaces;

namespace ComtradeService.Readers
{
    public class ComnameReader : Interfaces.IFileReader
    {
        private const char _SEPARATOR = ',';
        private const int _REQUIRED_FIELDS_LENGTH = 6;
        private const int _REQUIRED_START_TIME_LENGTH = 4;
        private const int _REQUIRED_START_DATE_LENGTH = 6;
        /// <summary>
        /// Field positions in the comma-separated name: indexes 6 to 8 are optional, and fields
        /// past index 8 are ignored.
        /// </summary>
        private const int _START_DATE_IDX = 0;
        private const int _START_TIME_IDX = 1;
        private const int _TIME_CODE_IDX = 2;
        private const int _STATION_IDENTIFIER_IDX = 3;
        private const int _DEVICE_IDENTIFIER_IDX = 4;
        private const int _COMPANY_NAME_IDX = 5;
        private const int _DURATION_IDX = 6;
        private const int _TYPE_IDX = 7;
        private const int _GEO_POS_IDX = 8;
        private Models.Comname _comname;
        public Models.Comname Comname { get => _comname; private set => _comname = value; }

        public ComnameReader(Models.Comname comname)
        {
            Comname = comname;
        }

        public void Read(string fileName, string comtradeRecordType = null)
        {
            var filePart = fileName;
            // With no record type, the input is treated as a file name, so everything from the
            // first dot on is dropped; for example, "aaaaaa,bbbb,c,d,e,f,g,tw.zip" gives eight
            // fields, with Duration "g" and Type "tw". When a type is given, the whole string is
            // split, dots included.
            if (comtradeRecordType == null)
                filePart = fileName.Split('.')[0];

            string[] words = filePart.Split(_SEPARATOR);

            if (words.Length < _REQUIRED_FIELDS_LENGTH)
                throw new Exceptions.MalformedComnameException(fileName);

            // The checks run in order and each one throws with the full original name; a too-short
            // start time leaves StartDate already written.
            if (words[_START_DATE_IDX].Length < _REQUIRED_START_DATE_LENGTH)
                throw new Exceptions.MalformedComnameException(fileName);
            Comname.StartDate = words[_START_DATE_IDX];

            if (words[_START_TIME_IDX].Length < _REQUIRED_START_TIME_LENGTH)
                throw new Exceptions.MalformedComnameException(fileName);
            Comname.StartTime = words[_START_TIME_IDX];

            Comname.TimeCode = words[_TIME_CODE_IDX];
            Comname.StationIdentifier = words[_STATION_IDENTIFIER_IDX];
            Comname.DeviceIdentifier = words[_DEVICE_IDENTIFIER_IDX];
            Comname.CompanyName = words[_COMPANY_NAME_IDX];
            if (words.Length > _DURATION_IDX)
                Comname.Duration = words[_DURATION_IDX];
            if (words.Length > _TYPE_IDX)
                Comname.Type = words[_TYPE_IDX];
            if (words.Length > _GEO_POS_IDX)
                Comname.GeographicPositionCoordinates = words[_GEO_POS_IDX];
        }

    }

}
