/*
 * Normal state, with High as integer 1 and Low as 0, so 0 and 1 values cast directly.
 */
namespace ComtradeService.Models
{
    public enum NormalStateType
    {
        High = 1,
        Low = 0 
    }
}
