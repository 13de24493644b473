using System.Collections.Generic;
using System.Xml.Serialization;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    /// <summary>
    /// One device: its subclass names its hardware type, as the plugin table's HWName does.
    /// </summary>
    [XmlInclude(typeof(EthInterfaceA))]
    [XmlInclude(typeof(EthInterfaceB))]
    public abstract class VectorInterfaceConfiguration
    {
        public EthernetConfiguration EthernetConfiguration { get; set; }

        public List<Uplink> Uplinks { get; set; } = new List<Uplink>();

        public int SerialNumber { get; set; }

        public int ArticleNumber { get; set; }

        /// <summary>
        /// The article and the serial number, each zero-padded to six digits, for example
        /// 012345-000678.
        /// </summary>
        public string CompleteSerialNumber => $"{ArticleNumber:d6}-{SerialNumber:d6}";
    }

    public class EthInterfaceA : VectorInterfaceConfiguration
    {
    }

    public class EthInterfaceB : VectorInterfaceConfiguration
    {
    }

    public class EthernetConfiguration
    {
        public List<EthChannel> EthChannels { get; set; } = new List<EthChannel>();
    }

    public class EthChannel
    {
        public string UniqueID { get; set; }

        /// <summary>
        /// One-based.
        /// </summary>
        public ushort PhysicalPortNumber { get; set; }

        /// <summary>
        /// The UniqueId of the port this channel serves.
        /// </summary>
        public string PortRef { get; set; }

        public bool AdminMode { get; set; }

        public ConnectorType Connector { get; set; }

        public MDIType MdiMode { get; set; }

        public SpeedType Speed { get; set; }

        public bool LegacyMode { get; set; }

        public BrClockType? MasterSlave { get; set; }

        public List<AutoNegotiationCapability> AutoNegotiationCapabilities { get; set; } = new List<AutoNegotiationCapability>();
    }
}
