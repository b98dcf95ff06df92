/*
 * Exception for a malformed information row; the row number goes to the base class and the message
 * text comes from resources.
 */
namespace ComtradeService.Exceptions
{
    public class MalformedComtradeInformationException : BaseMalformedComtradeException
    {
        public MalformedComtradeInformationException(int rowNumber) : base(rowNumber)
        {
        }

        protected override string GetErrorMessage()
        {
            return Resources.MalformedComtradeInformationExceptionMessage;
        }
    }
}
