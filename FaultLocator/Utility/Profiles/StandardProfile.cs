/*
 * Profile of type STANDARD. Like the other advanced profiles, it requires an AdvancedAlgorithm,
 * but it adds no parameters or checks.
 */
using FaultLocator.Enums;
using FaultLocator.Utility.Algorithms;

namespace FaultLocator.Utility.Profiles
{
    public class StandardProfile : AdvancedProfile
    {
        public StandardProfile(AdvancedAlgorithm algorithm, bool enabled) : base(algorithm, enabled) { }

        public override EnumProfileType Type => EnumProfileType.STANDARD;
    }
}
