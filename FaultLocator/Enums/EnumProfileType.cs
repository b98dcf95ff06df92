/*
 * Lists the profile categories. UNDETERMINED is first, so it is the default value of this enum.
 */
namespace FaultLocator.Enums
{
    public enum EnumProfileType
    {
        UNDETERMINED,
        SOTF,                           //SwitchingOnToFault
        HIGH_FREQUENCY_ATTENUATION,
        SATURATED,
        STANDARD,                       
        BASIC
    }
}
