/*
 * Builds a small system model by hand, runs the EcuC update on it once and prints what comes back.
 * One system owns an ECU and an ECU configuration whose last module is EcuC. The ECU has a CAN
 * connector and a second connector with no ports. The CAN connector receives one frame carrying
 * three PDUs and sends one diagnostic IPdu through an IPdu port. An empty proxy wrapper goes into
 * the update together with the EcuC module configuration. Afterwards the wrapper's PDUs and the
 * routing table are read back, so the output shows only what the update wrote.
 */
using System;
using torneTec.CmnEcuConfigBaseServices;
using torneTec.SystemDesk.Entities.Communication;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EntityFoundation.TypedElements;
using torneTec.SystemDesk.Entities.Systems;
using torneTec.SystemDesk.Entities.Topology;
using torneTec.SystemDesk.Libraries.BSWPluginBase;
using torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Autosar_3_0_2.EcuC;
using torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Internal;

namespace EcuCPluginExample
{
    /// <summary>
    /// Does the host's part: builds one ECU, runs the plug-in on its EcuC configuration and prints the result.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Entry point.
        /// </summary>
        public static void Main()
        {
            SystemValue system = new SystemValue { Name = "System" };
            // Owner links give each entity a qualified name from the top down, for example
            // /System/Ecu/CanConnector for the connector below.
            EcuInstanceValue ecu = new EcuInstanceValue { Name = "Ecu", Owner = system };
            CanCommunicationConnectorValue canConnector = new CanCommunicationConnectorValue { Name = "CanConnector", Owner = ecu };
            ecu.Connectors.Add(canConnector);
            ecu.Connectors.Add(new CommunicationConnectorValue { Name = "CommonConnector", Owner = ecu });

            EcuConfiguration ecuConfiguration = new EcuConfiguration { Name = "EcuConfiguration", Owner = ecu, OwnerSystemValue = system };
            // The last module, EcuC, is the one the plug-in updates.
            ModuleConfiguration ecuCConfiguration = null;
            foreach (string module in new string[] { "Com", "CanTp", "Dcm", "EcuC" })
            {
                // Each module's DefinitionReference is /AUTOSAR/ plus its name, so EcuC gets
                // /AUTOSAR/EcuC; EntityExport puts this value in front of its container
                // references.
                ecuCConfiguration = new ModuleConfiguration { Name = module, Owner = ecuConfiguration, DefinitionReference = "/AUTOSAR/" + module };
                ecuConfiguration.Modules.Add(ecuCConfiguration);
            }

            FrameValue frame = new FrameValue { Name = "CanFrame", Owner = system };
            // Lengths differ per kind: 64 for the signal IPdu, 56 for the transport PDU and 8 for
            // the NmPdu. The NmPdu's Length is its own property, not inherited from IPduValue.
            PduValue[] framePdus = new PduValue[]
            {
                new SignalIPduValue { Name = "SignalPdu", Owner = system, Length = 64 },
                new NPduValue { Name = "TpPdu", Owner = system, Length = 56 },
                new NmPduValue { Name = "NmPdu", Owner = system, Length = 8 }
            };
            foreach (PduValue pdu in framePdus)
            {
                frame.PduToFrameMappings.Add(new PduToFrameMappingValue { Name = pdu.Name + "Mapping", Owner = frame, Pdu = pdu });
            }
            FramePortValue framePort = new FramePortValue { Name = "FramePortIn", Owner = canConnector, CommunicationDirection = CommunicationDirectionType.In };
            framePort.FrameTriggerings.Add(new CanFrameTriggeringValue { Name = "CanFrameTriggering", Owner = system, Frame = frame });
            canConnector.FramePorts.Add(framePort);

            IPduPortValue pduPort = new IPduPortValue { Name = "PduPortOut", Owner = canConnector, CommunicationDirection = CommunicationDirectionType.Out };
            // The diagnostic PDU, length 4095, is mapped into no frame, so it is reachable only
            // through this outgoing IPdu triggering.
            pduPort.IPduTriggerings.Add(new IPduTriggeringValue { Name = "DiagTriggering", Owner = system, IPdu = new DcmIPduValue { Name = "DiagPdu", Owner = system, Length = 4095 } });
            canConnector.IPduPorts.Add(pduPort);

            // The proxy starts empty: unset reference properties read as null, value types read as
            // their default, and each container property reads as a new empty list on first read.
            IEcuC wrapper = WrapperProxy.CreateWrapper<IEcuC>();
            EcuCConfigPlugin.UpdateEcuCConfiguration(ecuCConfiguration, wrapper, PluginMessageMode.Batch);

            foreach (IPdu pdu in wrapper.PduCollection[0].Pdu)
            {
                // The ?? prints (none) where the mapping reference stayed unset, since the wrapper
                // answers null for an unset reference property.
                Console.WriteLine("Pdu {0}: length {1}, mapping {2}", pdu.Name, pdu.PduLength, pdu.SysTPduToFrameMappingRef ?? "(none)");
            }
            foreach (IPduPath path in ecuConfiguration.IPduRoutingTable.IPduPaths)
            {
                Console.WriteLine("Path {0} {1}: global PDU {2} {3}", path.Direction, path.PduValue.Name, path.GlobalPdu.DefinitionReference, path.GlobalPdu.Name);
            }
        }
    }
}
