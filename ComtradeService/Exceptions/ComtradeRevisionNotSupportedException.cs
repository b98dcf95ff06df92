namespace ComtradeService.Exceptions
{
    using System;
    /// <summary>
    /// Exceção de versão do Comtrade não suportada.
    /// </summary>
    public class ComtradeRevisionNotSupportedException : Exception
    {
        /// <summary>
        /// Ano da revisão.
        /// </summary>
        public int RevisionYear { get; private set; }

        /// <summary>
        /// Mensagem de erro lançada.
        /// </summary>
        public override string Message
        {
            get 
            {
                return string.Format(Resources.ComtradeRevisionNotSupportedExceptionMessage, RevisionYear);
            }
        }

        /// <summary>
        /// Construtor com o ano de revisão.
        /// </summary>
        /// <param name="revisionYear">Ano de revisão da versão do Comtrade</param>
        public ComtradeRevisionNotSupportedException(int revisionYear)
        {
            RevisionYear = revisionYear;
        }
    }
}
