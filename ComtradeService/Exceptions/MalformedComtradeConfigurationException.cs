/*
 * Exception for a configuration file row that breaks the expected layout; it hands the row number
 * to its base class and supplies the resource text as its message.
 */
namespace ComtradeService.Exceptions
{
    /// <summary>Configuration file does not follow the standard defined</summary>
    public class MalformedComtradeConfigurationException : BaseMalformedComtradeException
    {
        #region Constructors

        public MalformedComtradeConfigurationException(int rowNumber)
            : base(rowNumber)
        { }

        #endregion

        #region Public

        /// <summary>
        /// The message text comes from resources alone, so it is the same for every row.
        /// </summary>
        protected override string GetErrorMessage()
        {
            return Resources.MalformedComtradeConfigurationExceptionMessage;
        }

        #endregion
    }
}
