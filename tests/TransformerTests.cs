/*
 * Checks TransformerService in both directions between the abstract model and the protobuf device
 * message Config. The round-trip tests build a model, transform it to one Config per device and
 * assert on the encoded ids, masks and flags. They then transform the Config back and assert on
 * the rebuilt model. In this data a message PortID is the physical port number minus one, and the
 * two ports without a channel get 64 and 65. Other tests cover one network split across two
 * devices, the header and version checks, and channel lookup.
 */
using System;
using System.Linq;
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.Networkinterfaces.ConfigData.Device;
using Xunit;
using FieldType = Vector.Networkinterfaces.ConfigData.Filter.FieldType;

namespace Vector.HardwareConfigurator.Tests
{
    public class TransformerTests
    {
        /// <summary>
        /// xUnit creates the class anew for each test, so each test gets its own instance.
        /// </summary>
        private readonly TransformerService mTransformer = new TransformerService();

        /// <summary>
        /// Renders protobuf bytes as uppercase hex so field values and masks can be compared as
        /// strings.
        /// </summary>
        private static string Hex(Google.Protobuf.ByteString bytes) => Convert.ToHexString(bytes.ToByteArray());

        [Fact]
        public void ModelGoesToTheDeviceMessageAndComesBack()
        {
            var config = mTransformer.TransformToGpbConfigurations(TestModels.TwoPorts(new EthInterfaceA())).Single();

            // The reader below accepts header version 1, and the version test shows that 2 is
            // refused.
            Assert.Equal(1u, config.Header.Version);
            // Physical ports 1 and 2 become PortIDs 0 and 1.
            Assert.Equal(new uint[] { 0, 1 }, config.Ethernet.Phy.Select(p => p.PortID));
            Assert.Equal(Vector.Networkinterfaces.ConfigData.Eth.Connector.FiberOptics, config.Ethernet.Phy[0].Connector);
            Assert.True(config.Ethernet.Phy[0].LegacyMode);
            var segment = config.Network.Network.Single().Segment.Single();
            // Segments are numbered from 0 in model order.
            Assert.Equal(0u, segment.SegmentID);
            Assert.Equal(new uint[] { 0, 1 }, segment.Port.Select(p => p.PortID));
            Assert.True(segment.RelayPowerOn);

            var vlanSegment = config.Vlan.Segment.Single();
            var table = vlanSegment.Table.Single();
            // VLAN 10 is written with its name and admin mode on, listing both member ports.
            Assert.Equal((10u, "Cameras", true), (table.VlanId, table.Name, table.AdminMode));
            Assert.Equal(new uint[] { 0, 1 }, table.PortID);
            // Port1's ingress configuration becomes a Tag entry with add tag, VLAN 10, CFI and
            // priority 3.
            var tagged = vlanSegment.Port.Single(p => p.PortID == 0).Tag;
            Assert.Equal((true, 10u, true, 3u), (tagged.AddTag, tagged.VlanId, tagged.Cfi, tagged.Priority));
            // Port2's EgressUntag membership becomes a single Untag entry for VLAN 10.
            var untag = vlanSegment.Port.Single(p => p.PortID == 1).Untag.Single();
            Assert.Equal((true, 10u), (untag.UntagOne, untag.VlanId));

            // Uplinks are numbered by their order in the device's list, USB as 0 and Ethernet as
            // 1; the Ethernet uplink carries PortID 1 from channel ch2.
            Assert.Equal(new[] { (0u, Vector.Networkinterfaces.ConfigData.Uplink.UplinkType.Usb), (1u, Vector.Networkinterfaces.ConfigData.Uplink.UplinkType.Ethernet) },
                config.Host.Uplink.Select(u => (u.UplinkID, u.Type)));
            Assert.Equal(new uint[] { 1 }, config.Host.Uplink[1].Ethernet.PortID);

            // The And filter becomes one rule. Direction Tx sets FilterTransmit without
            // FilterReceive, the Or over p2 becomes PortID 1, and UplinkID 0 is the USB uplink
            // that owns the filter.
            var rule = config.Filter.Rule.Single();
            Assert.Equal((true, false), (rule.FilterTransmit, rule.FilterReceive));
            Assert.Equal(new uint[] { 1 }, rule.PortID);
            Assert.Equal(new uint[] { 0 }, rule.UplinkID);
            // Values are written as big-endian bytes and the masks appear inverted.
            // FF:FF:FF:00:00:00 gives 000000FFFFFF, prefix 24 gives 000000FF, 0xFFF in two bytes
            // gives F000, 7 in one byte gives F8, and 0xFFFF gives 0000.
            Assert.Equal(
                new[]
                {
                    (FieldType.SenderMac, "001A2B3C4D5E", "000000FFFFFF"),
                    (FieldType.SenderIpv4, "0A010200", "000000FF"),
                    (FieldType.VlanOuter, "000A", "F000"),
                    (FieldType.VlanPriority, "05", "F8"),
                    (FieldType.SenderPort, "0050", "0000")
                },
                rule.Fields.Select(f => (f.Type, Hex(f.Value), Hex(f.Mask))));
            // The USB uplink's SparePassFilter false appears as a drop-mode entry for uplink 0;
            // the Ethernet uplink has no entry.
            var drop = config.Filter.UplinkConfig.Single();
            Assert.Equal((0u, true), (drop.UplinkID, drop.DropMode));

            // Read back with hardware type 201, which must yield an EthInterfaceA device.
            var model = mTransformer.TransformToAbstractConfiguration(config, new XL_HWTYPE(201));

            var device = Assert.IsType<EthInterfaceA>(model.VectorInterfaceConfigurations.Single());
            Assert.Equal(new ushort[] { 1, 2 }, device.EthernetConfiguration.EthChannels.Select(c => c.PhysicalPortNumber));
            Assert.Equal(ConnectorType.FiberOptics, device.EthernetConfiguration.EthChannels[0].Connector);
            var network = model.AbstractEthernetConfigurations.Single();
            Assert.Equal("Net1", network.NetworkName);
            var ports = network.Segments.Single().Ports;
            Assert.Equal(new[] { "Port1", "Port2" }, ports.Select(p => p.Name));
            // GetPortByRef resolves the rebuilt channel's PortRef to the same Port object held in
            // the network.
            Assert.Equal(ports[1], model.GetPortByRef(device.EthernetConfiguration.EthChannels[1].PortRef));
            var vlan = network.VLANs.Single();
            Assert.Equal(("Cameras", (ushort)10), (vlan.Name, vlan.VLANId));
            // Each port's membership points at the rebuilt VLAN's UniqueId, whatever value the
            // reader assigned it.
            Assert.All(ports, p => Assert.Equal(vlan.UniqueId, p.VLANMemberships.Single().VLANRef));
            Assert.Equal(vlan, ports[0].IngressVLANConfiguration.Vlan);
            // The tag read from Port1 comes back as an ingress configuration with
            // TagOnlyIfUntagged false.
            Assert.False(ports[0].IngressVLANConfiguration.TagOnlyIfUntagged);
            Assert.True(ports[1].EgressVLANConfiguration.EgressUntag);

            var usb = Assert.IsType<USBUplink>(device.Uplinks[0]);
            Assert.False(usb.SparePassFilter);
            var ethernet = Assert.IsType<VectorEthernetUplink>(device.Uplinks[1]);
            // With no drop-mode entry in the message, the Ethernet uplink comes back with
            // SparePassFilter true.
            Assert.True(ethernet.SparePassFilter);
            Assert.Equal((ushort)2, ethernet.EthChannels.Single().PhysicalPortNumber);
            var operators = usb.Filters.Single().FilterOperators;
            // After reading back, Direction comes first and the masks are written in decimal
            // (4095, 7, 65535) rather than in their input notation. The MAC mask keeps its colon
            // form, and the IPv4 mask is empty with prefix 24 carried separately.
            Assert.Equal(
                new[]
                {
                    ("Direction", "Tx", null, null),
                    ("EthFrameSourceMAC", "00:1A:2B:3C:4D:5E", "FF:FF:FF:00:00:00", null),
                    ("IPv4Source", "10.1.2.0", "", (ushort?)24),
                    ("VLANIDField", "10", "4095", null),
                    ("VLANPriority", "5", "7", null),
                    ("IPSourcePort", "80", "65535", null)
                },
                operators.OfType<Equal>().Select(e => (e.Field, e.Value, e.Mask, e.Prefix)));
            Assert.Equal(ports[1].UniqueId, operators.OfType<Or>().Single().Ports.Single().PortRef);

            // The direction read from the device is written back.
            var again = mTransformer.TransformToGpbConfigurations(model, device);
            Assert.Equal((true, false), (again.Filter.Rule.Single().FilterTransmit, again.Filter.Rule.Single().FilterReceive));
        }

