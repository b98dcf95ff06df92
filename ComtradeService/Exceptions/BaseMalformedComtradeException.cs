namespace ComtradeService.Exceptions
{
    using System;
    /// <summary>
    /// Exceção genérica de erro de leitura do modelo COMTRADE.
    /// </summary>
    public abstract class BaseMalformedComtradeException : Exception
    {
        /// <summary>
        /// Getter da mensagem de erro.
        /// </summary>
        /// <returns>Mensagem de erro</returns>
        protected abstract string GetErrorMessage();

        /// <summary>
        /// Linha do arquivo onde ocorreu o erro.
        /// </summary>
        public int RowNumber { get; private set; }
        public override string Message
        {
            get { return string.Format(GetErrorMessage(), RowNumber); }
        }
         public BaseMalformedComtradeException(int rowNumber)
        {
            RowNumber = rowNumber;
        }
    }
}
