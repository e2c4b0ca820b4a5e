/*
 * Tests the EcuC configuration update through the EcuModel fixture. Each test builds an ECU with
 * frame ports or plain IPDU ports carrying PDUs, picks the configured modules, calls Run, and then
 * checks three results: the IPDU containers in Pdus, the routing paths in Paths, and the message
 * Lines written. Together the cases cover container names, lengths and frame-mapping references,
 * path direction, filtering by PDU kind and module, reruns, cluster warnings, duplicate names and
 * a null wrapper. Every test creates its own model, so no state is shared between them.
 */
using System;
using System.Linq;
using torneTec.SystemDesk.Entities.Communication;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.TypedElements;
using torneTec.SystemDesk.Entities.Topology;
using torneTec.SystemDesk.Libraries.BSWPluginBase;
using torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Autosar_3_0_2.EcuC;
using torneTec.SystemDesk.Plugins.BasicSw.EcuCPlugin.Exceptions;
using Xunit;

namespace EcuCPlugin.Tests
{
    public class UpdateEcuCConfigurationTests
    {
        [Fact]
        public void FramePdusGiveContainersAndReceivePathsWithGlobalPdus()
        {
            EcuModel model = new EcuModel("Com");
            PduValue first = EcuModel.Pdu("SignalIPdu", "Speed");
            PduValue second = EcuModel.Pdu("SignalIPdu", "Temperature");
            FrameValue frame = model.AddFramePort(CommunicationDirectionType.In, new CanFrameTriggeringValue(), first, second);

            model.Run();

            Assert.Equal(new[] { "Speed", "Temperature" }, model.Pdus.Select(p => p.Name));
            // Lengths are cast to long before comparing with PduLength. The comparison is ordered,
            // so containers must come out in the order the PDUs were added to the frame.
            Assert.Equal(new[] { first, second }.Select(p => (long)((IPduValue)p).Length), model.Pdus.Select(p => p.PduLength));
            // Each container carries the qualified name of the frame mapping that brought its PDU,
            // matched position by position.
            Assert.Equal(frame.PduToFrameMappings.Select(m => m.QualifiedName), model.Pdus.Select(p => p.SysTPduToFrameMappingRef));
            Assert.Equal(new[] { first, second }, model.Paths.Select(p => p.PduValue));
            Assert.All(model.Paths, p => Assert.Equal(IPduDirectionType.Receive, p.Direction));
            // The container is found by its definition reference. The next line then checks that
            // each path's GlobalPdu is that collection's very subcontainer named after the path's
            // PDU, not a copy with equal contents.
            EcuConfigurationContainer collection = model.EcuCConfiguration.Container.Single(c => c.DefinitionReference == "/Defs/EcuC/PduCollection");
            Assert.All(model.Paths, p => Assert.Same(collection.SubContainers.Single(c => c.Name == p.PduValue.Name), p.GlobalPdu));
        }

        [Fact]
        public void StartIsWrittenFirstForTheFormAndFinishLast()
        {
            EcuModel model = new EcuModel("Com");
            model.AddFramePort(CommunicationDirectionType.In, new CanFrameTriggeringValue(), EcuModel.Pdu("SignalIPdu", "Speed"));

            model.Run(PluginMessageMode.InteractiveForm);

            // In interactive-form mode the first line is the 1000 start message, shown as a popup
            // and naming the EcuC configuration entity.
            Assert.Equal("info EcuCPlugin 103-140-1000 PopupOnly to interactive form [EcuC <entity:" + model.EcuCConfiguration.QualifiedName + ">]", model.Lines.First());
            // Only the start of the line is checked, so whatever follows the 1001 finish message
            // text is not fixed here.
            Assert.StartsWith("info EcuCPlugin 103-140-1001 Log to log", model.Lines.Last());
        }

