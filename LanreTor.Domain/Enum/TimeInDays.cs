/*
 * Time spans as an internal enum whose values are counted in seconds. For example, LastDay is 24 *
 * 3600 = 86400.
 */
namespace LanreTor.Domain.Enum
{
    using LanreTor.Useful.Enum;

    internal enum TimeInDays
    {
        LastDay = 24 * 3600,
        Last2Days = 2 * 24 * 3600,
        Last7Days = 7 * 24 * 3600,
        Last30Days = 30 * 24 * 3600,
        Last90Days = 90 * 24 * 3600,
        Last180Days = 180 * 24 * 3600,
        Last360Days = 360 * 24 * 3600,
    }
}
