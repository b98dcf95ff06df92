namespace ComtradeService
{
    using System.Collections.Generic;
    using ComtradeService.Interfaces;
    using ComtradeService.Readers;
    using ComtradeService.Models;

    /// <summary>
    /// Serviço de leitura do Repositorio comtrade.
    /// </summary>
    public class ComtradeReaderService : IComtradeReaderService
    {
        /// <summary>
        /// Repositório de dados de comtrades.
        /// </summary>
        private IComtradeRepository _Repository;

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="repository">Repositório de dados de comtrades.</param>
        public ComtradeReaderService(IComtradeRepository repository)
        {
            _Repository = repository;
        }

        public List<ITerminal> GetTerminals()
        {
            return _Repository.GetTerminals();
        }

        public List<IComtradeRecord> ListRecords(ITerminal terminal, ComtradeRecordType type)
        {
            return _Repository.ListRecords(terminal, type);
        }

        public void LoadRecord(IComtradeRecord record)
        {
            _Repository.LoadRecord(record);
        }
    }
}
