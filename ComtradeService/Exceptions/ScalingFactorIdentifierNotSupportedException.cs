namespace ComtradeService.Exceptions
{
    using System;
    /// <summary>
    /// Exceção de identificador desconhecido encontrado no arquivo COMTRADE.
    /// </summary>
    public class ScalingFactorIdentifierNotSupportedException : Exception
    {
        /// <summary>
        /// Gets ou sets o identificador informado.
        /// </summary>
        public string ScalingIdentifier { get; private set; }

        /// <summary>
        /// Mensagem de erro lançada.
        /// </summary>
        public override string Message
        {
            get 
            { 
                return string.Format(Resources.ScalingFactorIdentifierNotSupportedException,
                    ScalingIdentifier);
            }
        }

        /// <summary>
        /// Construtor com o identificador de escala identificado.
        /// </summary>
        /// <param name="scalingIdentifier">Identificador de escala.</param>
        public ScalingFactorIdentifierNotSupportedException(string scalingIdentifier)
        {
            ScalingIdentifier = scalingIdentifier;
        }
    }
}
