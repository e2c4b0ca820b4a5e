using torneTec.SystemDesk.Core.Exceptions;

namespace torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Exceptions
{
    /// <summary>
    /// Base class for exceptions thrown by the EcuCConfigPlugin.
    /// </summary>
    [System.Serializable]
    public class EcuCPluginException : BaseException
    {
        /// <summary>
        /// Creates a new instance of <see cref="EcuCPluginException"/> which is initialized with the given message.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        public EcuCPluginException(string message)
            : base(message)
        {
        }
    }
}
