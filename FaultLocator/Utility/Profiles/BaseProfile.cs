/*
 * Base for fault profiles, pairing an algorithm with an enabled flag and a type. Two profiles are
 * equal when their type, enabled flag and algorithm (by the algorithm's own Equals) match. The
 * hash uses only the type, so equal profiles share a hash.
 */
using FaultLocator.Enums;
using FaultLocator.Utility.Algorithms;
using NLog;

namespace FaultLocator.Utility.Profiles
{
    public abstract class BaseProfile
    {
        protected static readonly Logger logger = LogManager.GetLogger(nameof(Profiles));
        public abstract EnumProfileType Type { get; }
        public virtual BaseAlgorithm Algorithm { get; protected set; }
        public bool Enabled { get; set; }

        public BaseProfile(BaseAlgorithm algorithm, bool enabled)
        {
            Algorithm = algorithm;
            Enabled = enabled;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is BaseProfile item) || !Algorithm.Equals(item.Algorithm) || Enabled != item.Enabled || Type != item.Type)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode() << 2;
        }
    }
}
