using System.Collections.Generic;
using System.Xml.Serialization;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    [XmlInclude(typeof(USBUplink))]
    [XmlInclude(typeof(VLANUplink))]
    [XmlInclude(typeof(MirrorUplink))]
    [XmlInclude(typeof(VectorEthernetUplink))]
    public abstract class Uplink
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Frames that no filter matches pass; false drops them.
        /// </summary>
        public bool SparePassFilter { get; set; } = true;

        public List<And> Filters { get; set; } = new List<And>();
    }

    public class USBUplink : Uplink
    {
    }

    public class VLANUplink : Uplink
    {
    }

    public class MirrorUplink : Uplink
    {
        public string EthChannelRef { get; set; }

        /// <summary>
        /// The channel EthChannelRef names, linked by HardwareConfiguration.PostLoadComplete.
        /// </summary>
        [XmlIgnore]
        public EthChannel EthChannel { get; set; }
    }

    public class VectorEthernetUplink : Uplink
    {
        /// <summary>
        /// The UniqueIDs of the uplink's channels, separated by spaces.
        /// </summary>
        public string EthChannelRefs { get; set; }

        /// <summary>
        /// The channels EthChannelRefs names, linked by HardwareConfiguration.PostLoadComplete.
        /// </summary>
        [XmlIgnore]
        public List<EthChannel> EthChannels { get; set; } = new List<EthChannel>();
    }

    /// <summary>
    /// One filter rule: all its operators must match.
    /// </summary>
    public class And
    {
        public bool Negate { get; set; }

        public bool PassFilter { get; set; }

        [XmlElement(typeof(Equal))]
        [XmlElement(typeof(Or))]
        public List<object> FilterOperators { get; set; } = new List<object>();
    }

    /// <summary>
    /// Field names a Utils.FilterType member.
    /// </summary>
    public class Equal
    {
        public string Field { get; set; }

        public string Value { get; set; }

        public string Mask { get; set; }

        public ushort? Prefix { get; set; }
    }

    /// <summary>
    /// Restricts a rule to frames of any of these ports.
    /// </summary>
    public class Or
    {
        public List<PortReference> Ports { get; set; } = new List<PortReference>();
    }

    public class PortReference
    {
        public string PortRef { get; set; }
    }
}
