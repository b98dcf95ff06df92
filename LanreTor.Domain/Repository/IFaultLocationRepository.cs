/*
 * Declares FaultLocation storage, queryable by source or target Comtrade record id, by both ids
 * together, or by a record id with an integer fault type.
 */
using LanreTor.Domain.Model;
using System.Collections.Generic;

namespace LanreTor.Domain.Repository
{
    public interface IFaultLocationRepository : IRepository<FaultLocation>
    {
        List<FaultLocation> ListBySourceComtradeRecordId(int id);
        List<FaultLocation> ListByTargetComtradeRecordId(int id);
        List<FaultLocation> GetList(int sourceComtradeRecordId, int targetComtradeRecordId);
        List<FaultLocation> GetByFaultType(int recordId, int faultType);

    }
}
