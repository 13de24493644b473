/*
 * Converts the hardware configuration model into protobuf device configuration messages, producing
 * one message for each interface configuration. For each device, CreateVnConfiguration fills the
 * header, PHY, network, uplink, VLAN and filter sections in a fixed order. The network step fills
 * an instance map from model ports to message ports, and the VLAN and filter steps later look
 * ports up in that map. The virtual port counter, the segment counter and the map are instance
 * state that is reset for every device. The model root is kept in mRoot so that port, VLAN and
 * channel references can be resolved across the whole model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using Vector.Networkinterfaces.ConfigData.Device;
using Vector.Networkinterfaces.ConfigData.Eth;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using TcpCommonServices;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    /// <summary>
    /// Class to transform a configuration from the model to the gpb message
    /// </summary>
    class AbstractToGpbTransformer
    {
        #region Fields
        /// <summary>
        /// Holds the whole model, set on each transform call. It lets every step resolve references
        /// to ports, VLANs and channels that may belong to any device, not only the one being
        /// converted.
        /// </summary>
        private Vector.HardwareConfigurator.Model.AbstractDataModel.HardwareConfiguration mRoot;
        /// <summary>
        /// A zeroed buffer of 16 bytes, the length of an IPv6 address.
        /// SetMaskEventuallyUsingDefault copies only its first `length` bytes, so the default mask
        /// matches the length of the field value.
        /// </summary>
        private static readonly byte[] DEFAULT_MASK_INVERTED = new byte[16];
        /// <summary>
        /// Ports without an Ethernet channel get ids from 64 upward. Physical ports take
        /// PhysicalPortNumber - 1, so the two ranges stay apart while physical port numbers stay at
        /// or below 64.
        /// </summary>
        private const uint FIRST_VIRTUAL_PORT_ID_ON_DEVICE = 64;
        /// <summary>
        /// Next id for a virtual port. CreatePorts reads it with a post-increment, so within one
        /// device the virtual ports get 64, 65, 66 and so on, across all segments of that device.
        /// </summary>
        private uint mNextVirtualPortId = FIRST_VIRTUAL_PORT_ID_ON_DEVICE;
        /// <summary>
        /// Counter for segment ids. CreateNetConfiguration and CreateVlanConfiguration both number
        /// segments from it, and both start at zero for each device.
        /// </summary>
        private uint mNextSegmentId = 0;
        /// <summary>
        /// Filled by CreatePorts during the network step and read by the bypass link-transparency
        /// setup, the VLAN step (via TryGetValue) and filter Or operators (via the indexer). A port
        /// missing from the map is skipped by the VLAN step but makes the filter step throw.
        /// </summary>
        private Dictionary<Vector.HardwareConfigurator.Model.AbstractDataModel.Port, Vector.Networkinterfaces.ConfigData.Net.Port> mAbstractToGpbPortMap = new Dictionary<Port, Vector.Networkinterfaces.ConfigData.Net.Port>();
        #endregion

        #region Methods
        /// <summary>
        /// Tranforms a hardware configuration + the corresponding device information to a List of gpb messages
        /// </summary>
        /// <param name="hardwareConfiguration">the hardware configuration</param>
        /// <param name="vectorInterfaceConfigurations">the device information</param>
        /// <returns>the corresponding gpb messages</returns>
        List<Vector.Networkinterfaces.ConfigData.Device.Config> TransformToGpbConfigurations(Vector.HardwareConfigurator.Model.AbstractDataModel.HardwareConfiguration hardwareConfiguration, List<VectorInterfaceConfiguration> vectorInterfaceConfigurations)
        {
            // A null configuration is rejected before any state is touched. The device list itself
            // is enumerated directly, so it must not be null; an empty list yields an empty
            // result.
            mRoot = hardwareConfiguration ?? throw new ArgumentNullException("hardwareConfiguration");
            // Runs once per transform call, before any device is converted, so every step below
            // sees the model after this call.
            hardwareConfiguration.PostLoadComplete();
            List<Vector.Networkinterfaces.ConfigData.Device.Config> list = new List<Vector.Networkinterfaces.ConfigData.Device.Config>();
            foreach (var deviceInformation in vectorInterfaceConfigurations)
            {
                // The port map and the virtual port and segment numbering restart for every device,
                // so each device message holds only its own ports, numbers its virtual ports from 64
                // and its segments from 0.
                mAbstractToGpbPortMap = new Dictionary<Port, Vector.Networkinterfaces.ConfigData.Net.Port>();
                mNextVirtualPortId = FIRST_VIRTUAL_PORT_ID_ON_DEVICE;
                mNextSegmentId = 0;
                // Messages are appended in the same order as the input devices, so result index i
                // belongs to input device i.
                list.Add(CreateVnConfiguration(deviceInformation));
            }
            return list;
        
        }

        /// <summary>
        /// Convenience overload that converts every interface configuration held by the model
        /// itself.
        /// </summary>
        public List<Vector.Networkinterfaces.ConfigData.Device.Config> TransformToGpbConfigurations(HardwareConfiguration hardwareConfiguration)
        {
            // ToList takes a snapshot of the model's device collection before the loop in the main
            // overload runs.
            return TransformToGpbConfigurations(hardwareConfiguration, hardwareConfiguration.VectorInterfaceConfigurations.ToList());
        }

        /// <summary>
        /// Converts a single device. The main overload returns exactly one message for a
        /// one-element list, so FirstOrDefault yields that message.
        /// </summary>
        public Vector.Networkinterfaces.ConfigData.Device.Config TransformToGpbConfigurations(HardwareConfiguration hardwareConfiguration, VectorInterfaceConfiguration device)
        {
            return TransformToGpbConfigurations(hardwareConfiguration, new List<VectorInterfaceConfiguration> { device }).FirstOrDefault();
        }

        /// <summary>
        /// creates the gpb configuration file and adds the file version
        /// </summary>
        /// <param name="gpbDeviceConfig">the gpb configuration file</param>
        private void CreateHeader(Vector.Networkinterfaces.ConfigData.Device.Config gpbDeviceConfig)
        {
            if (gpbDeviceConfig == null)
            {
                throw new ArgumentNullException("gpbDeviceConfig");
            }

            // The file version is read from the assembly containing this code, not from the
            // calling application. Version comes from GpbVersion.AppGpbVersion.
            gpbDeviceConfig.Header = new Header()
            {
                Version = GpbVersion.AppGpbVersion,
                ApplicationName = "VEthConfig",
                ApplicationVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion,
            };
        }

        /// <summary>
        /// Builds the Ethernet PHY section with one Phy per channel that references a port. The
        /// Ethernet section is created as soon as the device has any channel, so it can be present
        /// but empty when every channel has an empty PortRef.
        /// </summary>
        private void CreatePhyConfigurations(Vector.Networkinterfaces.ConfigData.Device.Config gpbDeviceConfig, Vector.HardwareConfigurator.Model.AbstractDataModel.VectorInterfaceConfiguration modelDeviceConfig)
        {
            if (gpbDeviceConfig == null)
            {
                throw new ArgumentNullException("gpbDeviceConfig");
            }

            if (modelDeviceConfig == null)
            {
                throw new ArgumentNullException("modelDeviceConfig");
            }

            if (!IsValid(modelDeviceConfig))
            {
                throw new InvalidModelException(modelDeviceConfig);
            }

            if ((modelDeviceConfig.EthernetConfiguration != null && modelDeviceConfig.EthernetConfiguration.EthChannels != null) && modelDeviceConfig.EthernetConfiguration.EthChannels.Count > 0)
            {
                gpbDeviceConfig.Ethernet = new Vector.Networkinterfaces.ConfigData.Eth.Config();
                foreach (EthChannel ethChannel in modelDeviceConfig.EthernetConfiguration.EthChannels)
                {
                    // Channels without a port reference produce no Phy entry.
                    if (!String.IsNullOrEmpty(ethChannel.PortRef))
                    {
                        Phy gpbPhy = new Phy();
                        gpbPhy.AdminMode = ethChannel.AdminMode;
                        // Each capability is converted to its numeric value and OR-ed into the
                        // flags. For example, capabilities with values 1 and 4 give flags 5. A
                        // null capability list leaves the flags at their default.
                        ethChannel.AutoNegotiationCapabilities?.ForEach(c => gpbPhy.AutonegCapFlags |= Convert.ToUInt32(c));
                        gpbPhy.Connector = EnumMapping.Convert(ethChannel.Connector);
                        // MasterSlave is written only when the model has a value; otherwise the
                        // message keeps its default.
                        if (ethChannel.MasterSlave != null)
                        {
                            gpbPhy.MasterSlave = EnumMapping.Convert(ethChannel.MasterSlave.GetValueOrDefault());
                        }
                        gpbPhy.MdiMode = EnumMapping.Convert(ethChannel.MdiMode);
                        gpbPhy.Speed = EnumMapping.Convert(ethChannel.Speed);
                        gpbPhy.LegacyMode = ethChannel.LegacyMode;
                        // Physical port numbers are one-based in the model and zero-based in the
                        // message, so port 1 becomes PortID 0. A port number of 0 gives -1, which
                        // Convert.ToUInt16 rejects with an OverflowException.
                        gpbPhy.PortID = Convert.ToUInt16(ethChannel.PhysicalPortNumber - 1);
                        gpbDeviceConfig.Ethernet.Phy.Add(gpbPhy);
                    }
                }

            }
        }

        private bool IsValid(Vector.HardwareConfigurator.Model.AbstractDataModel.VectorInterfaceConfiguration modelDeviceConfig)
        {
            return true;
        }

        private bool IsValid(Vector.HardwareConfigurator.Model.AbstractDataModel.AbstractEthernetConfiguration abstractEthernetConfiguration)
        {
            return true;
        }

        /// <summary>
        /// An explicit mask is passed through Utils.InvertMask before being stored. Without a mask,
        /// `length` zero bytes from the default buffer are stored, so the mask is as long as the
        /// value it belongs to.
        /// </summary>
        private void SetMaskEventuallyUsingDefault(Vector.Networkinterfaces.ConfigData.Filter.Field gpbField, byte[] mask, int length)
        {
            if (mask != null)
            {
                gpbField.Mask = Google.Protobuf.ByteString.CopyFrom(Utils.InvertMask(mask));
            }
            else
            {
                gpbField.Mask = Google.Protobuf.ByteString.CopyFrom(DEFAULT_MASK_INVERTED, 0, length);
            }
        }

        /// <summary>
        /// Builds one filter rule per And filter of an uplink. Each rule starts with measurement,
        /// simulation, transmit and receive all enabled. Equal operators then add match fields or
        /// change the direction flags, Or operators add the port ids the rule applies to, and the
        /// rule is bound to the given uplink id.
        /// </summary>
        private void CreateFilterConfigurationPerUplink(Vector.Networkinterfaces.ConfigData.Device.Config gpbDeviceConfig, uint uplinkId, IEnumerable<Vector.HardwareConfigurator.Model.AbstractDataModel.And> filters)
        {
            foreach (var filter in filters.EmptyIfNull())
            {
                var gpbRule = new Vector.Networkinterfaces.ConfigData.Filter.Rule
                {
                    FilterMeasurement = true,
                    FilterSimulation = true,
                    Inverted = filter.Negate,
                    AcceptanceMode = filter.PassFilter,
                    FilterTransmit = true,
                    FilterReceive = true
                };
                foreach (var filterOperator in filter.FilterOperators.EmptyIfNull())
                {
                    // The field type chosen by EnumMapping decides how the Equal value and mask
                    // strings are encoded into bytes.
                    if (filterOperator is Equal eq)
                    {
                        byte[] value = null;
                        byte[] mask = null;
                        var gpbField = new Vector.Networkinterfaces.ConfigData.Filter.Field();

                        gpbField.Type = EnumMapping.Convert(eq);
                        switch (gpbField.Type)
                        {
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.Pcp:
                                // The priority code point is encoded in a single byte.
                                value = Utils.Number2ByteArray(eq.Value, 1);
                                mask = Utils.Number2ByteArray(eq.Mask, 1);
                                break;
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.SenderPort:
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.TargetPort:
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.EtherType:
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.VlanOuter:
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.VlanInner:
                                // Ports, EtherType and both VLAN tags are encoded as two-byte
                                // numbers.
                                value = Utils.Number2ByteArray(eq.Value, 2);
                                mask = Utils.Number2ByteArray(eq.Mask, 2);
                                break;
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.SenderMac:
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.TargetMac:
                                // MAC addresses are parsed from text for both the value and the
                                // mask.
                                value = Utils.Mac2ByteArray(eq.Value);
                                mask = Utils.Mac2ByteArray(eq.Mask);
                                break;
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.SenderIpv4:
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.TargetIpv4:
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.SenderIpv6:
                            case Vector.Networkinterfaces.ConfigData.Filter.FieldType.TargetIpv6:

                                // When the address cannot be parsed (null value), no mask is
                                // computed and the field is dropped further down. A prefix takes
                                // precedence over a mask string. The prefix mask is sized to
                                // value.Length, so it matches the parsed address length. With
                                // neither a prefix nor a mask, mask stays null and the default
                                // mask is used.
                                value = Utils.Ip2ByteArray(eq.Value);
                                if (value != null)
                                {
                                    if (eq.Prefix.HasValue)
                                    {
                                        mask = Utils.Prefix2Mask(eq.Prefix.Value, value.Length);
                                    }
                                    else if (!String.IsNullOrEmpty(eq.Mask))
                                    {
                                        mask = Utils.Ip2ByteArray(eq.Mask);
                                    }
                                }
                                break;
                            default:
                                // Direction is not a match field; it only narrows the rule flags.
                                // Value Tx gives transmit true and receive false, Rx gives the
                                // reverse, and any other value clears both. The value stays null
                                // here, so no field is added for Direction either.
                                if (eq.Field == Vector.HardwareConfigurator.Model.Utils.FilterType.Direction.ToString())
                                {
                                    gpbRule.FilterTransmit = eq.Value == Vector.HardwareConfigurator.Model.Utils.Dir.Tx.ToString();
                                    gpbRule.FilterReceive = eq.Value == Vector.HardwareConfigurator.Model.Utils.Dir.Rx.ToString();
                                }
                                else
                                {
                                    // this may lead to a configuration that might not contain any fields
                                    // Admin should still be set
                                    gpbField = null;
                                }
                                break;
                        }

                        // A case that produced no value bytes (an unparsable address, the
                        // Direction pseudo-field or an unknown field) contributes no field. The
                        // rule is still emitted.
                        if (value != null)
                        {
                            gpbField.Value = Google.Protobuf.ByteString.CopyFrom(value);
                            SetMaskEventuallyUsingDefault(gpbField, mask, value.Length);
                        }
                        else
                        {
                            gpbField = null;
                        }

                        if (gpbField != null)
                        {
                            gpbRule.Fields.Add(gpbField);
                        }
                    }
                    else if (filterOperator is Or orOp)
                    {
                        // Each referenced port is resolved through the model and then translated
                        // to its message port. A null port also throws, because Dictionary rejects
                        // null keys.
                        foreach (var portRef in orOp.Ports.EmptyIfNull())
                        {
                            var port = mRoot.GetPortByRef(portRef.PortRef);
                            // The indexer throws if the port was not mapped by CreatePorts for
                            // this device.
                            gpbRule.PortID.Add(mAbstractToGpbPortMap[port].PortID);
                        }
                    }
                }

                // Each rule carries exactly one uplink id, the index of the uplink whose filters
                // it came from.
                gpbRule.UplinkID.Add(uplinkId);

                // The Filter section is created only when the first rule or uplink config needs
                // it.
                if (gpbDeviceConfig.Filter == null)
                {
                    gpbDeviceConfig.Filter = new Vector.Networkinterfaces.ConfigData.Filter.Config();
                }
                gpbDeviceConfig.Filter.Rule.Add(gpbRule);
            }
        }

        /// <summary>
        /// Emits the filter rules for every uplink and, for uplinks without a spare pass filter,
        /// sets drop mode and enables the matching host uplink. uplinkId is the uplink's position
        /// in the model list, counted for every uplink.
        /// </summary>
        private void CreateFilterConfiguration(Vector.Networkinterfaces.ConfigData.Device.Config gpbDeviceConfig, Vector.HardwareConfigurator.Model.AbstractDataModel.VectorInterfaceConfiguration modelDeviceConfig)
        {
            if (gpbDeviceConfig == null)
            {
                throw new ArgumentNullException("gpbDeviceConfig");
            }

            if (modelDeviceConfig == null)
            {
                throw new ArgumentNullException("modelDeviceConfig");
            }

            if (!IsValid(modelDeviceConfig))
            {
                throw new InvalidModelException(modelDeviceConfig);
            }

            uint uplinkId = 0;
            foreach (var uplink in modelDeviceConfig.Uplinks.EmptyIfNull())
            {
                CreateFilterConfigurationPerUplink(gpbDeviceConfig, uplinkId, uplink.Filters);
                // In this branch SparePassFilter is false, so the DropMode assigned below is
                // always true.
                if (!uplink.SparePassFilter)
                {
                    if (gpbDeviceConfig.Filter == null)
                    {
                        gpbDeviceConfig.Filter = new Vector.Networkinterfaces.ConfigData.Filter.Config();
                    }

                    // An existing entry for this uplink id is reused, so each uplink id has at
                    // most one UplinkConfig.
                    var uplinkConfig = gpbDeviceConfig.Filter.UplinkConfig.FirstOrDefault(x => x.UplinkID == uplinkId);
                    if (uplinkConfig == null)
                    {
                        uplinkConfig = new Vector.Networkinterfaces.ConfigData.Filter.UplinkConfig
                        {
                            UplinkID = uplinkId
                        };

                        gpbDeviceConfig.Filter.UplinkConfig.Add(uplinkConfig);
                    }
                    uplinkConfig.DropMode = !uplink.SparePassFilter;

                    // Host must already be set by CreateUplinkConfiguration, which
                    // CreateVnConfiguration runs first. A host uplink entry with the same id is
                    // switched on here even if the model disabled it.
                    var uplinkElement = gpbDeviceConfig.Host.Uplink.FirstOrDefault(x => x.UplinkID == uplinkId);
                    if (uplinkElement != null)
                    {
                        uplinkElement.AdminMode = true;
                    }
                }

                // The id advances for every model uplink, whether or not it had filters or drop
                // mode.
                uplinkId++;
            }
        }

        /// <summary>
        /// Emits one host uplink entry per USB, vector Ethernet or mirror uplink. Uplinks of any
        /// other type get no entry and do not consume an id, so ids are consecutive over the
        /// emitted entries only.
        /// </summary>
        private void CreateUplinkConfiguration(Vector.Networkinterfaces.ConfigData.Device.Config gpbDeviceConfig, Vector.HardwareConfigurator.Model.AbstractDataModel.VectorInterfaceConfiguration modelDeviceConfig)
        {
            if (gpbDeviceConfig == null)
            {
                throw new ArgumentNullException("gpbDeviceConfig");
            }

            if (modelDeviceConfig == null)
            {
                throw new ArgumentNullException("modelDeviceConfig");
            }

            if (!IsValid(modelDeviceConfig))
            {
                throw new InvalidModelException(modelDeviceConfig);
            }

            uint uplinkId = 0;
            foreach (Vector.HardwareConfigurator.Model.AbstractDataModel.Uplink uplink in modelDeviceConfig.Uplinks.EmptyIfNull())
            {
                Vector.Networkinterfaces.ConfigData.Uplink.Uplink gpbUplink = null;
                switch (uplink)
                {
                    // USB uplinks are always enabled, whatever the model's Enabled value is.
                    case USBUplink usbUplink:
                        {
                            gpbUplink = new Vector.Networkinterfaces.ConfigData.Uplink.Uplink()
                            {
                                UplinkID = uplinkId,
                                Type = Vector.Networkinterfaces.ConfigData.Uplink.UplinkType.Usb,
                                AdminMode = true
                            };

                            break;
                        }
                    case VectorEthernetUplink vectorEthernetUplink:
                        {
                            gpbUplink = new Vector.Networkinterfaces.ConfigData.Uplink.Uplink()
                            {
                                UplinkID = uplinkId,
                                Type = Vector.Networkinterfaces.ConfigData.Uplink.UplinkType.Ethernet,
                                AdminMode = uplink.Enabled,
                                Ethernet = new Vector.Networkinterfaces.ConfigData.Uplink.UplinkEthernet()
                                {

                                }
                            };
                            // Every channel of the uplink contributes its zero-based port id. For
                            // example, channels 1 and 2 give port ids 0 and 1.
                            gpbUplink.Ethernet.PortID.Add(vectorEthernetUplink.EthChannels.Select(x => x.PhysicalPortNumber - 1u));
                            break;
                        }
                    case MirrorUplink mirrorUplink:
                        {
                            gpbUplink = new Vector.Networkinterfaces.ConfigData.Uplink.Uplink()
                            {
                                UplinkID = uplinkId,
                                Type = Vector.Networkinterfaces.ConfigData.Uplink.UplinkType.Mirror,
                                AdminMode = uplink.Enabled,
                                Mirror = new Vector.Networkinterfaces.ConfigData.Uplink.UplinkMirror()
                                {
                                    PortID = Convert.ToUInt16(mirrorUplink.EthChannel != null ? mirrorUplink.EthChannel.PhysicalPortNumber - 1 : 0)
                                }
                            };
                            break;
                        }
                }

                // The Host section is created lazily, so it stays null when no uplink of a known
                // type exists.
                if (gpbUplink != null)
                {
                    ++uplinkId;  // this also triggers the behavior within the TC; an uplink need not to contain Host entry; but I would not call this very intuitive
                    if (gpbDeviceConfig.Host == null)
                    {
                        gpbDeviceConfig.Host = new Vector.Networkinterfaces.ConfigData.Uplink.Config();
                    }
                    gpbDeviceConfig.Host.Uplink.Add(gpbUplink);
                }
            }
        }

        /// <summary>
        /// A segment belongs to a device message when one of its ports is on a channel of that
        /// device. The network and VLAN steps both number only such segments.
        /// </summary>
        private bool TouchesDevice(Vector.HardwareConfigurator.Model.AbstractDataModel.Segment segment, VectorInterfaceConfiguration modelDeviceConfig)
        {
            // A port counts when its UniqueId equals the PortRef of one of this device's channels.
            // Missing Ethernet configuration or channels turn the nullable result into false.
            return segment.Ports.EmptyIfNull().Any(p => modelDeviceConfig.EthernetConfiguration?.EthChannels?.Any(c => c.PortRef == p.UniqueId) == true);
        }

        /// <summary>
        /// Allows relay states only when exactly two of this device's channels sit on the segment
        /// and they form an odd/even pair starting at 11 or below. For example, channels 3 and 4
        /// pass (min 3 is odd, at most 11, and max is 4). Channels 2 and 3 fail because 2 is even,
        /// and 13 and 14 fail because 13 is above 11.
        /// </summary>
        private bool CanUseRelay(Vector.HardwareConfigurator.Model.AbstractDataModel.Segment segment, VectorInterfaceConfiguration modelDeviceConfig)
        {
            var ethChannels = modelDeviceConfig.EthernetConfiguration?.EthChannels?.Where(ch => segment.Ports.Any(p => p.UniqueId == ch.PortRef))?.ToList();
            // Null propagation yields null only when the device has no Ethernet configuration or
            // no channels; both cases rule out relays.
            if (ethChannels == null)
            {
                return false;
            }

            if (ethChannels.Count != 2)
            {
                return false;
            }

            var minPhPort = ethChannels.OrderBy(p => p.PhysicalPortNumber).First().PhysicalPortNumber;
            var maxPhPort = ethChannels.OrderBy(p => p.PhysicalPortNumber).Last().PhysicalPortNumber;
            return minPhPort <= 11 && minPhPort % 2 == 1 && maxPhPort == minPhPort + 1;
        }

        /// <summary>
        /// Walks every abstract Ethernet configuration of the whole model. It emits one Network,
        /// named after the configuration, for each configuration that has at least one segment
        /// touching this device. Segments are numbered from mNextSegmentId, continuing across
        /// networks. CreatePorts registers their ports in the port map, which the later VLAN and
        /// filter steps rely on.
        /// </summary>
        private void CreateNetConfiguration(Vector.Networkinterfaces.ConfigData.Device.Config gpbDeviceConfig, Vector.HardwareConfigurator.Model.AbstractDataModel.VectorInterfaceConfiguration modelDeviceConfig)
        {
            if (gpbDeviceConfig == null)
            {
                throw new ArgumentNullException("gpbDeviceConfig");
            }

            if (modelDeviceConfig == null)
            {
                throw new ArgumentNullException("modelDeviceConfig");
            }

            if (!IsValid(modelDeviceConfig))
            {
                throw new InvalidModelException(modelDeviceConfig);
            }

            var abstractEthernetConfigurations = mRoot.AbstractEthernetConfigurations.ToList();
            foreach (var abstractEthernetConfiguration in abstractEthernetConfigurations)
            {
                if (!IsValid(abstractEthernetConfiguration))
                {
                    throw new InvalidModelException(abstractEthernetConfiguration);
                }
                Vector.Networkinterfaces.ConfigData.Net.Network gpbNetwork = null;
                foreach (Segment segment in abstractEthernetConfiguration.Segments.EmptyIfNull())
                {
                    // e.g. central configuration for all uplinks; two ethernet configurations exist in this scenario
                    // two ethernet configurations for separate uplink configurations; segments only exist in one ethernet configuration which is allowed twice in the g-p-b
                    if (TouchesDevice(segment, modelDeviceConfig))
                    {
                        // The network is created lazily, so configurations with no segment on this
                        // device add nothing.
                        if (gpbNetwork == null)
                        {
                            gpbNetwork = new Vector.Networkinterfaces.ConfigData.Net.Network()
                            {
                                Name = abstractEthernetConfiguration.NetworkName
                            };
                        }

                        Vector.Networkinterfaces.ConfigData.Net.Segment gpbSegment = new Vector.Networkinterfaces.ConfigData.Net.Segment()
                        {
                            Name = segment.Name,
                            SegmentID = mNextSegmentId++,
                            Type = EnumMapping.Convert(segment.SegmentType)
                        };
                        // Relay power states are copied only for segments that pass the
                        // channel-pair check; other segments keep the message defaults.
                        if (CanUseRelay(segment, modelDeviceConfig))
                        {
                            gpbSegment.RelayPowerOn = segment.PowerOnState;
                            gpbSegment.RelayPowerOff = segment.PowerOffState;
                        }
                        // Ports must be mapped before the bypass block below, because link
                        // transparency looks up master and slave ports in the map.
                        CreatePorts(gpbSegment, modelDeviceConfig, segment);

                        switch (segment.SegmentType)
                        {
                            // Segment types other than switch and bypass carry only the common
                            // properties set above.
                            case SegmentEnumType.AutosarSwitch:
                                gpbSegment.SwitchFrameForwardType = EnumMapping.Convert(segment.SwitchFrameForwardType);
                                gpbSegment.ForwardGPTP = segment.ForwardGPTP;
                                break;
                            case SegmentEnumType.AutosarBypass:
                                {
                                    gpbSegment.LinkTransparency = new Vector.Networkinterfaces.ConfigData.Net.LinkTransparency();
                                    gpbSegment.LinkTransparency.AdminMode = segment.LinkTransparency;
                                    gpbSegment.Bypass = new Vector.Networkinterfaces.ConfigData.Net.Bypass();
                                    gpbSegment.Bypass.AdminMode = true;
                                    if (segment.LinkTransparency)
                                    {
                                        gpbSegment.LinkTransparency.Type = EnumMapping.Convert(segment.LTMasterSlave);
                                        // The master port is used only when it was mapped for this
                                        // device. The slave is the first other port of the
                                        // segment, and only that one is added. For example, with
                                        // ports A (master), B and C, only B becomes a slave.
                                        if (segment.LTMasterPort != null && mAbstractToGpbPortMap.TryGetValue(segment.LTMasterPort, out var gpbMasterPort))
                                        {
                                            gpbSegment.LinkTransparency.MasterPortID = gpbMasterPort.PortID;
                                            var slavePort = segment.Ports.FirstOrDefault(x => x != segment.LTMasterPort);
                                            if (slavePort != null && mAbstractToGpbPortMap.TryGetValue(slavePort, out var gpbSlavePort) && gpbSlavePort != null)
                                            {
                                                gpbSegment.LinkTransparency.SlavePortID.Add(gpbSlavePort.PortID);
                                            }
                                        }
                                    }
                                }
                                break;
                        }

                        // gpbNetwork is non-null here because it was created at the first touching
                        // segment.
                        gpbNetwork.Segment.Add(gpbSegment);
                    }
                }
                // A network is added only when at least one of its segments touched the device.
                if (gpbNetwork != null)
                {
                    if (gpbDeviceConfig.Network == null)
                    {
                        gpbDeviceConfig.Network = new Vector.Networkinterfaces.ConfigData.Net.Config();
                    }

                    gpbDeviceConfig.Network.Network.Add(gpbNetwork);
                }
            }
        }

        /// <summary>
        /// Gives each VLAN at most one table entry per segment. The dictionary is keyed by the
        /// model VLAN, and new entries are enabled with VpAll set and appended to the segment's
        /// table.
        /// </summary>
        private Vector.Networkinterfaces.ConfigData.Vlan.TableEntry GetOrCreateTableEntry(Vector.Networkinterfaces.ConfigData.Vlan.SegmentEntry gpbSegment, VLAN vlan, Dictionary<VLAN, Vector.Networkinterfaces.ConfigData.Vlan.TableEntry> vlan2Vlan)
        {
            if (vlan2Vlan.ContainsKey(vlan))
            {
                return vlan2Vlan[vlan];
            }
            else
            {
                var newTableEntry = new Vector.Networkinterfaces.ConfigData.Vlan.TableEntry()
                {
                    VlanId = vlan.VLANId,
                    Name = vlan.Name,
                    VpAll = true,
                    AdminMode = true
                };

                // Recording the entry lets later memberships of other ports in the same segment
                // add their port ids to the same entry.
                vlan2Vlan[vlan] = newTableEntry;
                gpbSegment.Table.Add(newTableEntry);

                return newTableEntry;
            }
        }

        /// <summary>
        /// With TagOnlyIfUntagged set, only the default VLAN id is written and AddTag stays unset.
        /// Otherwise AddTag is turned on with the VLAN id. CFI, priority and the second TPID are
        /// copied in both cases.
        /// </summary>
        private void SetTaggingProperties(IngressVLANConfiguration ingressBase, Vector.Networkinterfaces.ConfigData.Vlan.IngressAddTag gpbTagging)
        {
            gpbTagging.Cfi = ingressBase.CFI;
            gpbTagging.Priority = ingressBase.Priority;
            gpbTagging.Tpid2 = EnumMapping.Convert(ingressBase.DoubleTaggingTPID);
            if (ingressBase.TagOnlyIfUntagged)
            {
                gpbTagging.DefaultVlanId = ingressBase.Vlan.VLANId;
            }
            else
            {
                gpbTagging.AddTag = true;
                gpbTagging.VlanId = ingressBase.Vlan.VLANId;
            }
        }

        /// <summary>
        /// For each abstract configuration, collects all of its VLANs as candidates. It then builds
        /// a VLAN segment entry for each segment touching this device, holding table entries from
        /// port memberships plus per-port tagging and untagging. VLANs used by any segment are
        /// struck from the candidates, and the leftovers are attached to the VLAN segment matching
        /// the first network segment of the same-named network.
        /// </summary>
        private void CreateVlanConfiguration(Vector.Networkinterfaces.ConfigData.Device.Config gpbDeviceConfig, Vector.HardwareConfigurator.Model.AbstractDataModel.VectorInterfaceConfiguration modelDeviceConfig)
        {
            if (gpbDeviceConfig == null)
            {
                throw new ArgumentNullException("gpbDeviceConfig");
            }

            if (modelDeviceConfig == null)
            {
                throw new ArgumentNullException("modelDeviceConfig");
            }

            if (!IsValid(modelDeviceConfig))
            {
                throw new InvalidModelException(modelDeviceConfig);
            }

            var abstractEthernetConfigurations = mRoot.AbstractEthernetConfigurations.ToList();
            // Segment numbering restarts at zero here so VLAN segment entries are numbered in the
            // same walk order as the network segments. Like CreateNetConfiguration, this loop
            // counts only the segments that touch this device.
            mNextSegmentId = 0;
            List<Vector.Networkinterfaces.ConfigData.Vlan.TableEntry> vlanTableEntries = new List<Vector.Networkinterfaces.ConfigData.Vlan.TableEntry>();
            foreach (var abstractEthernetConfiguration in abstractEthernetConfigurations)
            {
                // The candidate list is cleared per configuration, so leftovers never carry over
                // into another network.
                vlanTableEntries.Clear();
                if (!IsValid(abstractEthernetConfiguration))
                {
                    throw new InvalidModelException(abstractEthernetConfiguration);
                }

                foreach (var vlan in abstractEthernetConfiguration.VLANs)
                {
                    // Candidates carry only name and id; AdminMode is set only if they end up
                    // attached as leftovers.
                    vlanTableEntries.Add(new Vector.Networkinterfaces.ConfigData.Vlan.TableEntry()
                    {
                        Name = vlan.Name,
                        VlanId = vlan.VLANId
                    });
                }

                foreach (Vector.HardwareConfigurator.Model.AbstractDataModel.Segment segment in abstractEthernetConfiguration.Segments.EmptyIfNull())
                {
                    if (!TouchesDevice(segment, modelDeviceConfig))
                    {
                        continue;
                    }
                    // A fresh dictionary per segment gives every segment its own table entries,
                    // even for the same VLAN.
                    Dictionary<VLAN, Vector.Networkinterfaces.ConfigData.Vlan.TableEntry> vlan2Vlan = new Dictionary<VLAN, Vector.Networkinterfaces.ConfigData.Vlan.TableEntry>();
                    var gpbSegment = new Vector.Networkinterfaces.ConfigData.Vlan.SegmentEntry()
                    {
                        AdminMode = true,
                        SegmentID = mNextSegmentId
                    };

                    foreach (Port port in segment.Ports.EmptyIfNull())
                    {
                        Vector.Networkinterfaces.ConfigData.Vlan.PortEntry gpbPort = null;
                        // A port that CreatePorts did not map, for example a port whose channel
                        // belongs to another device, is skipped.
                        if (!mAbstractToGpbPortMap.TryGetValue(port, out Vector.Networkinterfaces.ConfigData.Net.Port gpbNetPort))
                        {
                            continue;
                        }

                        // A membership whose VLAN reference does not resolve is skipped.
                        foreach (VLANMembership vlanMembership in port.VLANMemberships.EmptyIfNull())
                        {
                            VLAN vlan = mRoot.GetVLANByRef(vlanMembership.VLANRef);
                            if (vlan != null)
                            {
                                var entry = GetOrCreateTableEntry(gpbSegment, vlan, vlan2Vlan);

                                // For example, a port that is an untagged member of VLAN 10 and a
                                // tagged member of VLAN 20 gets one untag entry for VLAN 10, and
                                // its port id is added to both table entries.
                                if (vlanMembership.EgressUntag)
                                {
                                    if (gpbPort == null)
                                    {
                                        gpbPort = new Vector.Networkinterfaces.ConfigData.Vlan.PortEntry()
                                        {
                                            PortID = gpbNetPort.PortID
                                        };
                                    }
                                    var untag = new Vector.Networkinterfaces.ConfigData.Vlan.EgressUntag();
                                    gpbPort.Untag.Add(untag);

                                    // config editor only exposes single untagging in the vlan table
                                    untag.UntagOne = true;
                                    untag.VlanId = vlan.VLANId;
                                }

                                // The port id joins the VLAN's table entry whether or not the
                                // membership untags.
                                entry.PortID.Add(gpbNetPort.PortID);
                            }
                        }

                        // Port-level ingress tagging and egress untagging apply on top of the
                        // per-VLAN memberships above, reusing the same port entry if one was made.
                        if ((port.IngressVLANConfiguration != null && port.IngressVLANConfiguration.VLANRef != null) ||
                            (port.EgressVLANConfiguration != null && port.EgressVLANConfiguration.EgressUntag))
                        {
                            // need for really modeling VLAN tagging
                            if (gpbPort == null)
                            {
                                gpbPort = new Vector.Networkinterfaces.ConfigData.Vlan.PortEntry()
                                {
                                    PortID = gpbNetPort.PortID
                                };
                            }

                            if (port.IngressVLANConfiguration != null && port.IngressVLANConfiguration.VLANRef != null)
                            {
                                VLAN vlan = mRoot.GetVLANByRef(port.IngressVLANConfiguration.VLANRef);

                                if (vlan != null)
                                {
                                    // The tag is written only when the ingress VLAN reference
                                    // resolves; otherwise the port entry may exist with no tag.
                                    gpbPort.Tag = new Vector.Networkinterfaces.ConfigData.Vlan.IngressAddTag();

                                    SetTaggingProperties(port.IngressVLANConfiguration, gpbPort.Tag);
                                }
                            }

                            if (port.EgressVLANConfiguration != null && port.EgressVLANConfiguration.EgressUntag)
                            {
                                var untag = new Vector.Networkinterfaces.ConfigData.Vlan.EgressUntag();
                                gpbPort.Untag.Add(untag);

                                // Count 1 removes a single tag, and count 2 removes outer and
                                // inner tags always. Any other count leaves an untag entry with no
                                // flags set.
                                if (port.EgressVLANConfiguration.EgressUntagCount == 1)
                                {
                                    untag.UntagOne = true;
                                }
                                else if (port.EgressVLANConfiguration.EgressUntagCount == 2)
                                {
                                    untag.UntagAlways = true;
                                    untag.UntagOuter = true;
                                    untag.UntagInner = true;
                                }
                            }
                        }

                        // Ports with neither untagging nor tagging are left out of the segment's
                        // port list, though their ids still appear in the table entries.
                        if (gpbPort != null)
                        {
                            gpbSegment.Port.Add(gpbPort);
                        }
                    }


                    // VLANs used by this segment are no longer leftovers. Matching is by VLAN id,
                    // so every candidate sharing that id is removed.
                    foreach (var vlan in gpbSegment.Table)
                    {
                        vlanTableEntries.RemoveAll(x => x.VlanId == vlan.VlanId);
                    }

                    if (gpbDeviceConfig.Vlan == null)
                    {
                        gpbDeviceConfig.Vlan = new Vector.Networkinterfaces.ConfigData.Vlan.Config();
                    }
                    gpbDeviceConfig.Vlan.Segment.Add(gpbSegment);
                    // The counter advances only for segments actually emitted.
                    mNextSegmentId++;
                }

                // Finds the first network with this configuration's name in this device's Network
                // section and takes its first segment. When such a segment exists, it touched the
                // device, so the VLAN section was already created in the loop above.
                Vector.Networkinterfaces.ConfigData.Net.Segment networkSegment = gpbDeviceConfig.Network?.Network?.Where(x => x.Name == abstractEthernetConfiguration.NetworkName)?.FirstOrDefault()?.Segment?.FirstOrDefault();
                if (networkSegment != null)
                {
                    // Segment ids match because both steps number the same touching segments in
                    // the same order.
                    var segment = gpbDeviceConfig.Vlan.Segment.FirstOrDefault(x => x.SegmentID == networkSegment.SegmentID);
                    if (segment != null)
                    {
                        foreach (var vlan in vlanTableEntries)
                        {
                            // AdminMode is set inside the loop, so the segment and entries are
                            // changed only when there is at least one leftover VLAN.
                            segment.AdminMode = true;
                            vlan.AdminMode = true;
                            segment.Table.Add(vlan);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a message port for every segment port that belongs to this device and records it in
        /// the port map. Ports on another device's channel are skipped. Ports with no channel
        /// become virtual with ids from mNextVirtualPortId, and the rest use the zero-based
        /// physical number. For example, a channel-3 port and a virtual port give ids 2 and 64.
        /// </summary>
        private void CreatePorts(Vector.Networkinterfaces.ConfigData.Net.Segment gpbSegment, Vector.HardwareConfigurator.Model.AbstractDataModel.VectorInterfaceConfiguration modelDeviceConfig, Segment segment)
        {
            if (gpbSegment == null)
            {
                throw new ArgumentNullException("gpbSegment");
            }

            if (segment == null)
            {
                throw new ArgumentNullException("segment");
            }

            if (modelDeviceConfig == null)
            {
                throw new ArgumentNullException("modelDeviceConfig");
            }

            foreach (var port in segment.Ports.EmptyIfNull())
            {
                var ethChannel = mRoot.GetEthChannelForPort(port);
                if (ethChannel != null)
                {
                    // A port whose channel is not among this device's channels belongs to another
                    // device's message; a missing channel list skips it too.
                    if (!(modelDeviceConfig.EthernetConfiguration?.EthChannels?.Contains(ethChannel) ?? false))
                    {
                        continue;
                    }
                }

                var gpbPort = new Vector.Networkinterfaces.ConfigData.Net.Port()
                {
                    PortID = (ethChannel == null) ?
                                    mNextVirtualPortId++ :
                                    Convert.ToUInt16(ethChannel.PhysicalPortNumber - 1),
                    Name = port.Name ?? string.Empty
                };
                // The indexer overwrites, so a port listed in two segments keeps the message port
                // from the later one.
                mAbstractToGpbPortMap[port] = gpbPort;
                gpbSegment.Port.Add(gpbPort);
            }
        }

        /// <summary>
        /// creates a vn-pre-configuration from a vn device node
        /// </summary>
        /// <param name="vnDevice">the model device node</param>
        /// <returns>the created gpb object</returns>
        private Vector.Networkinterfaces.ConfigData.Device.Config CreateVnConfiguration(VectorInterfaceConfiguration vnDevice)
        {
            // The order is required. The network step fills the port map that the VLAN and filter
            // steps read. The VLAN step looks up network segments by name. The uplink step creates
            // the Host entries that the filter step enables.
            var gpbDeviceConfig = new Vector.Networkinterfaces.ConfigData.Device.Config();
            CreateHeader(gpbDeviceConfig);
            CreatePhyConfigurations(gpbDeviceConfig, vnDevice);
            CreateNetConfiguration(gpbDeviceConfig, vnDevice);
            CreateUplinkConfiguration(gpbDeviceConfig, vnDevice);
            CreateVlanConfiguration(gpbDeviceConfig, vnDevice);
            CreateFilterConfiguration(gpbDeviceConfig, vnDevice);

            return gpbDeviceConfig;
        }
        #endregion
    }
}
