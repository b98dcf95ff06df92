/*
 * Encoding of data samples; the readers choose binary or ASCII data parsing from it.
 */
namespace ComtradeService.Models
{
    public enum DataType
    {
        BINARY,
        ASCII
    }
}
