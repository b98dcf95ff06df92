/*
 * The advanced fault location parameters of a power line. No line has its own yet, so every line
 * gets FaultLocator's default parameters.
 */
using FaultLocator.Utility;

namespace LanreTor.Domain.Model
{
    public class AdvancedPowerLineParameters
    {
        public FaultParameters CreateFaultParameters()
        {
            return new FaultParameters();
        }
    }
}
