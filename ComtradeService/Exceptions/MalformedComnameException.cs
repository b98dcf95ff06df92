/*
 * Carries the rejected recording name and builds its message on each read by formatting the
 * InvalidComnameExceptionMessage resource with Name.
 */
using ComtradeService.Exceptions;

namespace ComtradeService.Exceptions
{
    public class MalformedComnameException : System.Exception
    {
        public string Name { get; private set; }

        public override string Message
        {
            get
            {
                return string.Format(Resources.InvalidComnameExceptionMessage, Name);
            }
        }
        /// <summary>
        /// The base constructor gets no message text, so only the Message override supplies it.
        /// </summary>
        public MalformedComnameException(string name) : base()
        {
            Name = name;
        }
    }
}
