/*
 * Test fixture that builds one ECU model per test and runs the EcuC update on it with console
 * output captured. The constructor fixes the ECU, its ECU configuration with EcuC as the last
 * module, and one CAN connector. AddFramePort and AddIPduPort then hang ports with PDUs on
 * whatever Connector holds, and Pdu makes PDUs of a given kind. Run calls the update and splits
 * the captured output into Lines, while Pdus and Paths read back the wrapper and the routing table
 * afterwards. Test parallelization is switched off because Run swaps the process-wide Console.Out.
 */
using System;
using System.IO;
using System.Linq;
using torneTec.CmnEcuConfigBaseServices;
using torneTec.SystemDesk.Entities.Communication;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EntityFoundation.TypedElements;
using torneTec.SystemDesk.Entities.Topology;
using torneTec.SystemDesk.Libraries.BSWPluginBase;
using torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Autosar_3_0_2.EcuC;
using torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Internal;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EcuCPlugin.Tests
{
    /// <summary>
    /// One ECU with a CAN connector, an ECU configuration and its EcuC configuration, built on the stand-in.
    /// </summary>
    internal class EcuModel
    {
        /// <summary>
        /// The ECU has no Owner, so qualified names start at it: the connector is /Ecu/Can.
        /// </summary>
        public readonly EcuInstanceValue Ecu = new EcuInstanceValue { Name = "Ecu" };
        public readonly EcuConfiguration Configuration;
        public readonly ModuleConfiguration EcuCConfiguration;
        /// <summary>
        /// Not readonly: Run passes whatever wrapper this field holds at call time.
        /// </summary>
        public IEcuC Wrapper = WrapperProxy.CreateWrapper<IEcuC>();
        public CommunicationConnectorValue Connector;

        public EcuModel(params string[] modules)
        {
            Configuration = new EcuConfiguration { Name = "EcuConfiguration", Owner = Ecu };
            foreach (string module in modules)
            {
                // Extra modules come first, so EcuC is always last; with no arguments the
                // configuration holds EcuC alone.
                Configuration.Modules.Add(new ModuleConfiguration { Name = module, Owner = Configuration, DefinitionReference = "/Defs/" + module });
            }
            EcuCConfiguration = new ModuleConfiguration { Name = "EcuC", Owner = Configuration, DefinitionReference = "/Defs/EcuC" };
            Configuration.Modules.Add(EcuCConfiguration);
            Connector = new CanCommunicationConnectorValue { Name = "Can", Owner = Ecu };
            Ecu.Connectors.Add(Connector);
        }

        public IPdu[] Pdus
        {
            // Index 0 requires the update to have left at least one PduCollection entry; ToArray
            // takes a snapshot.
            get { return Wrapper.PduCollection[0].Pdu.ToArray(); }
        }

        public IPduPath[] Paths
        {
            get { return Configuration.IPduRoutingTable.IPduPaths.ToArray(); }
        }

        public static PduValue Pdu(string kind, string name)
        {
            switch (kind)
            {
                // Length is eight per character of the name: Pdu("SignalIPdu", "Sig") gives 24.
                case "SignalIPdu": return new SignalIPduValue { Name = name, Length = name.Length * 8 };
                case "MultiplexedIPdu": return new MultiplexedIPduValue { Name = name, Length = name.Length * 8 };
                case "DcmIPdu": return new DcmIPduValue { Name = name, Length = name.Length * 8 };
                case "NPdu": return new NPduValue { Name = name, Length = name.Length * 8 };
                // Any unknown kind falls through to an NmPdu.
                default: return new NmPduValue { Name = name, Length = name.Length * 8 };
            }
        }

        /// <summary>
        /// Adds a frame port on the connector whose triggering's frame maps the PDUs; returns the frame.
        /// </summary>
        public FrameValue AddFramePort(CommunicationDirectionType direction, FrameTriggeringValue triggering, params PduValue[] pdus)
        {
            // Frame names count the ports already there: the first call gives Frame0, the second
            // Frame1. Any Frame the triggering held before is replaced.
            triggering.Frame = new FrameValue { Name = "Frame" + Connector.FramePorts.Count, Owner = Connector };
            foreach (PduValue pdu in pdus)
            {
                triggering.Frame.PduToFrameMappings.Add(new PduToFrameMappingValue { Name = pdu.Name + "Mapping", Owner = triggering.Frame, Pdu = pdu });
            }
            FramePortValue port = new FramePortValue { CommunicationDirection = direction };
            port.FrameTriggerings.Add(triggering);
            Connector.FramePorts.Add(port);
            return triggering.Frame;
        }

        public void AddIPduPort(CommunicationDirectionType direction, params PduValue[] pdus)
        {
            // With no PDUs the port has no triggerings; each PDU gets one unnamed triggering.
            IPduPortValue port = new IPduPortValue { CommunicationDirection = direction };
            foreach (PduValue pdu in pdus)
            {
                port.IPduTriggerings.Add(new IPduTriggeringValue { IPdu = pdu });
            }
            Connector.IPduPorts.Add(port);
        }

        /// <summary>
        /// Runs the update as the host does and keeps the lines written in <see cref="Lines"/>.
        /// </summary>
        public void Run(PluginMessageMode mode = PluginMessageMode.Batch)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                EcuCConfigPlugin.UpdateEcuCConfiguration(EcuCConfiguration, Wrapper, mode);
            }
            finally
            {
                // Restoring in finally keeps Console.Out and Lines right even when the update
                // throws.
                Console.SetOut(console);
                // RemoveEmptyEntries drops the empty piece after the final newline and any blank
                // lines.
                Lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Null until Run has been called.
        /// </summary>
        public string[] Lines;
    }
}
