using NLog;
using LanreTor.Domain.Repository;
using Domain = LanreTor.Domain.Model;

namespace LanreTor.Infrastructure.DAO
{
    public partial class AdvancedPowerLineParametersRepository : IAdvancedPowerLineParametersRepository
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string connectionString;

        public AdvancedPowerLineParametersRepository(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public Domain.AdvancedPowerLineParameters Get(int id)
        {
            return new Domain.AdvancedPowerLineParameters();
        }

        public Domain.AdvancedPowerLineParameters GetByPowerLineId(int powerLineId)
        {
            return new Domain.AdvancedPowerLineParameters();
        }
    }
}
