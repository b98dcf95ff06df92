namespace ComtradeService.Exceptions
{
    using System;
    /// <summary>
    /// Excecão lançada ao colocar o arquivo de configuração e não de dados na FileInfo.
    /// </summary>
    public class InformationNotFoundException : Exception
    {
        /// <summary>
        /// Mensagem de erro lançada.
        /// </summary>
        public override string Message
        {
            get 
            { 
                return Resources.InformationNotFoundExceptionMessage;
            }
        }
    }
}
