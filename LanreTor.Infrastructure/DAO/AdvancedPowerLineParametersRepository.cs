/*
 * Implements the advanced power line parameters repository without any database access, although
 * it stores a connection string. Both lookups hand back a newly constructed default object
 * whatever key is passed, while listing, creating, updating and deleting all throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using NLog;
using LanreTor.Domain.Repository;

namespace LanreTor.Infrastructure.DAO
{
    using Domain = LanreTor.Domain.Model;
    public partial class AdvancedPowerLineParametersRepository : IAdvancedPowerLineParametersRepository
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string connectionString;

        public AdvancedPowerLineParametersRepository(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// The id is not consulted; each call returns a separate new instance with the type's
        /// default property values.
        /// </summary>
        public Domain.AdvancedPowerLineParameters Get(int id)
        {
            return new Domain.AdvancedPowerLineParameters();
        }

        /// <summary>
        /// Like Get, this returns a new default instance and runs no query, so powerLineId has no
        /// effect on the result.
        /// </summary>
        public Domain.AdvancedPowerLineParameters GetByPowerLineId(int powerLineId)
        {
            return new Domain.AdvancedPowerLineParameters();
        }

        /// <summary>
        /// Throws rather than returning an empty list, so callers must not rely on enumerating all
        /// records.
        /// </summary>
        public List<Domain.AdvancedPowerLineParameters> GetList()
        {
            throw new NotSupportedException();
        }

        public void Create(Domain.AdvancedPowerLineParameters advancedPowerLineParameters)
        {
            throw new NotSupportedException();
        }

        public void Update(Domain.AdvancedPowerLineParameters advancedPowerLineParameters)
        {
            throw new NotSupportedException();
        }

        public void Delete(Domain.AdvancedPowerLineParameters advancedPowerLineParameters)
        {
            throw new NotSupportedException();
        }
    }
}