        [Fact]
        public void SegmentKindsVirtualPortsAndMirrorUplink()
        {
            // Physical ports 3, 5 and 6 become PortIDs 2, 4 and 5; no channel refers to V1 or V2.
            var device = new EthInterfaceB
            {
                EthernetConfiguration = new EthernetConfiguration
                {
                    EthChannels =
                    {
                        new EthChannel { UniqueID = "ch3", PhysicalPortNumber = 3, PortRef = "a" },
                        new EthChannel { UniqueID = "ch5", PhysicalPortNumber = 5, PortRef = "b" },
                        new EthChannel { UniqueID = "ch6", PhysicalPortNumber = 6, PortRef = "d" }
                    }
                },
                Uplinks = { new MirrorUplink { Enabled = true, EthChannelRef = "ch5" } }
            };
            var network = new AbstractEthernetConfiguration
            {
                NetworkName = "Net2",
                Segments =
                {
                    new Segment
                    {
                        Name = "Bypass", SegmentType = SegmentEnumType.AutosarBypass, LinkTransparency = true, LTMasterPortRef = "a", PowerOnState = true,
                        Ports = { new Port { Name = "A", UniqueId = "a" }, new Port { Name = "B", UniqueId = "b" } }
                    },
                    new Segment
                    {
                        Name = "Switch", SegmentType = SegmentEnumType.AutosarSwitch, ForwardGPTP = true,
                        Ports = { new Port { Name = "D", UniqueId = "d" }, new Port { Name = "V1", UniqueId = "v1" }, new Port { Name = "V2", UniqueId = "v2" } }
                    }
                }
            };
            var model = new HardwareConfiguration { Configurations = { device, network } };

            var config = mTransformer.TransformToGpbConfigurations(model, device);

            var bypass = config.Network.Network.Single().Segment[0];
            // Ports A and B sit on physical ports 3 and 5, hence PortIDs 2 and 4.
            Assert.Equal(new uint[] { 2, 4 }, bypass.Port.Select(p => p.PortID));
            // This AutosarBypass segment is expected with RelayPowerOn false although PowerOnState
            // is set, unlike the bounded segment in TwoPorts.
            Assert.False(bypass.RelayPowerOn);
            Assert.True(bypass.Bypass.AdminMode);
            Assert.True(bypass.LinkTransparency.AdminMode);
            // Master port A is PortID 2, and the remaining port B becomes the only slave, PortID
            // 4.
            Assert.Equal(2u, bypass.LinkTransparency.MasterPortID);
            Assert.Equal(new uint[] { 4 }, bypass.LinkTransparency.SlavePortID);
            var switchSegment = config.Network.Network.Single().Segment[1];
            Assert.Equal(1u, switchSegment.SegmentID);
            // D on port 6 becomes PortID 5, and the channel-less V1 and V2 get 64 and 65.
            Assert.Equal(new uint[] { 5, 64, 65 }, switchSegment.Port.Select(p => p.PortID));
            Assert.True(switchSegment.ForwardGPTP);
            // Only the AutosarBypass segment gets a Bypass entry.
            Assert.Null(switchSegment.Bypass);
            Assert.Equal(4u, config.Host.Uplink.Single().Mirror.PortID);

            var back = mTransformer.TransformToAbstractConfiguration(config, new XL_HWTYPE(202));

            var segments = back.AbstractEthernetConfigurations.Single().Segments;
            Assert.True(segments[0].LinkTransparency);
            // The master PortID is turned back into its Port object; the switch segment, which had
            // no master, keeps none.
            Assert.Equal("A", segments[0].LTMasterPort.Name);
            Assert.Null(segments[1].LTMasterPort);
            var mirror = Assert.IsType<MirrorUplink>(back.VectorInterfaceConfigurations.Single().Uplinks.Single());
            // Mirror PortID 4 resolves back to the channel on physical port 5.
            Assert.Equal((ushort)5, mirror.EthChannel.PhysicalPortNumber);
        }