        [Theory]
        [InlineData(true, CommunicationDirectionType.Out, IPduDirectionType.Send)]
        [InlineData(false, CommunicationDirectionType.In, IPduDirectionType.Receive)]
        [InlineData(false, CommunicationDirectionType.Out, IPduDirectionType.Send)]
        public void PortDirectionGivesPathDirection(bool throughFrame, CommunicationDirectionType portDirection, IPduDirectionType expected)
        {
            EcuModel model = new EcuModel("Com");
            PduValue pdu = EcuModel.Pdu("SignalIPdu", "Speed");
            // This stays null for the IPDU-port cases, so those containers are expected to have no
            // frame-mapping reference.
            string mappingReference = null;
            if (throughFrame)
            {
                mappingReference = model.AddFramePort(portDirection, new CanFrameTriggeringValue(), pdu).PduToFrameMappings[0].QualifiedName;
            }
            else
            {
                model.AddIPduPort(portDirection, pdu);
            }

            model.Run();

            Assert.Equal(mappingReference, model.Pdus.Single().SysTPduToFrameMappingRef);
            IPduPath path = model.Paths.Single();
            Assert.Same(pdu, path.PduValue);
            Assert.Equal(expected, path.Direction);
        }

        [Fact]
        public void PduThroughFrameAndTriggeringInOneDirectionGetsOneContainerAndPath()
        {
            EcuModel model = new EcuModel("Com");
            PduValue pdu = EcuModel.Pdu("SignalIPdu", "Speed");
            model.AddFramePort(CommunicationDirectionType.In, new CanFrameTriggeringValue(), pdu);
            model.AddIPduPort(CommunicationDirectionType.In, pdu);

            model.Run();

            Assert.NotNull(model.Pdus.Single().SysTPduToFrameMappingRef);
            Assert.Same(pdu, model.Paths.Single().PduValue);
        }

        [Theory]
        [InlineData("SignalIPdu", "Can", "Com", true)]
        [InlineData("SignalIPdu", "Can", "IpduM,Dcm,Nm,CanTp", false)]
        [InlineData("MultiplexedIPdu", "Can", "IpduM", true)]
        [InlineData("MultiplexedIPdu", "Can", "Com,Dcm", false)]
        [InlineData("DcmIPdu", "Can", "Dcm", true)]
        [InlineData("DcmIPdu", "Can", "Com,CanTp", false)]
        [InlineData("NmPdu", "Can", "Nm", true)]
        [InlineData("NmPdu", "Can", "Com", false)]
        [InlineData("NPdu", "Can", "CanTp", true)]
        [InlineData("NPdu", "Can", "FrTp,LinTp", false)]
        [InlineData("NPdu", "Flexray", "FrTp", true)]
        [InlineData("NPdu", "Flexray", "CanTp,LinTp", false)]
        [InlineData("NPdu", "Lin", "LinTp", true)]
        [InlineData("NPdu", "Lin", "CanTp,FrTp", false)]
        [InlineData("NPdu", null, "CanTp,FrTp,LinTp", false)]
        public void PduIsTakenOnlyWhenItsModuleIsConfigured(string kind, string bus, string modules, bool taken)
        {
            // The module list is comma separated, so "Com,Dcm" configures two modules.
            EcuModel model = new EcuModel(modules.Split(','));
            PduValue pdu = EcuModel.Pdu(kind, "Pdu");
            // A null bus falls through to a Lin triggering. That triggering is never used, because
            // the null case adds an IPDU port instead.
            FrameTriggeringValue triggering = bus == "Can" ? new CanFrameTriggeringValue()
                : bus == "Flexray" ? new FlexrayFrameTriggeringValue() : new LinFrameTriggeringValue();
            if (bus == null)
            {
                model.AddIPduPort(CommunicationDirectionType.In, pdu);
            }
            else
            {
                model.AddFramePort(CommunicationDirectionType.In, triggering, pdu);
            }

            model.Run();

            Assert.Equal(taken ? 1 : 0, model.Paths.Length);
            Assert.Equal(taken ? 1 : 0, model.Pdus.Length);
            if (taken)
            {
                Assert.Equal(pdu.Name, model.Pdus[0].Name);
                // An NmPdu's length is read through NmPduValue; every other kind's length is read
                // through IPduValue.
                Assert.Equal(pdu is NmPduValue ? ((NmPduValue)pdu).Length : ((IPduValue)pdu).Length, model.Pdus[0].PduLength);
            }
        }

