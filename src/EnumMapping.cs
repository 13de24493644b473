/*
 * Translates values between the hardware configurator's data-model enums and the network-interface
 * configuration enums, in both directions. A static constructor fills one dictionary with each
 * enum pair, keyed both ways. The paired public Convert overloads hand their argument to a private
 * generic Convert, which looks up the counterpart type, checks it against the requested result
 * type and picks the member with the same numeric value. The SegmentType-to-SegmentEnumType
 * overload and the filter overloads do not use that dictionary. They map through hand-written
 * comparisons and switch statements, and the filter port fields also depend on the filter value
 * string.
 */
using System;
using System.Collections.Generic;
using Filter = Vector.Networkinterfaces.ConfigData.Filter;
using HWC = Vector.HardwareConfigurator;
using Utils = Vector.HardwareConfigurator.Model.Utils;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public static class EnumMapping
    {
        /// <summary>
        /// Holds each registered enum type as a key, with its paired type as the value; since each
        /// pair is stored in both directions, looking up either side returns the other.
        /// </summary>
        private static readonly Dictionary<Type, Type> ENUM_MAP;

        /// <summary>
        /// Nine pairs are registered. Add inserts two keys per pair, and Dictionary.Add throws on a
        /// key that already exists, so registering a type a second time makes the static
        /// constructor throw and the class becomes unusable. The order of types inside a pair does
        /// not matter, as the reversed FrameForwardType pair shows.
        /// </summary>
        static EnumMapping()
        {
            ENUM_MAP = new Dictionary<Type, Type>();
            Add(typeof(HWC.Model.AbstractDataModel.BrClockType), typeof(Vector.Networkinterfaces.ConfigData.Eth.MasterSlave));
            Add(typeof(HWC.Model.AbstractDataModel.ConnectorType), typeof(Vector.Networkinterfaces.ConfigData.Eth.Connector));
            Add(typeof(HWC.Model.AbstractDataModel.MDIType), typeof(Vector.Networkinterfaces.ConfigData.Eth.MdiMode));
            Add(typeof(HWC.Model.AbstractDataModel.SpeedType), typeof(Vector.Networkinterfaces.ConfigData.Eth.Speed));
            Add(typeof(HWC.Model.AbstractDataModel.AutoNegotiationCapability), typeof(Vector.Networkinterfaces.ConfigData.Eth.AutonegCap));
            Add(typeof(HWC.Model.AbstractDataModel.SegmentEnumType), typeof(Vector.Networkinterfaces.ConfigData.Net.SegmentType));
            Add(typeof(HWC.Model.AbstractDataModel.TPIDType), typeof(Vector.Networkinterfaces.ConfigData.Vlan.TPID));
            Add(typeof(HWC.Model.AbstractDataModel.LTMasterSlaveSelectionType), typeof(Vector.Networkinterfaces.ConfigData.Net.LTMasterSlaveSelectionType));
            Add(typeof(Vector.Networkinterfaces.ConfigData.Net.FrameForwardType), typeof(HWC.Model.AbstractDataModel.FrameForwardType));
        }

        /// <summary>
        /// Stores the pair as t1 to t2 and as t2 to t1 so Get works from either enum. Example:
        /// after Add(BrClockType, MasterSlave), Get(typeof(MasterSlave)) returns
        /// typeof(BrClockType).
        /// </summary>
        private static void Add(Type t1, Type t2)
        {
            ENUM_MAP.Add(t1, t2);
            ENUM_MAP.Add(t2, t1);
        }

        /// <summary>
        /// Returns the type paired with t; a type that was never registered throws
        /// ArgumentException instead of returning null.
        /// </summary>
        public static Type Get(Type t)
        {
            if (ENUM_MAP.TryGetValue(t, out Type counterpart))
            {
                return counterpart;
            }
            else
            {
                throw new ArgumentException("t");
            }
        }

        /// <summary>
        /// Returns the dictionary field itself rather than a copy, so callers see both directions
        /// of each pair, and any change they make to it affects Get and the generic Convert.
        /// </summary>
        public static Dictionary<Type, Type> Get()
        {
            return ENUM_MAP;
        }

        /// <summary>
        /// Converts a boxed enum value to its registered counterpart by numeric value, not by
        /// member name. Only registered types are accepted: o's type must have a counterpart, and
        /// that counterpart must be exactly TOut.
        /// </summary>
        private static TOut Convert<TOut>(object o)
            where TOut : struct
        {
            Type outType = Get(o.GetType());
            // Stops a request for a TOut that is not o's registered partner, e.g. converting a
            // SpeedType to Connector, which would otherwise match numbers across unrelated enums.
            if (outType != typeof(TOut))
            {
                throw new InvalidCastException(
                    string.Format("outType {0} does not match TOut {1}", outType, typeof(TOut)));
            }

            // Reads the enum's underlying number through IConvertible so the loop below can
            // compare it with each TOut member.
            int value = System.Convert.ToInt32(o);
            // Scans TOut's defined members and returns the first whose number equals value.
            // Example: a source member with value 2 yields the TOut member defined as 2, whatever
            // its name.
            foreach (var en in Enum.GetValues(outType))
            {
                if ((int)en == value)
                {
                    return (TOut)en;
                }
            }

            // Reached when TOut defines no member with that number, so a value present in one enum
            // but absent from its partner throws here instead of producing an undefined enum
            // value.
            throw new ArgumentOutOfRangeException(
                string.Format("TOut type {0} does not contain value {1} of {2}", typeof(TOut), value, o.GetType()));
        }

        /// <summary>
        /// Like the other paired overloads below, this one only fixes the source and target types
        /// at compile time and delegates to the generic Convert, so it inherits its numeric
        /// matching and its exceptions.
        /// </summary>
        public static HWC.Model.AbstractDataModel.BrClockType Convert(
            Vector.Networkinterfaces.ConfigData.Eth.MasterSlave value)
        {
            return Convert<HWC.Model.AbstractDataModel.BrClockType>(value);
        }

        public static Vector.Networkinterfaces.ConfigData.Eth.MasterSlave Convert(
            HWC.Model.AbstractDataModel.BrClockType value)
        {
            return Convert<Vector.Networkinterfaces.ConfigData.Eth.MasterSlave>(value);
        }

        public static HWC.Model.AbstractDataModel.ConnectorType Convert(
            Vector.Networkinterfaces.ConfigData.Eth.Connector value)
        {
            return Convert<HWC.Model.AbstractDataModel.ConnectorType>(value);
        }

        public static Vector.Networkinterfaces.ConfigData.Eth.Connector Convert(
            HWC.Model.AbstractDataModel.ConnectorType value)
        {
            return Convert<Vector.Networkinterfaces.ConfigData.Eth.Connector>(value);
        }

        public static HWC.Model.AbstractDataModel.MDIType Convert(
            Vector.Networkinterfaces.ConfigData.Eth.MdiMode value)
        {
            return Convert<HWC.Model.AbstractDataModel.MDIType>(value);
        }

        public static Vector.Networkinterfaces.ConfigData.Eth.MdiMode Convert(
            HWC.Model.AbstractDataModel.MDIType value)
        {
            return Convert<Vector.Networkinterfaces.ConfigData.Eth.MdiMode>(value);
        }

        public static HWC.Model.AbstractDataModel.SpeedType Convert(
            Vector.Networkinterfaces.ConfigData.Eth.Speed value)
        {
            return Convert<HWC.Model.AbstractDataModel.SpeedType>(value);
        }

        public static Vector.Networkinterfaces.ConfigData.Eth.Speed Convert(
            HWC.Model.AbstractDataModel.SpeedType value)
        {
            return Convert<Vector.Networkinterfaces.ConfigData.Eth.Speed>(value);
        }

        public static HWC.Model.AbstractDataModel.AutoNegotiationCapability Convert(
            Vector.Networkinterfaces.ConfigData.Eth.AutonegCap value)
        {
            return Convert<HWC.Model.AbstractDataModel.AutoNegotiationCapability>(value);
        }

        public static Vector.Networkinterfaces.ConfigData.Eth.AutonegCap Convert(
            HWC.Model.AbstractDataModel.AutoNegotiationCapability value)
        {
            return Convert<Vector.Networkinterfaces.ConfigData.Eth.AutonegCap>(value);
        }

        /// <summary>
        /// Goes through the generic numeric match, while the reverse direction further down
        /// compares against Bounded by hand.
        /// </summary>
        public static Vector.Networkinterfaces.ConfigData.Net.SegmentType Convert(
            HWC.Model.AbstractDataModel.SegmentEnumType value)
        {
            return Convert<Vector.Networkinterfaces.ConfigData.Net.SegmentType>(value);
        }

        public static HWC.Model.AbstractDataModel.TPIDType Convert(
            Vector.Networkinterfaces.ConfigData.Vlan.TPID value)
        {
            return Convert<HWC.Model.AbstractDataModel.TPIDType>(value);
        }

        public static Vector.Networkinterfaces.ConfigData.Vlan.TPID Convert(
            HWC.Model.AbstractDataModel.TPIDType value)
        {
            return Convert<Vector.Networkinterfaces.ConfigData.Vlan.TPID>(value);
        }

        public static HWC.Model.AbstractDataModel.FrameForwardType Convert(
            Vector.Networkinterfaces.ConfigData.Net.FrameForwardType value)
        {
            return Convert<HWC.Model.AbstractDataModel.FrameForwardType>(value);
        }

        public static Vector.Networkinterfaces.ConfigData.Net.FrameForwardType Convert(
            HWC.Model.AbstractDataModel.FrameForwardType value)
        {
            return Convert<Vector.Networkinterfaces.ConfigData.Net.FrameForwardType>(value);
        }

        public static HWC.Model.AbstractDataModel.LTMasterSlaveSelectionType Convert(
            Vector.Networkinterfaces.ConfigData.Net.LTMasterSlaveSelectionType value)
        {
            return Convert<HWC.Model.AbstractDataModel.LTMasterSlaveSelectionType>(value);
        }

        public static Vector.Networkinterfaces.ConfigData.Net.LTMasterSlaveSelectionType Convert(
            HWC.Model.AbstractDataModel.LTMasterSlaveSelectionType value)
        {
            return Convert<Vector.Networkinterfaces.ConfigData.Net.LTMasterSlaveSelectionType>(value);
        }

        /// <summary>
        /// Does not use the map: Bounded maps to Bounded, and every other SegmentType value,
        /// including values not defined in the enum, maps to Unbounded, so this direction never
        /// throws.
        /// </summary>
        public static HWC.Model.AbstractDataModel.SegmentEnumType Convert(
            Vector.Networkinterfaces.ConfigData.Net.SegmentType value)
        {
            if (value == Vector.Networkinterfaces.ConfigData.Net.SegmentType.Bounded)
            {
                return HWC.Model.AbstractDataModel.SegmentEnumType.Bounded;
            }
            else
            {
                return HWC.Model.AbstractDataModel.SegmentEnumType.Unbounded;
            }
        }

        /// <summary>
        /// Parses the Field string into a FilterType by member name; Enum.Parse throws if the
        /// string names no FilterType member. The Value string is passed along because the two port
        /// cases need it.
        /// </summary>
        public static Filter.FieldType Convert(HWC.Model.AbstractDataModel.Equal filter)
        {
            return Convert(
                (HWC.Model.Utils.FilterType)Enum.Parse(typeof(HWC.Model.Utils.FilterType), filter.Field),
                filter.Value);
        }

        /// <summary>
        /// Maps a model filter type to a protocol field type. Most cases ignore filterValue; only
        /// the two port cases inspect it to choose between IPv4 and IPv6 field types.
        /// </summary>
        public static Filter.FieldType Convert(
            HWC.Model.Utils.FilterType type, string filterValue)
        {
            switch (type)
            {
                case HWC.Model.Utils.FilterType.EthFrameSourceMAC:
                    return Filter.FieldType.EthSourceMac;
                case HWC.Model.Utils.FilterType.EthFrameDestinationMAC:
                    return Filter.FieldType.EthDestinationMac;
                case HWC.Model.Utils.FilterType.VLANPriority:
                    return Filter.FieldType.VlanPriority;
                case HWC.Model.Utils.FilterType.VLANIDField:
                    return Filter.FieldType.VlanId;
                case HWC.Model.Utils.FilterType.IPv4Source:
                    return Filter.FieldType.Ipsource;
                case HWC.Model.Utils.FilterType.IPv4Destination:
                    return Filter.FieldType.Ipdestination;
                case HWC.Model.Utils.FilterType.IPProtocol:
                    return Filter.FieldType.Ipprotocol;
                // Chooses the IPv4 field only when filterValue is accepted as an address whose
                // version is reported as V4; any other version selects the IPv6 field.
                case HWC.Model.Utils.FilterType.IPSourcePort:
                {
                    System.Net.IPAddress address;
                    if (Utils.IsValidIpAddress(filterValue, out address))
                    {
                        if (Utils.Version.V4 != Utils.GetVersion(address))
                        {
                            return Filter.FieldType.Ipv6Source;
                        }
                        else
                        {
                            return Filter.FieldType.Ipv4Source;
                        }
                    }
                    else
                    {
                        // A string that is not accepted as an address also falls back to the IPv6
                        // source field instead of throwing.
                        return Filter.FieldType.Ipv6Source;
                    }
                }

                // Applies the same address test as the source port case and produces the
                // destination field types.
                case HWC.Model.Utils.FilterType.IPDestinationPort:
                {
                    System.Net.IPAddress address;
                    if (Utils.IsValidIpAddress(filterValue, out address))
                    {
                        if (Utils.Version.V4 != Utils.GetVersion(address))
                        {
                            return Filter.FieldType.Ipv6Destination;
                        }
                        else
                        {
                            return Filter.FieldType.Ipv4Destination;
                        }
                    }
                    else
                    {
                        return Filter.FieldType.Ipv6Destination;
                    }
                }
                // Direction and Customfield both collapse to the same unspecified custom field, so
                // the reverse Convert cannot recover either of them.
                case HWC.Model.Utils.FilterType.Direction:
                case HWC.Model.Utils.FilterType.Customfield:
                    return Filter.FieldType.CustomfieldUnspecified;
                // Any FilterType not listed above throws ArgumentException.
                default:
                    throw new ArgumentException(
                        "filterValue", string.Format("Unknown Filter Type: {0}", type));
            }
        }

        /// <summary>
        /// Maps a protocol field type back to a model filter type. It is not an exact inverse of
        /// the overload above: Ipsource and Ipdestination map to the IPv4 address filters, the four
        /// IPv4 and IPv6 source and destination field types map to the port filters, and
        /// CustomfieldUnspecified has no case.
        /// </summary>
        public static HWC.Model.Utils.FilterType Convert(Filter.FieldType fieldType)
        {
            switch (fieldType)
            {
                case Filter.FieldType.VlanPriority:
                    return HWC.Model.Utils.FilterType.VLANPriority;
                case Filter.FieldType.VlanId:
                    return HWC.Model.Utils.FilterType.VLANIDField;
                case Filter.FieldType.EthSourceMac:
                    return HWC.Model.Utils.FilterType.EthFrameSourceMAC;
                case Filter.FieldType.EthDestinationMac:
                    return HWC.Model.Utils.FilterType.EthFrameDestinationMAC;
                case Filter.FieldType.Ipsource:
                    return HWC.Model.Utils.FilterType.IPv4Source;
                case Filter.FieldType.Ipdestination:
                    return HWC.Model.Utils.FilterType.IPv4Destination;
                case Filter.FieldType.Ipprotocol:
                    return HWC.Model.Utils.FilterType.IPProtocol;
                // Both address families map back to the single port filter, so the IPv4/IPv6
                // distinction made in the forward direction is lost here.
                case Filter.FieldType.Ipv4Source:
                case Filter.FieldType.Ipv6Source:
                    return HWC.Model.Utils.FilterType.IPSourcePort;
                case Filter.FieldType.Ipv4Destination:
                case Filter.FieldType.Ipv6Destination:
                    return HWC.Model.Utils.FilterType.IPDestinationPort;
                // Unlisted field types, CustomfieldUnspecified among them, throw
                // ArgumentOutOfRangeException carrying the offending value.
                default:
                    throw new ArgumentOutOfRangeException("fieldType", fieldType, null);
            }
        }
    }
}
