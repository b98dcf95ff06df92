/*
 * A profile that requires an AdvancedAlgorithm. The constructor casts the base algorithm and
 * stores it in a property that hides the base one.
 */
using FaultLocator.Utility.Algorithms;

namespace FaultLocator.Utility.Profiles
{
    public abstract class AdvancedProfile : BaseProfile
    {
        public AdvancedProfile(AdvancedAlgorithm algorithm, bool enabled) : base(algorithm, enabled)
        {
            Algorithm = (AdvancedAlgorithm)base.Algorithm;
        }

        public new AdvancedAlgorithm Algorithm { get; protected set; }
    }
}
