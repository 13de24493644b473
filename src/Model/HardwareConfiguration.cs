/*
 * Holds the whole model as one mixed list, written as VectorInterfaceConfiguration and
 * AbstractEthernetConfiguration elements, with typed views filtered from it on each access. After
 * loading, call PostLoadComplete to turn reference strings into object links. Ports and VLANs are
 * looked up across all networks, but a device's uplinks are linked only to Ethernet channels of
 * that same device. The lookup methods scan in list order and return the first match or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    /// <summary>
    /// The editable configuration: the interface configurations of the devices and the Ethernet
    /// configurations of the networks, kept in one list.
    /// </summary>
    public class HardwareConfiguration
    {
        public string Title { get; set; }

        /// <summary>
        /// Each element type the list may hold is declared by one XmlElement attribute here, which
        /// is how XmlSerializer knows which type to write and read for it.
        /// </summary>
        [XmlElement(typeof(VectorInterfaceConfiguration))]
        [XmlElement(typeof(AbstractEthernetConfiguration))]
        public List<object> Configurations { get; set; } = new List<object>();

        /// <summary>
        /// Filtered from Configurations on every enumeration, so it reflects later additions;
        /// XmlIgnore keeps it out of the file.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<VectorInterfaceConfiguration> VectorInterfaceConfigurations => Configurations.OfType<VectorInterfaceConfiguration>();

        [XmlIgnore]
        public IEnumerable<AbstractEthernetConfiguration> AbstractEthernetConfigurations => Configurations.OfType<AbstractEthernetConfiguration>();

        /// <summary>
        /// Links the objects that the configuration names by reference strings.
        /// </summary>
        public void PostLoadComplete()
        {
            // The master port is searched in every network, so LTMasterPortRef may name a port of
            // another segment or network.
            foreach (var segment in AbstractEthernetConfigurations.SelectMany(c => c.Segments))
            {
                segment.LTMasterPort = GetPortByRef(segment.LTMasterPortRef);
                // Ports without an ingress configuration are skipped, not given one.
                foreach (var port in segment.Ports.Where(p => p.IngressVLANConfiguration != null))
                {
                    port.IngressVLANConfiguration.Vlan = GetVLANByRef(port.IngressVLANConfiguration.VLANRef);
                }
            }

            foreach (var interfaceConfiguration in VectorInterfaceConfigurations)
            {
                // A device with no Ethernet configuration still has its uplinks visited, and their
                // links come out null or empty.
                var ethChannels = interfaceConfiguration.EthernetConfiguration?.EthChannels ?? new List<EthChannel>();
                foreach (var uplink in interfaceConfiguration.Uplinks)
                {
                    if (uplink is MirrorUplink mirrorUplink)
                    {
                        mirrorUplink.EthChannel = ethChannels.FirstOrDefault(c => c.UniqueID == mirrorUplink.EthChannelRef);
                    }
                    else if (uplink is VectorEthernetUplink ethernetUplink)
                    {
                        // For example "ch1  ch3 chX" gives the entries ch1, ch3 and chX; the empty
                        // entry from the double space is dropped. The null from chX, which matches
                        // no channel, is filtered out. That leaves two channels in reference
                        // order, and a repeated reference would appear twice.
                        ethernetUplink.EthChannels = (ethernetUplink.EthChannelRefs ?? string.Empty)
                            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                            .Select(r => ethChannels.FirstOrDefault(c => c.UniqueID == r))
                            .Where(c => c != null)
                            .ToList();
                    }
                }
            }
        }

        public Port GetPortByRef(string portRef)
        {
            // Returns null when no port has that UniqueId.
            return AbstractEthernetConfigurations.SelectMany(c => c.Segments).SelectMany(s => s.Ports).FirstOrDefault(p => p.UniqueId == portRef);
        }

        public VLAN GetVLANByRef(string vlanRef)
        {
            return AbstractEthernetConfigurations.SelectMany(c => c.VLANs).FirstOrDefault(v => v.UniqueId == vlanRef);
        }

        public EthChannel GetEthChannelForPort(Port port)
        {
            // Searches the channels of all devices for the one whose PortRef equals the port's
            // UniqueId; devices without an Ethernet configuration are skipped.
            return VectorInterfaceConfigurations
                .Where(c => c.EthernetConfiguration != null)
                .SelectMany(c => c.EthernetConfiguration.EthChannels)
                .FirstOrDefault(c => c.PortRef == port.UniqueId);
        }
    }
}