        [Fact]
        public void RerunRemovesWhatLeftAndKeepsWhatStays()
        {
            EcuModel model = new EcuModel("Com");
            FrameValue frame = model.AddFramePort(CommunicationDirectionType.In, new CanFrameTriggeringValue(),
                EcuModel.Pdu("SignalIPdu", "Stays"), EcuModel.Pdu("SignalIPdu", "Leaves"));
            model.Run();
            // The first container is kept so the rerun can be checked for reusing the same
            // instance.
            IPdu kept = model.Pdus[0];

            // Index 1 is the mapping for "Leaves", so only "Stays" remains on the frame.
            frame.PduToFrameMappings.RemoveAt(1);
            model.Run();

            // After the rerun the container for "Stays" is the same object as before, not a
            // rebuilt one, and the container and path for "Leaves" are gone.
            Assert.Same(kept, model.Pdus.Single());
            Assert.Equal("Stays", model.Paths.Single().PduValue.Name);
        }

        [Fact]
        public void CommonClustersAreWarnedOnceAndSkipped()
        {
            EcuModel model = new EcuModel("Com");
            // The ECU's existing connectors are cleared so that only the two connectors added
            // below remain.
            model.Ecu.Connectors.Clear();
            foreach (string name in new[] { "CommonA", "CommonB" })
            {
                // Each connector is made the model's current connector before its frame port is
                // added.
                model.Connector = new CommunicationConnectorValue { Name = name, Owner = model.Ecu };
                model.Ecu.Connectors.Add(model.Connector);
                model.AddFramePort(CommunicationDirectionType.In, new CanFrameTriggeringValue(), EcuModel.Pdu("SignalIPdu", name));
            }

            model.Run();

            // The 1003 warning must appear exactly once even though two connectors are involved,
            // and neither PDU produces a container or a path.
            Assert.Single(model.Lines, l => l.StartsWith("warning EcuCPlugin 103-140-1003", StringComparison.Ordinal));
            Assert.Empty(model.Pdus);
            Assert.Empty(model.Paths);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DuplicateNameStopsTheUpdateAfterTheError(bool secondThroughFrame)
        {
            EcuModel model = new EcuModel("Com");
            // The second PDU reuses the name "Speed". It also gets the ECU as owner, and its
            // QualifiedName appears in the expected error line.
            PduValue second = EcuModel.Pdu("SignalIPdu", "Speed");
            second.Owner = model.Ecu;
            model.AddFramePort(CommunicationDirectionType.In, new CanFrameTriggeringValue(), EcuModel.Pdu("SignalIPdu", "Speed"));
            if (secondThroughFrame)
            {
                model.AddFramePort(CommunicationDirectionType.In, new CanFrameTriggeringValue(), second);
            }
            else
            {
                model.AddIPduPort(CommunicationDirectionType.In, second);
            }

            // The duplicate is reported both when it comes through a second frame and when it
            // comes through an IPDU port.
            EcuCPluginException exception = Assert.Throws<EcuCPluginException>(() => model.Run(PluginMessageMode.InteractiveForm));

            Assert.Equal("Duplicate IPDU name: Speed", exception.Message);
            // Exactly two lines are written, the start message and the 1002 error naming the
            // second PDU. No finish message follows the error.
            Assert.Equal(2, model.Lines.Length);
            Assert.StartsWith("info EcuCPlugin 103-140-1000", model.Lines[0]);
            Assert.Equal("error EcuCPlugin 103-140-1002 Log to log [Speed <entity:" + second.QualifiedName + ">]", model.Lines[1]);
        }

        [Fact]
        public void NullWrapperDoesNothing()
        {
            EcuModel model = new EcuModel("Com");
            model.AddFramePort(CommunicationDirectionType.In, new CanFrameTriggeringValue(), EcuModel.Pdu("SignalIPdu", "Speed"));
            // This path is added straight to the routing table before the run.
            IPduPath path = model.Configuration.IPduRoutingTable.AddNewIPduPath();
            model.Wrapper = null;

            // With the wrapper null, the run writes no lines and leaves the routing table as it
            // was. The frame port's PDU produces no path, and the pre-existing path survives
            // untouched.
            model.Run();

            Assert.Empty(model.Lines);
            Assert.Same(path, model.Paths.Single());
        }
    }
}
