/*
 * Rebuilds the EcuC PDU collection and the ECU configuration's IPdu routing table from the PDUs an
 * ECU sends and receives over its communication connectors. The public static entry point builds a
 * new plugin instance for each call, sets the connection analysis delegate and resolves the ECU
 * configuration and ECU through the module's owner chain. The private update then runs analysis,
 * collects PDUs, fills PDU containers, exports the wrapper and links each routing path to its
 * global PDU container. Each connector is scanned twice, frame ports first and then IPdu ports.
 * Both passes filter by which modules are configured and share one name list that rejects
 * duplicates, so the availability flags must be set before any PDU is filtered.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.Topology;
using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.TypedElements;
using torneTec.SystemDesk.Entities.Systems.ConnectionAnalysis;
using torneTec.CmnEcuConfigBaseServices;
using torneTec.SystemDesk.Libraries.BSWPluginBase;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport;
using torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Autosar_3_0_2.EcuC;
using torneTec.SystemDesk.Entities.Communication;
using torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Exceptions;
using torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Messages;

namespace torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Internal
{
    /// <summary>
    /// Plugin to update EcuC configurations.
    /// </summary>
    public class EcuCConfigPlugin
    {
        private IEcuC ecuCWrapper;                   // wrapper object representing the EcuC configuration
        private EcuInstanceValue ecu;                // the ECU
        private EcuConfiguration ecuConfiguration;  // the ECU configuration
        private readonly MessageWrapper messageWrapper;

        /// <summary>
        /// Shared by both collection passes and all connectors, and holds names for one update run
        /// only because each run uses a new instance. A PduValue reached in both the receive and
        /// the send direction is added to this list twice, so it also raises the duplicate-name
        /// error.
        /// </summary>
        private readonly List<string> pduNames                                                                 // store IPDU names while they are being
            = new List<string>();                                                                              // scanned to detect duplicates

        private bool comAvailable;                                                                             // communication abstraction
        private bool ipdumAvailable;                                                                           // multiplexed IPDU handling

        private bool dcmAvailable;                                                                             // diagnostic communication manager
        private bool frTpAvailable;                                                                            // FlexRay transport protocol
        private bool linTpAvailable;                                                                           // LIN transport protocol
        private bool canTpAvailable;                                                                           // CAN transport protocol
        private bool nmAvailable;                                                                              // network management

        /// <summary>
        /// Limits the common-cluster warning to one message per run, however many such connectors
        /// the ECU has.
        /// </summary>
        private bool commonClusterWarningShown;

        /// <summary>
        /// Assigned only by the static entry point; when it is null, the update skips connection
        /// analysis.
        /// </summary>
        private AnalyzeSystemDelegate connectionAnalysisMethod;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        private EcuCConfigPlugin(bool runsInteractive)
        {
            // The message wrapper runs interactively only when the mode is InteractiveForm.
            messageWrapper = new MessageWrapper(runsInteractive);
        }

        /// <summary>
        /// Updates the existing configuration of the EcuC.
        /// </summary>
        /// <param name="ecuCConfiguration">SystemDesk EcuC configuration to update.</param>
        /// <param name="ecuC">Wrapper of the EcuC module.</param>
        /// <param name="mode">Message mode of the plugin.</param>
        public static void UpdateEcuCConfiguration(ModuleConfiguration ecuCConfiguration, IEcuC ecuC, PluginMessageMode mode)
        {
            // A null wrapper makes this entry point return without doing anything, while the
            // private overload throws instead.
            if (ecuC != null)
            {
                EcuCConfigPlugin plugin = new EcuCConfigPlugin(mode == PluginMessageMode.InteractiveForm);

                plugin.connectionAnalysisMethod = ConnectionAnalyzer.AnalyzeSystem;
                // These casts expect the owner chain module, then EcuConfiguration, then
                // EcuInstanceValue; any other owner type raises InvalidCastException.
                plugin.ecuConfiguration = (EcuConfiguration)ecuCConfiguration.Owner;
                plugin.ecu = (EcuInstanceValue)plugin.ecuConfiguration.Owner;
                plugin.UpdateEcuCConfiguration(ecuCConfiguration, ecuC);
            }
        }

        /// <summary>
        /// Updates the existing configuration of the EcuC.
        /// </summary>
        /// <param name="ecuCConfiguration">SystemDesk EcuC configuration to update.</param>
        /// <param name="ecuC">Wrapper of the EcuC module.</param>
        private void UpdateEcuCConfiguration(ModuleConfiguration ecuCConfiguration, IEcuC ecuC)
        {
            if (ecuC == null)
            {
                throw new ArgumentNullException("ecuC");
            }
            messageWrapper.Submit(new UpdateEcuCStartedInfoMessage(ecuCConfiguration));
            // Stored before the internal update, which reads the PDU collection from this field.
            this.ecuCWrapper = ecuC;

            // do connection analysis to ensure that all necessary connection information is available
            if (connectionAnalysisMethod != null)
            {
                connectionAnalysisMethod(ecuConfiguration.OwnerSystemValue,
                    ConnectionAnalyzer.AnalysisType.FrameAndPduPortsAndTriggerings);
            }

            // Rebuilds the PDU containers in the wrapper and the routing paths in the model before
            // the export below pushes the wrapper back.
            InternalUpdateEcuCConfiguration();

            // The global PDU linking runs only when the export succeeds; otherwise the paths
            // created in this run are left unlinked.
            if (EntityExport.Export(ecuCConfiguration, ecuC) == EnumImportExportResult.Success)
            {
                // now that all PDUs have been updated, we can
                // set the global PDU of each IPdu path
                EcuConfigurationContainer pduCollection = ecuCConfiguration.Container.First(c => c.DefinitionReference.EndsWith("/PduCollection", StringComparison.InvariantCulture));

                // we'll iterate IPduPaths and find the new PDUs
                foreach (IPduPath path in ecuConfiguration.IPduRoutingTable.IPduPaths)
                {
                    // Matching is by name, and FirstOrDefault yields null when no sub-container
                    // has the PDU's name. Duplicate names were rejected earlier, so at most one
                    // container is expected to match.
                    path.GlobalPdu = pduCollection.SubContainers.FirstOrDefault(c => c.Name.Equals(path.PduValue.Name));
                }
            }
            // Reached only when nothing above threw, so a duplicate-name abort never logs the
            // finished message.
            messageWrapper.Submit(new UpdateEcuCFinishedInfoMessage());
        }

        /// <summary>
        /// Update EcuC configuration.
        /// </summary>
        private void InternalUpdateEcuCConfiguration()
        {
            // Each flag tests the end of a module definition reference. For example, ".../Nm" sets
            // nmAvailable, but ".../CanNm" does not, because it ends with "/CanNm" and not "/Nm".
            comAvailable = ecuConfiguration.Modules.Any(m => m.DefinitionReference.EndsWith("/Com", StringComparison.InvariantCulture));
            ipdumAvailable = ecuConfiguration.Modules.Any(m => m.DefinitionReference.EndsWith("/IpduM", StringComparison.InvariantCulture));
            dcmAvailable = ecuConfiguration.Modules.Any(m => m.DefinitionReference.EndsWith("/Dcm", StringComparison.InvariantCulture));
            frTpAvailable = ecuConfiguration.Modules.Any(m => m.DefinitionReference.EndsWith("/FrTp", StringComparison.InvariantCulture));
            linTpAvailable = ecuConfiguration.Modules.Any(m => m.DefinitionReference.EndsWith("/LinTp", StringComparison.InvariantCulture));
            canTpAvailable = ecuConfiguration.Modules.Any(m => m.DefinitionReference.EndsWith("/CanTp", StringComparison.InvariantCulture));
            nmAvailable = ecuConfiguration.Modules.Any(m => m.DefinitionReference.EndsWith("/Nm", StringComparison.InvariantCulture));

            // Each PDU found through a frame maps to the first PduToFrameMapping seen for it, in
            // its direction.
            Dictionary<PduValue, PduToFrameMappingValue> rxIPdus = new Dictionary<PduValue, PduToFrameMappingValue>();
            Dictionary<PduValue, PduToFrameMappingValue> txIPdus = new Dictionary<PduValue, PduToFrameMappingValue>();
            // These lists hold PDUs reached only through IPdu triggerings, which have no frame
            // mapping.
            List<PduValue> rxIPdusNoFrame = new List<PduValue>();
            List<PduValue> txIPdusNoFrame = new List<PduValue>();
            // Holds PDUs that IncludePdu rejected, so the triggering pass does not pick them up
            // again.
            List<PduValue> skippedPdus = new List<PduValue>();

            foreach (CommunicationConnectorValue comConnector in ecu.Connectors)
            {
                // The type must match exactly: a connector whose runtime type is the base class is
                // skipped with a warning, and only derived connector types are scanned.
                if (comConnector.GetType() == typeof(CommunicationConnectorValue))
                {
                    if (!commonClusterWarningShown)
                    {
                        messageWrapper.Submit(new CommonClusterNotSupportedWarningMessage());
                        commonClusterWarningShown = true;
                    }
                }
                else
                {
                    // The frame pass runs first so that the triggering pass can skip PDUs already
                    // found with a frame in the same direction.
                    GetPdusFromFrames(comConnector, rxIPdus, txIPdus, skippedPdus);
                    GetPdusFromTriggerings(comConnector, rxIPdus, txIPdus, rxIPdusNoFrame, txIPdusNoFrame, skippedPdus);
                }
            }

            // Guarantees the collection exists, because only index 0 is used below.
            if (ecuCWrapper.PduCollection.Count < 1)
            {
                ecuCWrapper.PduCollection.AddNew("PduCollection");
            }

            // The routing paths and the dictionary are reset on each run, so they reflect only the
            // PDUs collected now.
            ecuConfiguration.IPduRoutingTable.ClearIPduPaths();
            ecuConfiguration.IPduRoutingTable.UsedModules = ComStackModuleType.None;

            if (ecuConfiguration.IPduRoutingTable.IPduPathDictionary == null)
            {
                // Sized to the total number of PDUs, since each PDU gets exactly one entry.
                ecuConfiguration.IPduRoutingTable.IPduPathDictionary =
                    new Dictionary<PduValue, List<IPduPath>>(rxIPdus.Count + txIPdus.Count + rxIPdusNoFrame.Count + txIPdusNoFrame.Count);
            }
            else
            {
                ecuConfiguration.IPduRoutingTable.IPduPathDictionary.Clear();
            }

            IPduCollection pduCollection = ecuCWrapper.PduCollection[0];

            // The containers are requested by PDU name, in the order receive with frame, send with
            // frame, receive without frame, send without frame.
            using (SynchronizedContainerList<IPdu> pdus = new SynchronizedContainerList<IPdu>(pduCollection.Pdu))
            {
                foreach (KeyValuePair<PduValue, PduToFrameMappingValue> rxIPdu in rxIPdus)
                {
                    IPdu pduContainer = pdus.CreateOrGetContainer(rxIPdu.Key.Name);
                    ConfigureIPduPath(rxIPdu.Key, rxIPdu.Value, pduContainer, IPduDirectionType.Receive);
                }

                //TX
                foreach (KeyValuePair<PduValue, PduToFrameMappingValue> txIPdu in txIPdus)
                {
                    IPdu pduContainer = pdus.CreateOrGetContainer(txIPdu.Key.Name);
                    ConfigureIPduPath(txIPdu.Key, txIPdu.Value, pduContainer, IPduDirectionType.Send);
                }

                //RX
                foreach (PduValue pdu in rxIPdusNoFrame)
                {
                    IPdu pduContainer = pdus.CreateOrGetContainer(pdu.Name);
                    // A null mapping makes ConfigureIPduPath clear the frame mapping reference.
                    ConfigureIPduPath(pdu, null, pduContainer, IPduDirectionType.Receive);
                }

                //TX
                foreach (PduValue pdu in txIPdusNoFrame)
                {
                    IPdu pduContainer = pdus.CreateOrGetContainer(pdu.Name);
                    ConfigureIPduPath(pdu, null, pduContainer, IPduDirectionType.Send);
                }
            }

        }

        /// <summary>
        /// Configures the PDU container and adds an IPdu path for the given PDU.
        /// </summary>
        private void ConfigureIPduPath(PduValue pdu, PduToFrameMappingValue pduMapping, IPdu pduContainer, IPduDirectionType direction)
        {
            // Frameless PDUs get a null reference; otherwise the mapping's qualified name is
            // stored as a string.
            pduContainer.SysTPduToFrameMappingRef = (pduMapping != null ? (string)pduMapping.QualifiedName : null);

            // The length is written only for IPduValue and NmPduValue; for other PDU types the
            // container keeps its current length.
            IPduValue ipdu = pdu as IPduValue;
            if (ipdu != null)
            {
                pduContainer.PduLength = Convert.ToInt64(ipdu.Length);
            }
            else if (pdu is NmPduValue)
            {
                pduContainer.PduLength = Convert.ToInt64(((NmPduValue)pdu).Length);
            }

            // Creates one new path per PDU, with its direction and the model PDU it routes.
            IPduPath path = ecuConfiguration.IPduRoutingTable.AddNewIPduPath();
            path.Direction = direction;
            path.PduValue = pdu;

            // Add throws if a key repeats. By this point each PduValue sits in only one of the
            // four collections, because a second appearance would already have failed the name
            // check, so this Add does not throw.
            ecuConfiguration.IPduRoutingTable.IPduPathDictionary.Add(pdu, new List<IPduPath> { path });
        }

        /// <summary>
        /// Gets the pdus from frames.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="rxPdus">The rx pdus.</param>
        /// <param name="txPdus">The tx pdus.</param>
        /// <param name="skippedPdus">The skipped pdus.</param>
        private void GetPdusFromFrames(CommunicationConnectorValue connector, Dictionary<PduValue, PduToFrameMappingValue> rxPdus, Dictionary<PduValue, PduToFrameMappingValue> txPdus, List<PduValue> skippedPdus)
        {
            foreach (FramePortValue framePort in connector.FramePorts)
            {
                // Any direction other than In is treated as send.
                Dictionary<PduValue, PduToFrameMappingValue> ipduDictionary = (framePort.CommunicationDirection == CommunicationDirectionType.In) ? rxPdus : txPdus;

                // Only alive targets of the exact triggering type are scanned; OfType drops any
                // other entries.
                foreach (FrameTriggeringValue frameTriggering in framePort.FrameTriggerings.AliveTargets.OfType<FrameTriggeringValue>())
                {
                    // Triggerings without a frame add nothing here, but their PDUs may still be
                    // found by the IPdu port pass.
                    if (frameTriggering.Frame == null)
                    {
                        continue;
                    }

                    foreach (PduToFrameMappingValue pduMapping in frameTriggering.Frame.PduToFrameMappings)
                    {
                        PduValue pdu = pduMapping.Pdu;
                        if (pdu == null)
                        {
                            continue;
                        }

                        // The triggering is passed so that IncludePdu can judge an NPdu by the bus
                        // its frame runs on.
                        if (!IncludePdu(pdu, frameTriggering))
                        {
                            if (!skippedPdus.Contains(pdu))
                            {
                                skippedPdus.Add(pdu);
                            }
                            continue;
                        }

                        // The first mapping wins. A later mapping of the same PDU in the same
                        // direction is ignored and is not name-checked again.
                        if (!ipduDictionary.ContainsKey(pdu))
                        {
                            ipduDictionary.Add(pdu, pduMapping);
                        }
                        else
                        {
                            continue;
                        }

                        // The name is checked after the PDU is stored. The error is logged before
                        // the throw, which aborts the whole update.
                        if (pduNames.Contains(pdu.Name))
                        {
                            messageWrapper.Submit(new DuplicateIPduNameErrorMessage(pdu));
                            throw new EcuCPluginException("Duplicate IPDU name: " + pdu.Name);
                        }

                        pduNames.Add(pdu.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass of any listed PDU type returns false. With a
        /// null triggering, an NPdu is always excluded.
        /// </summary>
        private bool IncludePdu(PduValue pduValue, FrameTriggeringValue frameTriggering = null)
        {
            Type type = pduValue.GetType();

            if (type == typeof(SignalIPduValue))
            {
                return comAvailable;
            }
            if (type == typeof(MultiplexedIPduValue))
            {
                return ipdumAvailable;
            }
            if (type == typeof(DcmIPduValue))
            {
                return dcmAvailable;
            }
            if (type == typeof(NmPduValue))
            {
                return nmAvailable;
            }
            if (type == typeof(NPduValue) && frameTriggering != null)
            {
                Type triggeringType = frameTriggering.GetType();

                // For example, an NPdu on a CAN frame triggering is included only when a module
                // reference ends with "/CanTp".
                if (triggeringType == typeof(CanFrameTriggeringValue))
                {
                    return canTpAvailable;
                }
                if (triggeringType == typeof(FlexrayFrameTriggeringValue))
                {
                    return frTpAvailable;
                }
                if (triggeringType == typeof(LinFrameTriggeringValue))
                {
                    return linTpAvailable;
                }
            }

            // Reached for unlisted PDU types, and for an NPdu without a triggering or on an
            // unlisted triggering type.
            return false;
        }

        /// <summary>
        /// Gets the pdus from the IPdu triggerings that are not mapped to a frame.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="rxPdusWithFrame">The rx pdus with frame.</param>
        /// <param name="txPdusWithFrame">The tx pdus with frame.</param>
        /// <param name="rxPdusWithoutFrame">The rx pdus without frame.</param>
        /// <param name="txPdusWithoutFrame">The tx pdus without frame.</param>
        /// <param name="skippedPdus">The skipped pdus.</param>
        private void GetPdusFromTriggerings(CommunicationConnectorValue connector,
            Dictionary<PduValue, PduToFrameMappingValue> rxPdusWithFrame,
            Dictionary<PduValue, PduToFrameMappingValue> txPdusWithFrame,
            List<PduValue> rxPdusWithoutFrame,
            List<PduValue> txPdusWithoutFrame,
            List<PduValue> skippedPdus)
        {
            foreach (IPduPortValue pduPort in connector.IPduPorts)
            {
                Dictionary<PduValue, PduToFrameMappingValue> pdusWithFrame;
                List<PduValue> pdusWithoutFrame;

                // The direction is chosen the same way as in the frame pass, with anything other
                // than In treated as send.
                if (pduPort.CommunicationDirection == CommunicationDirectionType.In)
                {
                    pdusWithFrame = rxPdusWithFrame;
                    pdusWithoutFrame = rxPdusWithoutFrame;
                }
                else
                {
                    pdusWithFrame = txPdusWithFrame;
                    pdusWithoutFrame = txPdusWithoutFrame;
                }

                foreach (IPduTriggeringValue pduTriggering in pduPort.IPduTriggerings.AliveTargets.OfType<IPduTriggeringValue>())
                {
                    // Skips a PDU if it is null, already has a frame in this port's direction, or
                    // was rejected earlier by either pass.
                    if (pduTriggering.IPdu == null
                        || pdusWithFrame.ContainsKey(pduTriggering.IPdu)
                        || skippedPdus.Contains(pduTriggering.IPdu))
                    {
                        continue;
                    }

                    // No triggering is passed here, so any NPdu reached only through an IPdu port
                    // is rejected and recorded as skipped.
                    if (!IncludePdu(pduTriggering.IPdu))
                    {
                        if (!skippedPdus.Contains(pduTriggering.IPdu))
                        {
                            skippedPdus.Add(pduTriggering.IPdu);
                        }
                        continue;
                    }

                    // Prevents adding the same PDU twice when several ports or connectors trigger
                    // it in the same direction.
                    if (pdusWithoutFrame.Contains(pduTriggering.IPdu))
                    {
                        continue;
                    }

                    // As in the frame pass, the PDU is stored before the name check, which throws
                    // on a repeated name.
                    pdusWithoutFrame.Add(pduTriggering.IPdu);

                    if (pduNames.Contains(pduTriggering.IPdu.Name))
                    {
                        messageWrapper.Submit(new DuplicateIPduNameErrorMessage(pduTriggering.IPdu));
                        throw new EcuCPluginException("Duplicate IPDU name: " + pduTriggering.IPdu.Name);
                    }

                    pduNames.Add(pduTriggering.IPdu.Name);
                }
            }
        }
    }
}
