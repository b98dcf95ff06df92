/*
 * Which scaling factor applies; Primary is the default value of the enum.
 */
namespace ComtradeService.Models
{
    public enum ScalingFactorIdentifierType
    {
        Primary,
        Secondary
    }
}