        [Fact]
        public void EachDeviceMessageHoldsOnlyItsOwnSegmentsAndPorts()
        {
            // Device A owns ports 1 and 2 (p1, p2), and device B, inserted after it, owns ports 3
            // and 4 (q1, q2).
            var model = TestModels.TwoPorts(new EthInterfaceA());
            var deviceB = new EthInterfaceB
            {
                EthernetConfiguration = new EthernetConfiguration
                {
                    EthChannels =
                    {
                        new EthChannel { UniqueID = "chB3", PhysicalPortNumber = 3, PortRef = "q1" },
                        new EthChannel { UniqueID = "chB4", PhysicalPortNumber = 4, PortRef = "q2" }
                    }
                }
            };
            model.Configurations.Insert(1, deviceB);
            var network = model.AbstractEthernetConfigurations.Single();
            network.VLANs.Add(new VLAN { Name = "Spare", VLANId = 20, UniqueId = "v20" });
            // The original segment now spans both devices, holding p1 and p2 from A plus q2 from
            // B, with link transparency mastered by A's p2.
            var shared = network.Segments[0];
            (shared.SegmentType, shared.LinkTransparency, shared.LTMasterPortRef) = (SegmentEnumType.AutosarBypass, true, "p2");
            shared.Ports.Add(new Port { Name = "Q2", UniqueId = "q2", VLANMemberships = { new VLANMembership { VLANRef = "v10" } } });
            // OnlyB goes first and holds only B's port, so A's message must not contain it.
            network.Segments.Insert(0, new Segment { Name = "OnlyB", Ports = { new Port { Name = "Q1", UniqueId = "q1", VLANMemberships = { new VLANMembership { VLANRef = "v10" } } } } });

            // One Config per device in the order of Configurations, so configs[0] is A and
            // configs[1] is B.
            var configs = mTransformer.TransformToGpbConfigurations(model);

            var vlanA = configs[0].Vlan.Segment.Single();
            // A's message has a single segment, and its VLAN segment uses the same ID.
            Assert.Equal(configs[0].Network.Network.Single().Segment.Single().SegmentID, vlanA.SegmentID);
            // The Spare VLAN 20, which no port joins, is still listed after VLAN 10.
            Assert.Equal(new uint[] { 10, 20 }, vlanA.Table.Select(t => t.VlanId));
            Assert.Equal(new uint[] { 0, 1 }, vlanA.Table[0].PortID);
            var segmentsB = configs[1].Network.Network.Single().Segment;
            // In B's message the shared segment lists only q2, which is physical port 4 and so
            // PortID 3.
            Assert.Equal(new uint[] { 3 }, segmentsB[1].Port.Select(p => p.PortID));
            // The master port p2 belongs to A, so B's copy of the segment carries master 0 and no
            // slaves.
            Assert.Equal((0u, 0), (segmentsB[1].LinkTransparency.MasterPortID, segmentsB[1].LinkTransparency.SlavePortID.Count));
            // B's two segments are numbered 0 and 1 in its own message, and each has a VLAN
            // segment.
            Assert.Equal(new uint[] { 0, 1 }, configs[1].Vlan.Segment.Select(s => s.SegmentID));
            // VLAN 10 in the shared segment lists only B's own port there.
            Assert.Equal(new uint[] { 3 }, configs[1].Vlan.Segment[1].Table.Single(t => t.VlanId == 10).PortID);
        }

