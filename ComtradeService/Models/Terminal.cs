/*
 * Plain terminal model storing its two identifiers in backing fields.
 */
using Interfaces = ComtradeService.Interfaces;

namespace ComtradeService.Models
{
    public class Terminal : Interfaces.ITerminal
    {
        private string _stationName;
        private string _recordingDeviceIdentifier;
        public string StationName { get => _stationName; set => _stationName = value; }
        public string RecordingDeviceIdentifier { get => _recordingDeviceIdentifier; set => _recordingDeviceIdentifier = value;}

        public override string ToString()
        {
            // Joins station name, a comma and the device identifier, and a null part becomes
            // empty; for example, station A with a null device gives "A,".
            return StationName + "," + RecordingDeviceIdentifier;
        }

    }
}
