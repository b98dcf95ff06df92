/*
 * Builds the comma-separated header line from the station, device, company and timing fields, in
 * three forms that differ only in how the optional Duration, Type and position fields are written.
 */
using System;

namespace ComtradeService.Models
{
    /// <summary>
    /// Rappresenta il contenuto del file COM
    /// </summary> 
    public class Comname
    {
        public string StartDate { get; set; }
        public string StartTime { get; set; }
        public string TimeCode { get; set; }
        public string StationIdentifier { get; set; }
        public string DeviceIdentifier { get; set; }
        public string CompanyName { get; set; }
        public string Duration { get; set; }
        public string Type { get; set; }
        public string GeographicPositionCoordinates { get; set; }

        /// <summary>
        /// Ritorna righe per il file COM
        /// </summary>
        /// <returns>Righe del file da serializzare</returns>
        public override string ToString()
        {
            // The six base fields are always written; a null one prints as an empty field.
            string comString = string.Format("{0},{1},{2},{3},{4},{5}", StartDate, StartTime, TimeCode, StationIdentifier, DeviceIdentifier, CompanyName);

            // Each optional field is appended only when non-empty, so a missing one drops its
            // slot: with no Duration and Type "T", the line ends "CompanyName,T".
            if (!String.IsNullOrEmpty(Duration)) comString = String.Format("{0},{1}", comString, Duration);
            if (!String.IsNullOrEmpty(Type)) comString = String.Format("{0},{1}", comString, Type);
            if (!String.IsNullOrEmpty(GeographicPositionCoordinates)) comString = String.Format("{0},{1}", comString, GeographicPositionCoordinates);

            return comString;
        }

        /// <summary>
        /// Ritorna righe per il file COM a meno del parametro Duration
        /// </summary>
        /// <returns>Righe del file da serializzare</returns>
        public string ToShortString()
        {
            // Only the six base fields, with no trailing comma.
            return String.Format("{0},{1},{2},{3},{4},{5}", StartDate, StartTime, TimeCode, StationIdentifier, DeviceIdentifier, CompanyName);
        }      

        /// <summary>
        /// Ritorna righe per il file COM a meno del parametro Duration e con la virgola dopo CompanyName
        /// </summary>
        /// <returns>Righe del file da serializzare</returns>
        public string ToStringWithoutDuration()
        {
            // The trailing comma leaves an empty slot where Duration would go, so Type "T" gives
            // "CompanyName,,T". With no Type and no position the line ends in that comma.
            string comString = string.Format("{0},{1},{2},{3},{4},{5},", StartDate, StartTime, TimeCode, StationIdentifier, DeviceIdentifier, CompanyName);
            if (!String.IsNullOrEmpty(Type)) comString = String.Format("{0},{1}", comString, Type);
            if (!String.IsNullOrEmpty(GeographicPositionCoordinates)) comString = String.Format("{0},{1}", comString, GeographicPositionCoordinates);

            return comString;
        }
    }
}
