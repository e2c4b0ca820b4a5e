// Stand-in for the host tool's API: ECU configurations and their IPdu routing table.
using System.Collections.Generic;
using torneTec.SystemDesk.Entities.Communication;
using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Systems;

namespace torneTec.SystemDesk.Entities.EcuConfigurations.Core
{
    /// <summary>
    /// A container of a module configuration.
    /// </summary>
    public class EcuConfigurationContainer
    {
        /// <summary>Name of the container.</summary>
        public string Name { get; set; }

        /// <summary>Reference to the container's definition.</summary>
        public string DefinitionReference { get; set; }

        /// <summary>Containers inside this one.</summary>
        public List<EcuConfigurationContainer> SubContainers { get; } = new List<EcuConfigurationContainer>();
    }
}

namespace torneTec.SystemDesk.Entities.EcuConfigurations
{
    /// <summary>
    /// Configuration of one basic-software module.
    /// </summary>
    public class ModuleConfiguration : Entity
    {
        /// <summary>Reference to the module's definition.</summary>
        public string DefinitionReference { get; set; }

        /// <summary>Top-level containers of the module.</summary>
        public List<EcuConfigurationContainer> Container { get; set; } = new List<EcuConfigurationContainer>();
    }

    /// <summary>
    /// Configuration of one ECU.
    /// </summary>
    public class EcuConfiguration : Entity
    {
        /// <summary>System that the configuration belongs to.</summary>
        public SystemValue OwnerSystemValue { get; set; }

        /// <summary>Module configurations of the ECU.</summary>
        public List<ModuleConfiguration> Modules { get; } = new List<ModuleConfiguration>();

        /// <summary>Routing table of the ECU's IPdus.</summary>
        public IPduRoutingTable IPduRoutingTable { get; } = new IPduRoutingTable();
    }

    /// <summary>
    /// Direction of an IPdu path.
    /// </summary>
    public enum IPduDirectionType
    {
        /// <summary>Received by the ECU.</summary>
        Receive,
        /// <summary>Sent by the ECU.</summary>
        Send
    }

    /// <summary>
    /// Modules of the communication stack.
    /// </summary>
    public enum ComStackModuleType
    {
        /// <summary>No module.</summary>
        None
    }

    /// <summary>
    /// Path of one PDU through the ECU.
    /// </summary>
    public class IPduPath
    {
        /// <summary>Direction of the path.</summary>
        public IPduDirectionType Direction { get; set; }

        /// <summary>The PDU of the system model.</summary>
        public PduValue PduValue { get; set; }

        /// <summary>The PDU's container in the EcuC configuration.</summary>
        public EcuConfigurationContainer GlobalPdu { get; set; }
    }

    /// <summary>
    /// Routing table of the ECU's IPdus.
    /// </summary>
    public class IPduRoutingTable
    {
        private readonly List<IPduPath> paths = new List<IPduPath>();

        /// <summary>Paths of the table.</summary>
        public IEnumerable<IPduPath> IPduPaths
        {
            get { return paths; }
        }

        /// <summary>Modules used by the paths.</summary>
        public ComStackModuleType UsedModules { get; set; }

        /// <summary>Paths of each PDU.</summary>
        public Dictionary<PduValue, List<IPduPath>> IPduPathDictionary { get; set; }

        /// <summary>
        /// Adds a new path and returns it.
        /// </summary>
        public IPduPath AddNewIPduPath()
        {
            IPduPath path = new IPduPath();
            paths.Add(path);
            return path;
        }

        /// <summary>
        /// Removes all paths.
        /// </summary>
        public void ClearIPduPaths()
        {
            paths.Clear();
        }
    }
}
