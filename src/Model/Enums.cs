/*
 * Declares the value sets of the abstract model's settings; EthChannel keeps its connector, MDI
 * mode, speed, master-slave setting and auto-negotiation capabilities in five of them.
 */
using System;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    // Each enum has the members and numbers of its device-format pair, as EnumMapping converts by
    // number.

    public enum BrClockType
    {
        Unspecified = 0
    }

    public enum ConnectorType
    {
        /// <summary>
        /// RJ45 is zero, so a channel whose connector is never set reads as RJ45.
        /// </summary>
        RJ45 = 0,
        FiberOptics = 1
    }

    public enum MDIType
    {
        Unspecified = 0
    }

    public enum SpeedType
    {
        Unspecified = 0
    }

    /// <summary>
    /// Flags lets one value combine capabilities by bitwise OR; None, zero, sets no capability.
    /// </summary>
    [Flags]
    public enum AutoNegotiationCapability
    {
        None = 0
    }

    public enum SegmentEnumType
    {
        Bounded = 0,
        Unbounded = 1,
        AutosarSwitch = 2,
        AutosarBypass = 3
    }

    public enum TPIDType
    {
        Unspecified = 0
    }

    public enum LTMasterSlaveSelectionType
    {
        Unspecified = 0
    }

    public enum FrameForwardType
    {
        Unspecified = 0
    }
}
