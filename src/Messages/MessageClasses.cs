using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Core.Messages;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.Communication;

namespace torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Messages
{
    /// <summary>
    /// Informational message about the start of the update process.
    /// </summary>
    public class UpdateEcuCStartedInfoMessage : InfoMessage
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="ecuCConfiguration">EcuC module configuration</param>
        public UpdateEcuCStartedInfoMessage(ModuleConfiguration ecuCConfiguration)
        {
            ModuleName = "EcuCPlugin";
            // All messages from this plugin share module numbers 103 and 140 and differ only by
            // message code.
            MainModuleNumber = 103;
            SubModuleNumber = 140;
            DialogFormat = DialogFormat.PopupOnly;
            MessageCode = 1000;

            // The parameter carries a link to the configuration entity so the message can lead the
            // user to it.
            string entityLink = MessageForwarder.EncodeParameterLinkInfo("entity", ecuCConfiguration);
            AddParameter(ecuCConfiguration.Name, entityLink);
        }
    }

    /// <summary>
    /// Informational message about the successful end of the update process.
    /// </summary>
    public class UpdateEcuCFinishedInfoMessage : InfoMessage
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public UpdateEcuCFinishedInfoMessage()
        {
            ModuleName = "EcuCPlugin";
            MainModuleNumber = 103;
            SubModuleNumber = 140;
            DialogFormat = DialogFormat.Log;
            MessageCode = 1001;
        }
    }

    /// <summary>
    /// Reports two distinct PDUs with the same name; the name parameter links to the PDU found
    /// second.
    /// </summary>
    public class DuplicateIPduNameErrorMessage : ErrorMessage
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public DuplicateIPduNameErrorMessage(PduValue pdu)
        {
            ModuleName = "EcuCPlugin";
            MainModuleNumber = 103;
            SubModuleNumber = 140;
            DialogFormat = DialogFormat.Log;
            // Codes run from 1000 to 1003 across this file, so a new message needs a code not yet
            // used here.
            MessageCode = 1002;

            string entityLink = MessageForwarder.EncodeParameterLinkInfo("entity", pdu);
            AddParameter(pdu.Name, entityLink);
        }
    }

    /// <summary>
    /// Warning message about the unsupported common communication connector.
    /// </summary>
    public class CommonClusterNotSupportedWarningMessage : WarningMessage
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public CommonClusterNotSupportedWarningMessage()
        {
            ModuleName = "EcuCPlugin";
            MainModuleNumber = 103;
            SubModuleNumber = 140;
            DialogFormat = DialogFormat.Log;
            MessageCode = 1003;
        }
    }
}
