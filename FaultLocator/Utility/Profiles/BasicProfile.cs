/*
 * Profile of type BASIC that accepts any BaseAlgorithm and adds nothing to the base profile.
 */
using FaultLocator.Enums;
using FaultLocator.Utility.Algorithms;

namespace FaultLocator.Utility.Profiles
{
    public class BasicProfile : BaseProfile
    {
        public BasicProfile(BaseAlgorithm algorithm, bool enabled) : base(algorithm, enabled) { }

        public override EnumProfileType Type => EnumProfileType.BASIC;
    }
}
