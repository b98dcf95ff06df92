/*
 * Common contract for readers taking a file name and an optional record type string.
 */
namespace ComtradeService.Interfaces
{
    public interface IFileReader
    {

        void Read(string fileName, string comtradeRecordType = null);
    }
}
