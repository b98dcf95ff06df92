/*
 * Repository contract for AdvancedPowerLineParameters that adds a lookup by power line id to the
 * generic IRepository operations.
 */
namespace LanreTor.Domain.Repository
{
    using LanreTor.Domain.Model;

    public interface IAdvancedPowerLineParametersRepository : IRepository<AdvancedPowerLineParameters>
    {
        /// <summary>
        /// Get
        /// </summary>
        AdvancedPowerLineParameters GetByPowerLineId(int powerLineId);
    }
}
