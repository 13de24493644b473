namespace Vector.HardwareConfigurator.Model.Utils
{
    /// <summary>
    /// The field an Equal filter operator matches, named by Equal.Field.
    /// </summary>
    public enum FilterType
    {
        EthFrameSourceMAC,
        EthFrameDestinationMAC,
        VLANPriority,
        VLANIDField,
        IPv4Source,
        IPv4Destination,
        IPProtocol,
        IPSourcePort,
        IPDestinationPort,
        Customfield,
        Direction
    }

    /// <summary>
    /// The value of a Direction filter operator.
    /// </summary>
    public enum Dir
    {
        Tx,
        Rx
    }
}
