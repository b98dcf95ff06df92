namespace ComtradeService.Exceptions
{
    using System;
    /// <summary>
    /// Excecão lançada quando não é encontrado um HeaderField esperado.
    /// </summary>
    public class HeaderNotFoundException : Exception
    {

        /// <summary>
        /// Mensagem de erro lançada.
        /// </summary>
        public override string Message
        {
            get { return Resources.HeaderNotFoundExceptionMessage; }
        }
    }
}
