// Stand-in for the host tool's API: exceptions, messages and message links.
using System;
using System.Collections.Generic;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.Core.Exceptions
{
    /// <summary>
    /// Base of the host's exceptions.
    /// </summary>
    [Serializable]
    public class BaseException : Exception
    {
        /// <summary>
        /// Creates the exception with the given message.
        /// </summary>
        public BaseException(string message)
            : base(message)
        {
        }
    }
}

namespace torneTec.SystemDesk.Core
{
    /// <summary>
    /// Encodes links from message parameters to entities.
    /// </summary>
    public static class MessageForwarder
    {
        /// <summary>
        /// Returns a link text of the given kind that names the entity by its qualified name.
        /// </summary>
        public static string EncodeParameterLinkInfo(string kind, Entity entity)
        {
            return kind + ":" + entity.QualifiedName;
        }
    }
}

namespace torneTec.SystemDesk.Core.Messages
{
    /// <summary>
    /// Where a message is shown.
    /// </summary>
    public enum DialogFormat
    {
        /// <summary>Shown in a popup.</summary>
        PopupOnly,
        /// <summary>Written to the log.</summary>
        Log
    }

    /// <summary>
    /// Base of all messages.
    /// </summary>
    public abstract class Message
    {
        private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

        /// <summary>Kind of the message: info, warning or error.</summary>
        public abstract string Kind { get; }

        /// <summary>Name of the module that sends the message.</summary>
        public string ModuleName { get; set; }

        /// <summary>Main module number.</summary>
        public int MainModuleNumber { get; set; }

        /// <summary>Sub module number.</summary>
        public int SubModuleNumber { get; set; }

        /// <summary>Where the message is shown.</summary>
        public DialogFormat DialogFormat { get; set; }

        /// <summary>Code of the message.</summary>
        public int MessageCode { get; set; }

        /// <summary>Parameters as pairs of value and link.</summary>
        public IList<KeyValuePair<string, string>> Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Adds a parameter with its link.
        /// </summary>
        public void AddParameter(string value, string link)
        {
            parameters.Add(new KeyValuePair<string, string>(value, link));
        }
    }

    /// <summary>
    /// Informational message.
    /// </summary>
    public class InfoMessage : Message
    {
        /// <summary>Kind of the message.</summary>
        public override string Kind
        {
            get { return "info"; }
        }
    }

    /// <summary>
    /// Warning message.
    /// </summary>
    public class WarningMessage : Message
    {
        /// <summary>Kind of the message.</summary>
        public override string Kind
        {
            get { return "warning"; }
        }
    }

    /// <summary>
    /// Error message.
    /// </summary>
    public class ErrorMessage : Message
    {
        /// <summary>Kind of the message.</summary>
        public override string Kind
        {
            get { return "error"; }
        }
    }
}
