/*
 * Exception whose message is always the fixed resource text for a missing configuration.
 */
using System;

namespace ComtradeService.Exceptions
{
    public class ConfigurationNotFoundException : Exception
    {

        public override string Message { get
            {
                return Resources.ConfigurationNotFoundExceptionMessage;
            } }

    }
}
