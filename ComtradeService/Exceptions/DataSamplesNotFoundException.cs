namespace ComtradeService.Exceptions
{
    using System;
    /// <summary>
    /// Excecão lançada ao colocar o arquivo de dados e não de configuração na FileInfo.
    /// </summary>
    public class DataSamplesNotFoundException : Exception
    {
        /// <summary>
        /// Mensagem de erro lançada.
        /// </summary>
        public override string Message
        {
            get
            {
                return Resources.DataSamplesNotFoundExceptionMessage;
            }
        }
    }
}
