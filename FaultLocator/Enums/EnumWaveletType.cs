/*
 * Selects the wavelet family that WaveletAlgorithm passes to the local-maximum search.
 */
namespace FaultLocator.Enums
{
    public enum EnumWaveletType
    {
        DB3,
        SPLINE
    }
}
