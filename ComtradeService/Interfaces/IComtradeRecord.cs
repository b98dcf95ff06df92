/*
 * Contract for one recording: its type, its start date and start time as strings, its
 * configuration, information, header and data parts, and GetStartTimestamp returning a
 * NanoDateTime.
 */
using Models = ComtradeService.Models;
using Timestamp;

namespace ComtradeService.Interfaces
{
    public interface IComtradeRecord
    {
        string Id { get; set; }
        Models.ComtradeRecordType Type { get; set; }
        string StartDate { get; set; }
        string StartTime { get; set; }
        Models.Configuration Configuration { get; set; }
        Models.Information Information { get; set; }
        Models.Header Header { get; set; }
        Models.Data Data { get; set; }
        NanoDateTime GetStartTimestamp();
    }
}
