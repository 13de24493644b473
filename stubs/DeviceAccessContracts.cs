// Stand-in for the device driver's access contracts (XlDeviceAccess.Contracts), which cannot be
// had here. IXlApiService names these types; nothing in the program uses a member of them.
namespace XlDeviceAccess.Contracts
{
    public class DeviceInfo
    {
    }

    public class ConnectionType
    {
    }
}
