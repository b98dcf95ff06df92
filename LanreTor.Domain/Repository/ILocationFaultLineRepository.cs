/*
 * Declares LocationFaultLine storage, listed by Comtrade id and written from a whole Comtrade
 * through InsertFaultLocationInfo.
 */
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Comtrade;
using System.Collections.Generic;

namespace LanreTor.Domain.Repository
{
    public interface ILocationFaultLineRepository : IRepository<LocationFaultLine>
	{
        List<LocationFaultLine> GetList(int comtradeId);
        void InsertFaultLocationInfo(Comtrade comtrade);

    }
}
