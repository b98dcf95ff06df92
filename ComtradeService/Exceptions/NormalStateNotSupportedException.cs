/*
 * Exception for a digital channel normal-state value that cannot be mapped. It stores the value
 * and the channel row text it came from, and builds its message from a resource format string
 * filled with both.
 */
using System;

namespace ComtradeService.Exceptions
{
    public class NormalStateNotSupportedException : Exception
    {
        #region Properties

        public int NormalState { get; private set; }

        public string DigitalChannelRowNumber { get; private set; }

        /// <summary>
        /// The message is composed each time it is read. No text is passed to the base constructor,
        /// so this override is the only source of the message.
        /// </summary>
        public override string Message
        {
            get
            {
                return string.Format(Resources.NormalStateNotSupportedException, NormalState,
                                                                                    DigitalChannelRowNumber);
            }
        }

        #endregion

        #region Constructors

        public NormalStateNotSupportedException(int normalState, string digitalChannelRowNumber)
        {
            NormalState = normalState;
            DigitalChannelRowNumber = digitalChannelRowNumber;
        }

        #endregion
    }
}
