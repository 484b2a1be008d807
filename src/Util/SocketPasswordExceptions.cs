using System;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.Hybrid;

namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    /// <summary>The MatchPort b/g Pro asks for a configuration password and none was given.</summary>
    class SocketPasswordRequiredException : Exception
    {
        /// <summary>
        /// The timeout that revealed the missing password is kept as InnerException.
        /// </summary>
        public SocketPasswordRequiredException(ResponseTimeoutException innerException)
            : base(Resources.PasswordRequired, innerException)
        {
        }
    }

    /// <summary>The MatchPort b/g Pro did not accept the configuration password.</summary>
    class SocketPasswordWrongException : Exception
    {
        /// <summary>
        /// The timeout that revealed the rejection is kept as InnerException.
        /// </summary>
        public SocketPasswordWrongException(ResponseTimeoutException innerException)
            : base(Resources.PasswordWrong, innerException)
        {
        }
    }

    /// <summary>A configuration password was given, but the MatchPort b/g Pro did not ask for one.</summary>
    class NoSocketPasswortConfiguredException : Exception
    {
        /// <summary>
        /// Here too the triggering timeout is kept as InnerException; the message text comes from
        /// Resources.
        /// </summary>
        public NoSocketPasswortConfiguredException(ResponseTimeoutException innerException)
            : base(Resources.PasswordNotAsked, innerException)
        {
        }
    }
}
