/*
 * Builds the input model that the transformer and program tests share: one device and one network,
 * tied together by string ids. The channels point at ports through PortRef, the Ethernet uplink
 * names a channel by UniqueID, the filter's Or names a port, and the ports' VLAN settings name the
 * VLAN by UniqueId. Changing one id therefore means changing its partner as well.
 */
using Vector.HardwareConfigurator.Model.AbstractDataModel;

namespace Vector.HardwareConfigurator.Tests
{
    internal static class TestModels
    {
        /// <summary>
        /// Channels on ports 1 and 2, each with a port in one segment of network Net1; VLAN 10
        /// tagged on Port1 and untagged on Port2; a USB uplink that drops what its filter does not
        /// pass, and an Ethernet uplink on port 2.
        /// </summary>
        public static HardwareConfiguration TwoPorts(VectorInterfaceConfiguration device, string networkName = "Net1")
        {
            // Replaces any EthernetConfiguration the device had, while the uplinks below are
            // appended, so passing the same device twice would leave it with four uplinks.
            device.EthernetConfiguration = new EthernetConfiguration
            {
                EthChannels =
                {
                    new EthChannel { UniqueID = "ch1", PhysicalPortNumber = 1, PortRef = "p1", AdminMode = true, Connector = ConnectorType.FiberOptics, LegacyMode = true },
                    new EthChannel { UniqueID = "ch2", PhysicalPortNumber = 2, PortRef = "p2", AdminMode = true, Connector = ConnectorType.RJ45 }
                }
            };
            // The operators give their masks in several notations: colon-separated hex, a prefix
            // length, 0x hex and plain decimal. Direction and the Or over port p2 carry no mask.
            var filter = new And
            {
                PassFilter = true,
                FilterOperators =
                {
                    new Equal { Field = "EthFrameSourceMAC", Value = "00:1A:2B:3C:4D:5E", Mask = "FF:FF:FF:00:00:00" },
                    new Equal { Field = "IPv4Source", Value = "10.1.2.0", Prefix = 24 },
                    new Equal { Field = "VLANIDField", Value = "10", Mask = "0xFFF" },
                    new Equal { Field = "VLANPriority", Value = "5", Mask = "7" },
                    new Equal { Field = "IPSourcePort", Value = "80", Mask = "0xFFFF" },
                    new Equal { Field = "Direction", Value = "Tx" },
                    new Or { Ports = { new PortReference { PortRef = "p2" } } }
                }
            };
            // The transformer tests expect this SparePassFilter false to become a drop-mode entry
            // for this uplink.
            device.Uplinks.Add(new USBUplink { Enabled = true, SparePassFilter = false, Filters = { filter } });
            // EthChannelRefs names ch2 by its UniqueID, tying this uplink to physical port 2.
            device.Uplinks.Add(new VectorEthernetUplink { Enabled = true, EthChannelRefs = "ch2" });

            // networkName lets callers tell two encoded models apart by the network they carry.
            var network = new AbstractEthernetConfiguration
            {
                NetworkName = networkName,
                VLANs = { new VLAN { Name = "Cameras", VLANId = 10, UniqueId = "v10" } },
                Segments =
                {
                    new Segment
                    {
                        Name = "Seg1",
                        SegmentType = SegmentEnumType.Bounded,
                        PowerOnState = true,
                        Ports =
                        {
                            new Port
                            {
                                // Port1 gets an ingress rule that tags with VLAN 10, CFI set and
                                // priority 3, whereas Port2 untags VLAN 10 on egress.
                                Name = "Port1",
                                UniqueId = "p1",
                                VLANMemberships = { new VLANMembership { VLANRef = "v10" } },
                                IngressVLANConfiguration = new IngressVLANConfiguration { VLANRef = "v10", CFI = true, Priority = 3 }
                            },
                            new Port
                            {
                                Name = "Port2",
                                UniqueId = "p2",
                                VLANMemberships = { new VLANMembership { VLANRef = "v10", EgressUntag = true } }
                            }
                        }
                    }
                }
            };

            // The device is added before the network; Configurations holds both kinds in one list.
            var hardwareConfiguration = new HardwareConfiguration { Title = "Test" };
            hardwareConfiguration.Configurations.Add(device);
            hardwareConfiguration.Configurations.Add(network);
            return hardwareConfiguration;
        }
    }
}
