/*
 * Revision years, where each member's integer value equals the year in its name.
 */
namespace ComtradeService.Models
{
    public enum ComtradeRevisionYear 
    {
        IEEE_1999 = 1999,
        IEEE_1991 = 1991
    }
}