        [Fact]
        public void DeviceMessageWithoutHeaderOrOfANewerVersionRaisesAndAnUnknownHardwareTypeGivesNull()
        {
            // A Config without a header throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => mTransformer.TransformToAbstractConfiguration(new Config(), new XL_HWTYPE(201)));
            var newer = new Config { Header = new Header { Version = 2 } };
            // Version 2 is refused with a GpbVersionException whose ConfigGpbVersion reports 2.
            Assert.Equal(2u, Assert.Throws<GpbVersion.GpbVersionException>(() => mTransformer.TransformToAbstractConfiguration(newer, new XL_HWTYPE(201))).ConfigGpbVersion);
            var current = new Config { Header = new Header { Version = 1 } };
            // A supported version with hardware type 999 gives null instead of throwing.
            Assert.Null(mTransformer.TransformToAbstractConfiguration(current, new XL_HWTYPE(999)));
        }

        [Fact]
        public void GetOrCreateEthChannelFindsAChannelByPortOrAddsOne()
        {
            var device = new EthInterfaceA { EthernetConfiguration = new EthernetConfiguration() };
            // Starting from no channels, asking for port 4 adds a channel with connector RJ45 and
            // admin mode on.
            var created = mTransformer.GetOrCreateEthChannel(device, 4);

            Assert.Equal(((ushort)4, ConnectorType.RJ45, true), (created.PhysicalPortNumber, created.Connector, created.AdminMode));
            // A second call for the same port returns that same object and adds nothing.
            Assert.Same(created, mTransformer.GetOrCreateEthChannel(device, 4));
            Assert.Single(device.EthernetConfiguration.EthChannels);
        }
    }
}
