/*
 * Names the algorithm kinds that an algorithm object reports through its Type property.
 */
namespace FaultLocator.Enums
{
    public enum EnumAlgorithmType
    {
        CORRELATION,
        HIGH_IMPEDANCE,
        DB3,
        SPLINE,
        BASIC,
        TIMESTAMP
    }
}
