/*
 * Converts a protobuf device configuration into the abstract hardware model.
 * TransformToAbstractConfiguration checks the header, resets four id-keyed maps, creates an
 * interface configuration for the hardware type, then runs the extract steps in a fixed order:
 * Ethernet channels, networks, uplinks, rule filters and VLANs. Later steps resolve ports,
 * segments, uplinks and VLANs by their protobuf ids through the maps filled by earlier steps, so
 * an id that was never registered throws KeyNotFoundException. The maps are instance fields reset
 * on every call, so concurrent calls on one instance share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf.Collections;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.HardwareConfigurator.Model.Utils;
using Vector.HardwareConfigurator.Plugins;
using DeviceConfig = Vector.Networkinterfaces.ConfigData.Device.Config;
using EthConfig = Vector.Networkinterfaces.ConfigData.Eth.Config;
using FilterConfig = Vector.Networkinterfaces.ConfigData.Filter.Config;
using FieldType = Vector.Networkinterfaces.ConfigData.Filter.FieldType;
using NetConfig = Vector.Networkinterfaces.ConfigData.Net.Config;
using HostConfig = Vector.Networkinterfaces.ConfigData.Uplink.Config;
using UplinkType = Vector.Networkinterfaces.ConfigData.Uplink.UplinkType;
using VlanConfig = Vector.Networkinterfaces.ConfigData.Vlan.Config;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    internal class GpbToAbstractTransformer
    {
        /// <summary>
        /// Keyed by protobuf UplinkID; filled in ExtractUplinkAndMainFilter and read in
        /// ExtractFilters to attach rule filters.
        /// </summary>
        private Dictionary<uint, Uplink> mGpbUplinkId2AbstractUplinkMap;
        /// <summary>
        /// Keyed by protobuf PortID across all networks; filled in ExtractNetworks and read by
        /// filters, VLAN handling and link transparency.
        /// </summary>
        private Dictionary<uint, Port> mGpbPortId2AbstractPortMap;
        /// <summary>
        /// Holds only segments created in ExtractNetworks; a segment merged into an existing one by
        /// name is not recorded under its own id.
        /// </summary>
        private Dictionary<uint, Segment> mGpbSegmentId2AbstractSegmentMap;
        /// <summary>
        /// Keyed by VLAN id across all segments; a later entry with the same id replaces an earlier
        /// one for untag lookups.
        /// </summary>
        private Dictionary<uint, VLAN> mGpbVlanId2AbstractVlanMap;

        /// <summary>
        /// Returns the first channel with this physical port number, or appends an admin-enabled
        /// RJ45 channel with a fresh GUID id. Callers pass the 0-based protobuf port id plus one,
        /// so PortID 0 maps to channel 1.
        /// </summary>
        public EthChannel GetOrCreateEthChannel(VectorInterfaceConfiguration interfaceConfiguration, uint physicalPortNumber)
        {
            var ethChannel = interfaceConfiguration.EthernetConfiguration.EthChannels.FirstOrDefault(x => x.PhysicalPortNumber == physicalPortNumber);
            if (ethChannel == null)
            {
                ethChannel = new EthChannel
                {
                    PhysicalPortNumber = (ushort)physicalPortNumber,
                    Connector = ConnectorType.RJ45,
                    UniqueID = $"EthChannel_{System.Guid.NewGuid()}",
                    AdminMode = true
                };
                interfaceConfiguration.EthernetConfiguration.EthChannels.Add(ethChannel);
            }

            return ethChannel;
        }

        /// <summary>
        /// Throws on a null config or header or a newer version, and returns null when the hardware
        /// type or its interface instance cannot be resolved.
        /// </summary>
        public HardwareConfiguration TransformToAbstractConfiguration(DeviceConfig gpbDeviceConfiguration, XL_HWTYPE hwType)
        {
            if (gpbDeviceConfiguration == null)
            {
                throw new ArgumentNullException(nameof(gpbDeviceConfiguration));
            }

            if (gpbDeviceConfiguration.Header == null)
            {
                throw new ArgumentNullException(nameof(gpbDeviceConfiguration.Header));
            }

            // Only newer versions are rejected; equal and older versions are read.
            if (gpbDeviceConfiguration.Header.Version > GpbVersion.AppGpbVersion)
            {
                throw new GpbVersion.GpbVersionException(gpbDeviceConfiguration.Header.Version);
            }

            // Cleared first so ids from a previous call cannot resolve to objects of another
            // configuration.
            ResetDictionaries();

            var hardwareConfiguration = new HardwareConfiguration();

            #region Interface Configuration

            var hardwareInterface = new PluginAPIService().GetHWType(hwType.XlHwType);
            if (hardwareInterface == null)
            {
                return null;
            }

            var interfaceConfiguration = DynamicVNCreator.CreateInstance(hardwareInterface.HWName);
            if (interfaceConfiguration == null)
            {
                return null;
            }

            // A fresh EthernetConfiguration gives an empty channel list for
            // ExtractEthernetChannels and GetOrCreateEthChannel to fill.
            interfaceConfiguration.EthernetConfiguration = new EthernetConfiguration();

            hardwareConfiguration.Configurations.Add(interfaceConfiguration);

            // Channels must exist before ExtractNetworks links ports to them; channels created
            // later by uplinks get no PortRef. Ports must exist before filters and VLANs, and
            // uplinks before filters.
            ExtractEthernetChannels(interfaceConfiguration, gpbDeviceConfiguration.Ethernet);
            ExtractNetworks(hardwareConfiguration, interfaceConfiguration, gpbDeviceConfiguration.Network);
            ExtractUplinkAndMainFilter(interfaceConfiguration, gpbDeviceConfiguration.Host, gpbDeviceConfiguration.Filter);
            ExtractFilters(gpbDeviceConfiguration.Filter);
            ExtractVlan(hardwareConfiguration, gpbDeviceConfiguration.Vlan);

            #endregion

            #region post processing

            hardwareConfiguration.PostLoadComplete();
            #endregion

            return hardwareConfiguration;
        }


        private void ResetDictionaries()
        {
            mGpbUplinkId2AbstractUplinkMap = new Dictionary<uint, Uplink>();
            mGpbPortId2AbstractPortMap = new Dictionary<uint, Port>();
            mGpbSegmentId2AbstractSegmentMap = new Dictionary<uint, Segment>();
            mGpbVlanId2AbstractVlanMap = new Dictionary<uint, VLAN>();
        }


        /// <summary>
        /// For each enabled segment, finds the configuration holding it, builds VLANs from enabled
        /// table entries, adds a membership to each listed port, then applies per-port ingress
        /// tagging and egress untagging. First throws if no configuration contains the segment.
        /// </summary>
        private void ExtractVlan(HardwareConfiguration hardwareConfiguration, VlanConfig gpbVlan)
        {
            if (gpbVlan == null)
            {
                return;
            }

            if (mGpbSegmentId2AbstractSegmentMap.Count == 0)
            {
                //
                //  corrupt file: no segments and vlans.
                //
                return;
            }

            foreach (var gpbSegmentEntry in gpbVlan.Segment)
            {
                if (!gpbSegmentEntry.AdminMode)
                {
                    continue;
                }

                // Throws KeyNotFoundException for a segment id that ExtractNetworks did not
                // record.
                var segment = mGpbSegmentId2AbstractSegmentMap[gpbSegmentEntry.SegmentID];
                var ethConfig = hardwareConfiguration.AbstractEthernetConfigurations.First(x => x.Segments.Contains(segment));
                

                //
                //  VLAN
                //
                foreach (var tableEntry in gpbSegmentEntry.Table)
                {
                    if (!tableEntry.AdminMode)
                    {
                        continue;
                    }

                    // The GUID suffix keeps references distinct even when two segments use the
                    // same VLAN id.
                    var vlan = new VLAN
                    {
                        Name = tableEntry.Name,
                        VLANId = (ushort)tableEntry.VlanId,
                        UniqueId = $"VLAN_{tableEntry.VlanId}_{Guid.NewGuid()}",
                    };
                    foreach (var portId in tableEntry.PortID)
                    {
                        var port = mGpbPortId2AbstractPortMap[portId];
                        // Memberships point at the VLAN's UniqueId; the untag loop below finds
                        // them by that value.
                        port.VLANMemberships.Add(new VLANMembership { VLANRef = vlan.UniqueId });
                    }
                    mGpbVlanId2AbstractVlanMap[tableEntry.VlanId] = vlan;
                    ethConfig.VLANs.Add(vlan);
                }

                //
                // Port entry
                //
                foreach (var portEntry in gpbSegmentEntry.Port)
                {
                    var port = mGpbPortId2AbstractPortMap[portEntry.PortID];
                    var tag = portEntry.Tag;
                    if (tag != null)
                    {
                        // A positive default VLAN id wins: DefaultVlanId 5 and VlanId 10 give 5
                        // with TagOnlyIfUntagged true, while DefaultVlanId 0, VlanId 10 and AddTag
                        // true give 10 with TagOnlyIfUntagged false.
                        var vlanId = (tag.DefaultVlanId > 0) ? tag.DefaultVlanId : tag.VlanId;
                        // The VLANRef lookup throws InvalidOperationException if no VLAN with that
                        // id was added to this configuration, for example when its table entry is
                        // disabled.
                        port.IngressVLANConfiguration = new IngressVLANConfiguration
                        {
                            CFI = tag.Cfi,
                            DoubleTaggingTPID = EnumMapping.Convert(tag.Tpid2),
                            TagOnlyIfUntagged = (tag.DefaultVlanId > 0) || !tag.AddTag,
                            Priority = tag.Priority,
                            VLANRef = ethConfig.VLANs.First(v => v.VLANId == vlanId).UniqueId,
                        };
                    }

                    foreach (var untagEntry in portEntry.Untag)
                    {
                        // Either untag flag sets a port-wide untag of one tag, replacing any
                        // earlier egress setting; otherwise only the membership for that VLAN is
                        // untagged, and First throws if the port has none.
                        if (untagEntry.UntagAlways || untagEntry.UntagOne)
                        {
                            port.EgressVLANConfiguration = new EgressVLANConfiguration() { EgressUntag = true, EgressUntagCount = 1 };
                        }
                        else
                        {
                            var vlan = mGpbVlanId2AbstractVlanMap[untagEntry.VlanId];
                            var membership = port.VLANMemberships.First(v => v.VLANRef == vlan.UniqueId);
                            membership.EgressUntag = true;
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Turns each rule into an And of an optional direction term, one Equal per field and an Or
        /// of ports, then adds that same And instance to every uplink the rule lists.
        /// </summary>
        private void ExtractFilters(FilterConfig gpbFilters)
        {
            if (gpbFilters == null)
            {
                return;
            }

            foreach (var gpbRule in gpbFilters.Rule)
            {
                var filter = new And
                {
                    Negate = gpbRule.Inverted,
                    PassFilter = gpbRule.AcceptanceMode
                };

                // A direction term is added only when exactly one of receive and transmit is set,
                // so transmit without receive gives Tx, and both or neither give no direction
                // limit.
                if (gpbRule.FilterReceive != gpbRule.FilterTransmit)
                {
                    var dirFilter = new Equal
                    {
                        Field = nameof(FilterType.Direction),
                        Value = (gpbRule.FilterTransmit ? Dir.Tx : Dir.Rx).ToString()
                    };

                    filter.FilterOperators.Add(dirFilter);
                }

                foreach (var gpbField in gpbRule.Fields)
                {
                    var fieldValueFilter = new Equal
                    {
                        Field = EnumMapping.Convert(gpbField.Type).ToString()
                    };
                    switch (gpbField.Type)
                    {
                        case FieldType.Pcp:
                            // Only the first byte of the value and of the inverted mask is used.
                            fieldValueFilter.Value = gpbField.Value[0].ToString();
                            fieldValueFilter.Mask = Utils.InvertMask(gpbField.Mask.ToByteArray())[0].ToString();
                            fieldValueFilter.Prefix = null;
                            break;
                        case FieldType.EtherType:
                        case FieldType.VlanOuter:
                        case FieldType.VlanInner:
                        case FieldType.SenderPort: 
                        case FieldType.TargetPort:
                            // The bytes are reversed before BitConverter reads host order, so on a
                            // little-endian host 0x08 0x00 becomes 0x0800, written as 2048. Fewer
                            // than two bytes throws.
                            fieldValueFilter.Value = BitConverter.ToUInt16(gpbField.Value.ToByteArray().Reverse().ToArray(), 0).ToString();
                            fieldValueFilter.Mask = BitConverter.ToUInt16(Utils.InvertMask(gpbField.Mask.ToByteArray().Reverse().ToArray()), 0).ToString();
                            fieldValueFilter.Prefix = null;
                            break;
                        case FieldType.SenderMac:
                        case FieldType.TargetMac:
                            fieldValueFilter.Value = Utils.ToPrettyString(new System.Net.NetworkInformation.PhysicalAddress(gpbField.Value.ToByteArray()));
                            fieldValueFilter.Mask = Utils.ToPrettyString(new System.Net.NetworkInformation.PhysicalAddress(Utils.InvertMask(gpbField.Mask.ToByteArray())));
                            fieldValueFilter.Prefix = null;
                            break;
                        case FieldType.SenderIpv4:
                        case FieldType.TargetIpv4:
                        case FieldType.SenderIpv6:
                        case FieldType.TargetIpv6:
                            {
                                // IPAddress accepts 4 or 16 bytes and throws ArgumentException for
                                // any other length.
                                fieldValueFilter.Value = new System.Net.IPAddress(gpbField.Value.ToByteArray()).ToString();
                                var mask = Utils.InvertMask(gpbField.Mask.ToByteArray());
                                // When the inverted mask maps to a prefix, Mask is left empty and
                                // Prefix is set; otherwise the mask is written as address text.
                                var (prefixFilter, prefix) = Utils.Mask2Prefix(mask);
                                if (prefixFilter)
                                {
                                    fieldValueFilter.Mask = string.Empty;
                                    fieldValueFilter.Prefix = prefix;
                                }
                                else
                                {
                                    fieldValueFilter.Mask = new System.Net.IPAddress(mask).ToString();
                                    fieldValueFilter.Prefix = null;
                                }

                                break;
                            }
                        default:
                            // An unhandled field type aborts the whole transform.
                            throw new ArgumentOutOfRangeException();
                    }

                    filter.FilterOperators.Add(fieldValueFilter);
                }

                // The port Or is added only when non-empty, so a rule without ports is not limited
                // by port.
                var uplinkFilter = new Or();
                foreach (var portId in gpbRule.PortID)
                {
                    // Throws KeyNotFoundException for a port id not defined in the networks.
                    uplinkFilter.Ports.Add(new PortReference { PortRef = mGpbPortId2AbstractPortMap[portId].UniqueId });
                }

                if (uplinkFilter.Ports.Count > 0)
                {
                    filter.FilterOperators.Add(uplinkFilter);
                }

                foreach (var uplinkId in gpbRule.UplinkID)
                {
                    var uplink = mGpbUplinkId2AbstractUplinkMap[uplinkId];
                    // Four uplink kinds take filters; any other kind throws ArgumentException.
                    switch (uplink)
                    {
                        case USBUplink _:
                        case VectorEthernetUplink _:
                        case VLANUplink _:
                        case MirrorUplink _:
                            uplink.Filters.Add(filter);
                            break;
                        default:
                            throw new ArgumentException();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one uplink per protobuf uplink, referencing channels by 1-based physical number
        /// and creating missing channels, and sets SparePassFilter from the matching uplink config.
        /// </summary>
        private void ExtractUplinkAndMainFilter(VectorInterfaceConfiguration interfaceConfiguration, HostConfig gpbHost, FilterConfig gpbFilters)
        {
            if (gpbHost == null)
            {
                return;
            }

            foreach (var gpbUplink in gpbHost.Uplink)
            {
                Uplink uplink;
                switch (gpbUplink.Type)
                {
                    case UplinkType.Usb:
                        uplink = new USBUplink();
                        break;
                    case UplinkType.Mirror:
                        uplink = new MirrorUplink
                        {
                            Enabled = gpbUplink.AdminMode,
                            EthChannelRef = GetOrCreateEthChannel(interfaceConfiguration, gpbUplink.Mirror.PortID + 1).UniqueID,
                        };
                        break;
                    case UplinkType.Ethernet:
                        // Select is lazy; channels are found or created when string.Join
                        // enumerates it. PortIDs 0 and 2 give channels 1 and 3, with their ids
                        // joined by a space.
                        var ethChannelRefs = gpbUplink.Ethernet.PortID.Select(x => { return GetOrCreateEthChannel(interfaceConfiguration, x + 1).UniqueID; });
                        uplink = new VectorEthernetUplink
                        {
                            Enabled = gpbUplink.AdminMode,
                            EthChannelRefs = string.Join(" ", ethChannelRefs)
                        };

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // The config is matched only for enabled uplinks, so disabled ones keep the
                // default SparePassFilter; DropMode true gives SparePassFilter false.
                var uplinkConfig = gpbFilters?.UplinkConfig.FirstOrDefault(x => x.UplinkID == gpbUplink.UplinkID && gpbUplink.AdminMode);
                if (uplinkConfig != null)
                {
                    uplink.SparePassFilter = !uplinkConfig.DropMode;
                }

                interfaceConfiguration.Uplinks.Add(uplink);
                // Add throws on a duplicate UplinkID, after the uplink is already in Uplinks.
                mGpbUplinkId2AbstractUplinkMap.Add(gpbUplink.UplinkID, uplink);
            }
        }

        /// <summary>
        /// Merges networks into configurations by name and segments into those configurations by
        /// name, then creates the ports of each segment and links them to existing channels.
        /// </summary>
        private void ExtractNetworks(HardwareConfiguration hardwareConfiguration, VectorInterfaceConfiguration interfaceConfiguration, NetConfig gpbNetworks)
        {
            if (gpbNetworks == null)
            {
                return;
            }

            foreach (var gpbNetwork in gpbNetworks.Network)
            {
                var context = hardwareConfiguration.AbstractEthernetConfigurations.FirstOrDefault(c => c.NetworkName == gpbNetwork.Name);
                if (context == null)
                {
                    context = new AbstractEthernetConfiguration { NetworkName = gpbNetwork.Name };
                    hardwareConfiguration.Configurations.Add(context);
                }

                foreach (var gpbSegment in gpbNetwork.Segment)
                {
                    var segment = context.Segments?.FirstOrDefault(s => s.Name == gpbSegment.Name);
                    if (segment == null)
                    {
                        segment = new Segment { Name = gpbSegment.Name };
                        context.Segments.Add(segment);

                        // Settings are taken only from the first segment with this name; later
                        // ones with the same name just add ports.
                        segment.SegmentType = EnumMapping.Convert(gpbSegment.Type);
                        segment.LinkTransparency = gpbSegment.LinkTransparency?.AdminMode ?? false;
                        segment.SwitchFrameForwardType = EnumMapping.Convert(gpbSegment.SwitchFrameForwardType);
                        segment.PowerOnState = gpbSegment.RelayPowerOn;
                        segment.PowerOffState = gpbSegment.RelayPowerOff;
                        segment.ForwardGPTP = gpbSegment.ForwardGPTP;

                        mGpbSegmentId2AbstractSegmentMap[gpbSegment.SegmentID] = segment;
                    }

                    foreach (var gpbPort in gpbSegment.Port)
                    {
                        var port = new Port
                        {
                            Name = gpbPort.Name,
                            UniqueId = $"Port_{Guid.NewGuid()}"
                        };

                        segment.Ports.Add(port);
                        // Add throws ArgumentException when a PortID repeats anywhere in the file.
                        mGpbPortId2AbstractPortMap.Add(gpbPort.PortID, port);

                        foreach (var ethChannel in interfaceConfiguration.EthernetConfiguration.EthChannels)
                        {
                            // PortID is 0-based and PhysicalPortNumber 1-based, so PortID 2 links
                            // to channel 3; only channels from ExtractEthernetChannels exist at
                            // this point.
                            if (gpbPort.PortID == (ethChannel.PhysicalPortNumber - 1))
                            {
                                ethChannel.PortRef = port.UniqueId;
                            }
                        }
                    }

                    // The master port must already be registered, from this segment's ports or an
                    // earlier segment, or the lookup throws.
                    if (segment.LinkTransparency && gpbSegment.LinkTransparency != null)
                    {
                        segment.LTMasterSlave = EnumMapping.Convert(gpbSegment.LinkTransparency.Type);
                        segment.LTMasterPortRef = mGpbPortId2AbstractPortMap[gpbSegment.LinkTransparency.MasterPortID].UniqueId;
                    }
                }
            }
        }


        /// <summary>
        /// Creates one channel per PHY entry without merging repeated port ids;
        /// GetOrCreateEthChannel then finds the first of them.
        /// </summary>
        private static void ExtractEthernetChannels(VectorInterfaceConfiguration interfaceConfiguration, EthConfig gpbEthernet)
        {
            if (gpbEthernet == null)
            {
                return;
            }

            foreach (var gpbPhy in gpbEthernet.Phy)
            {
                var ethChannel = new EthChannel
                {
                    UniqueID = $"EthChannel_{Guid.NewGuid()}",
                    AdminMode = gpbPhy.AdminMode,
                    Connector = EnumMapping.Convert(gpbPhy.Connector),
                    MdiMode = EnumMapping.Convert(gpbPhy.MdiMode),
                    Speed = EnumMapping.Convert(gpbPhy.Speed),
                    LegacyMode = gpbPhy.LegacyMode,
                    PhysicalPortNumber = Convert.ToUInt16(gpbPhy.PortID + 1),
                };
                // Fiber channels keep the default MasterSlave value.
                if (ethChannel.Connector != ConnectorType.FiberOptics)
                {
                    ethChannel.MasterSlave = EnumMapping.Convert(gpbPhy.MasterSlave);
                }

                foreach (AutoNegotiationCapability anCapability in Enum.GetValues(typeof(AutoNegotiationCapability)))
                {
                    // Each enum value is tested as a bit mask: flags 0b101 add values 1 and 4, a
                    // zero value is never added, and a value is added if it shares any set bit.
                    if ((gpbPhy.AutonegCapFlags & Convert.ToUInt32(anCapability)) > 0)
                    {
                        ethChannel.AutoNegotiationCapabilities.Add(anCapability);
                    }
                }

                interfaceConfiguration.EthernetConfiguration.EthChannels.Add(ethChannel);
            }
        }
    }
}
