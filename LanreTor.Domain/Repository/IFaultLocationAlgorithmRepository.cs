/*
 * Declares storage for FaultLocationAlgorithm entries, with three parameterless getters for the
 * advanced, basic and timestamp algorithms.
 */
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Comtrade;

namespace LanreTor.Domain.Repository
{
    public interface IFaultLocationAlgorithmRepository : IRepository<Model.FaultLocationAlgorithm>
    {
        FaultLocationAlgorithm GetAdvancedAlgorithm();

        FaultLocationAlgorithm GetBasicAlgorithm();

        FaultLocationAlgorithm GetTimestampAlgorithm();

    }
}
