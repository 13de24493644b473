/*
 * Holds the XML model of one network: segments own their ports, and VLANs sit beside the segments
 * at network level. Ports name VLANs by string references. LTMasterPortRef and the ingress VLANRef
 * each have an XmlIgnore object property beside them. That property stays null after
 * deserialization until HardwareConfiguration.PostLoadComplete matches the string against UniqueId
 * values, so code reading those objects must run after that call. List properties start as empty
 * lists, so a newly built object has no null collections.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    /// <summary>
    /// One network: its segments with their ports, and its VLANs.
    /// </summary>
    public class AbstractEthernetConfiguration
    {
        public string NetworkName { get; set; }

        public List<Segment> Segments { get; set; } = new List<Segment>();

        public List<VLAN> VLANs { get; set; } = new List<VLAN>();
    }

    /// <summary>
    /// GetPortByRef searches the ports of every segment of every network, so when port UniqueIds
    /// repeat, a reference resolves to the first port in network, segment and port order.
    /// </summary>
    public class Segment
    {
        public string Name { get; set; }

        public List<Port> Ports { get; set; } = new List<Port>();

        public SegmentEnumType SegmentType { get; set; }

        public bool LinkTransparency { get; set; }

        public LTMasterSlaveSelectionType LTMasterSlave { get; set; }

        /// <summary>
        /// Matched against Port.UniqueId; a value that no port carries leaves LTMasterPort null
        /// after linking.
        /// </summary>
        public string LTMasterPortRef { get; set; }

        /// <summary>
        /// The port LTMasterPortRef names, linked by HardwareConfiguration.PostLoadComplete.
        /// </summary>
        [XmlIgnore]
        public Port LTMasterPort { get; set; }

        public FrameForwardType SwitchFrameForwardType { get; set; }

        public bool PowerOnState { get; set; }

        public bool PowerOffState { get; set; }

        public bool ForwardGPTP { get; set; }
    }

    public class Port
    {
        public string Name { get; set; }

        public string UniqueId { get; set; }

        public List<VLANMembership> VLANMemberships { get; set; } = new List<VLANMembership>();

        /// <summary>
        /// May be null; PostLoadComplete skips ports that have none.
        /// </summary>
        public IngressVLANConfiguration IngressVLANConfiguration { get; set; }

        public EgressVLANConfiguration EgressVLANConfiguration { get; set; }
    }

    public class VLAN
    {
        public string Name { get; set; }

        public ushort VLANId { get; set; }

        public string UniqueId { get; set; }
    }

    public class VLANMembership
    {
        /// <summary>
        /// Stays a plain string: PostLoadComplete links no VLAN object for memberships.
        /// </summary>
        public string VLANRef { get; set; }

        public bool EgressUntag { get; set; }
    }

    public class IngressVLANConfiguration
    {
        /// <summary>
        /// Matched against VLAN.UniqueId, not against the numeric VLANId.
        /// </summary>
        public string VLANRef { get; set; }

        /// <summary>
        /// The VLAN VLANRef names, linked by HardwareConfiguration.PostLoadComplete.
        /// </summary>
        [XmlIgnore]
        public VLAN Vlan { get; set; }

        public bool CFI { get; set; }

        public uint Priority { get; set; }

        public TPIDType DoubleTaggingTPID { get; set; }

        public bool TagOnlyIfUntagged { get; set; }
    }

    public class EgressVLANConfiguration
    {
        public bool EgressUntag { get; set; }

        public int EgressUntagCount { get; set; }
    }
}
