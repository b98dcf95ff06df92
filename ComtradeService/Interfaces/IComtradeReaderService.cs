/*
 * Service contract for listing terminals, listing a terminal's records of one type, and loading a
 * given record.
 */
using Models = ComtradeService.Models;
using System.Collections.Generic;

namespace ComtradeService.Interfaces
{
    public interface IComtradeReaderService
    {
        List<ITerminal> GetTerminals();

        List<IComtradeRecord> ListRecords(ITerminal terminal, Models.ComtradeRecordType type);

        void LoadRecord(IComtradeRecord record);
    }
}
