using System;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Api
{
    /// <summary>
    /// Exception that carries an LtI error code.
    /// </summary>
    public class LtiException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LtiException"/> class.
        /// </summary>
        /// <param name="errorCode">LtI error code</param>
        /// <param name="message">LtI error message</param>
        /// <param name="innerException">Inner exception</param>
        public LtiException(LtiErrorCode errorCode, string message, Exception innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the LtI error code.
        /// </summary>
        public LtiErrorCode ErrorCode { get; }
    }
}
