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
            if (comtradeRecordType == null)
                filePart = fileName.Split('.')[0];

            string[] words = filePart.Split(_SEPARATOR);

            if (words.Length < _REQUIRED_FIELDS_LENGTH)
                throw new Exceptions.MalformedComnameException(fileName);

            if (words[0].Length < _REQUIRED_START_DATE_LENGTH)
                throw new Exceptions.MalformedComnameException(fileName);
            Comname.StartDate = words[0];

            if (words[1].Length < _REQUIRED_START_TIME_LENGTH)
                throw new Exceptions.MalformedComnameException(fileName);
            Comname.StartTime = words[1];

            Comname.TimeCode = words[2];
            Comname.StationIdentifier = words[3];
            Comname.DeviceIdentifier = words[4];
            Comname.CompanyName = words[5];
            if (words.Length > 6)
                Comname.Duration = words[6];
            if (words.Length > 7)
                Comname.Type = words[7];
            if (words.Length > 8)
                Comname.GeographicPositionCoordinates = words[8];
        }

    }

}
