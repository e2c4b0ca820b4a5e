// Stand-in for the host tool's API: the entities of the system model that the plug-in reads.
using System.Collections.Generic;
using torneTec.SystemDesk.Entities.Communication;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.TypedElements;
using torneTec.SystemDesk.Entities.Systems;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    /// <summary>
    /// Base of all entities.
    /// </summary>
    public class Entity
    {
        /// <summary>Name of the entity.</summary>
        public string Name { get; set; }

        /// <summary>Entity that owns this one.</summary>
        public Entity Owner { get; set; }

        /// <summary>Path of the names from the outermost owner down to this entity.</summary>
        public string QualifiedName
        {
            get { return (Owner == null ? string.Empty : Owner.QualifiedName) + "/" + Name; }
        }
    }

    /// <summary>
    /// References from an entity to others.
    /// </summary>
    public class ReferenceList<T> : List<T>
    {
        /// <summary>The referenced entities.</summary>
        public IEnumerable<T> AliveTargets
        {
            get { return this; }
        }
    }
}

namespace torneTec.SystemDesk.Entities.EntityFoundation.TypedElements
{
    /// <summary>
    /// Direction of a port.
    /// </summary>
    public enum CommunicationDirectionType
    {
        /// <summary>Receiving.</summary>
        In,
        /// <summary>Sending.</summary>
        Out
    }
}

namespace torneTec.SystemDesk.Entities.Systems
{
    /// <summary>
    /// A system.
    /// </summary>
    public class SystemValue : Entity
    {
    }
}

namespace torneTec.SystemDesk.Entities.Systems.ConnectionAnalysis
{
    /// <summary>
    /// Method that analyzes the connections of a system.
    /// </summary>
    public delegate void AnalyzeSystemDelegate(SystemValue system, ConnectionAnalyzer.AnalysisType analysisType);

    /// <summary>
    /// Analyzes the connections of a system.
    /// </summary>
    public static class ConnectionAnalyzer
    {
        /// <summary>
        /// What to analyze.
        /// </summary>
        public enum AnalysisType
        {
            /// <summary>Frame and PDU ports and their triggerings.</summary>
            FrameAndPduPortsAndTriggerings
        }

        /// <summary>
        /// In the host this derives the ports and triggerings; the stand-in leaves the model as its caller built it.
        /// </summary>
        public static void AnalyzeSystem(SystemValue system, AnalysisType analysisType)
        {
        }
    }
}

namespace torneTec.SystemDesk.Entities.Topology
{
    /// <summary>
    /// An ECU instance.
    /// </summary>
    public class EcuInstanceValue : Entity
    {
        /// <summary>Communication connectors of the ECU.</summary>
        public List<CommunicationConnectorValue> Connectors { get; } = new List<CommunicationConnectorValue>();
    }

    /// <summary>
    /// A communication connector; this exact type stands for a common cluster.
    /// </summary>
    public class CommunicationConnectorValue : Entity
    {
        /// <summary>Frame ports of the connector.</summary>
        public List<FramePortValue> FramePorts { get; } = new List<FramePortValue>();

        /// <summary>IPdu ports of the connector.</summary>
        public List<IPduPortValue> IPduPorts { get; } = new List<IPduPortValue>();
    }

    /// <summary>
    /// A connector to a CAN cluster.
    /// </summary>
    public class CanCommunicationConnectorValue : CommunicationConnectorValue
    {
    }

    /// <summary>
    /// A frame port.
    /// </summary>
    public class FramePortValue : Entity
    {
        /// <summary>Direction of the port.</summary>
        public CommunicationDirectionType CommunicationDirection { get; set; }

        /// <summary>Frame triggerings of the port.</summary>
        public ReferenceList<FrameTriggeringValue> FrameTriggerings { get; } = new ReferenceList<FrameTriggeringValue>();
    }

    /// <summary>
    /// An IPdu port.
    /// </summary>
    public class IPduPortValue : Entity
    {
        /// <summary>Direction of the port.</summary>
        public CommunicationDirectionType CommunicationDirection { get; set; }

        /// <summary>IPdu triggerings of the port.</summary>
        public ReferenceList<IPduTriggeringValue> IPduTriggerings { get; } = new ReferenceList<IPduTriggeringValue>();
    }
}

namespace torneTec.SystemDesk.Entities.Communication
{
    /// <summary>
    /// A frame triggering.
    /// </summary>
    public class FrameTriggeringValue : Entity
    {
        /// <summary>The triggered frame.</summary>
        public FrameValue Frame { get; set; }
    }

    /// <summary>A CAN frame triggering.</summary>
    public class CanFrameTriggeringValue : FrameTriggeringValue
    {
    }

    /// <summary>A FlexRay frame triggering.</summary>
    public class FlexrayFrameTriggeringValue : FrameTriggeringValue
    {
    }

    /// <summary>A LIN frame triggering.</summary>
    public class LinFrameTriggeringValue : FrameTriggeringValue
    {
    }

    /// <summary>
    /// A frame.
    /// </summary>
    public class FrameValue : Entity
    {
        /// <summary>Mappings of PDUs into the frame.</summary>
        public List<PduToFrameMappingValue> PduToFrameMappings { get; } = new List<PduToFrameMappingValue>();
    }

    /// <summary>
    /// Mapping of a PDU into a frame.
    /// </summary>
    public class PduToFrameMappingValue : Entity
    {
        /// <summary>The mapped PDU.</summary>
        public PduValue Pdu { get; set; }
    }

    /// <summary>
    /// Base of all PDUs.
    /// </summary>
    public class PduValue : Entity
    {
    }

    /// <summary>
    /// An IPdu.
    /// </summary>
    public class IPduValue : PduValue
    {
        /// <summary>Length of the PDU.</summary>
        public int Length { get; set; }
    }

    /// <summary>A signal IPdu.</summary>
    public class SignalIPduValue : IPduValue
    {
    }

    /// <summary>A multiplexed IPdu.</summary>
    public class MultiplexedIPduValue : IPduValue
    {
    }

    /// <summary>A diagnostic IPdu.</summary>
    public class DcmIPduValue : IPduValue
    {
    }

    /// <summary>A transport protocol PDU.</summary>
    public class NPduValue : IPduValue
    {
    }

    /// <summary>
    /// A network management PDU.
    /// </summary>
    public class NmPduValue : PduValue
    {
        /// <summary>Length of the PDU.</summary>
        public int Length { get; set; }
    }

    /// <summary>
    /// An IPdu triggering.
    /// </summary>
    public class IPduTriggeringValue : Entity
    {
        /// <summary>The triggered PDU.</summary>
        public PduValue IPdu { get; set; }
    }
}
