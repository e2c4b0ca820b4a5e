using System.ComponentModel;
using torneTec.CmnEcuConfigBaseServices;

namespace torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Autosar_3_0_2.EcuC
{
    /// <summary>
    /// Configuration of the EcuC module
    /// </summary>
    public interface IEcuC : IModule
    {
        /// <summary>
        /// Collection of all Pdu objects flowing through the Com-Stack.
        /// </summary>
        [Description("Collection of all Pdu objects flowing through the Com-Stack.")]
        IContainers<IPduCollection> PduCollection { get; }
    }

    /// <summary>
    /// Collection of all Pdu objects flowing through the Com-Stack.
    /// </summary>
    public interface IPduCollection : IModuleContainer
    {
        /// <summary>
        /// One Pdu flowing through the COM-Stack.
        /// This Pdu is used by all Com-Stack modules to aggree on referencing the same Pdu.
        /// </summary>
        [Description("One Pdu flowing through the COM-Stack.\r\nThis Pdu is used by all Com-Stack modules to aggree on referencing the same Pdu.")]
        IContainers<IPdu> Pdu { get; }
    }

    /// <summary>
    /// One PDU entry per name; the name is shared by all stack modules to reference the same PDU.
    /// </summary>
    public interface IPdu : IModuleContainer
    {
        /// <summary>
        /// Length in bits of the Pdu.
        /// </summary>
        [Description("Length in bits of the Pdu.")]
        long PduLength { get; set; }

        /// <summary>
        /// Optional reference to the PduToFrameMapping from the SystemTemplate which this Pdu represents.
        /// </summary>
        [Description("Optional reference to the PduToFrameMapping from the SystemTemplate which this Pdu represents.")]
        string SysTPduToFrameMappingRef { get; set; }
    }
}
