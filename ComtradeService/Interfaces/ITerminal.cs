/*
 * A terminal identified by its station name and recording device identifier.
 */
namespace ComtradeService.Interfaces
{
    public interface ITerminal
    {
        string StationName { get; set; }
        string RecordingDeviceIdentifier { get; set; }
        string ToString();
    }
}
