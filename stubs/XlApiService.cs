// Stand-in for the device and its driver, which cannot be had here. It simulates one connected
// device of each hardware type in the plugin table, at device index 0. Each device keeps the
// configuration written to it in a file of its own, in a folder that lasts between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vector.HardwareConfigurator.Plugins;
using Vector.Networkinterfaces.ConfigData.Device;
using XlDeviceAccess.Contracts;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public class XlApiService : IXlApiService
    {
        private readonly string mDeviceFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EthInterfaceStandIn");

        public XL_HWTYPE HwType { get; set; } = new XL_HWTYPE(PluginAPIService.HW_TYPES.First().HWType);

        public int? DevIndex { get; set; } = 0;

        public XL_HWTYPE ToHwTypeNum(string value)
        {
            var hwTypeInfo = PluginAPIService.HW_TYPES.FirstOrDefault(t => t.HWName == value);
            return (hwTypeInfo != null) ? new XL_HWTYPE(hwTypeInfo.HWType) : XL_HWTYPE.XlHwTypeUndefined;
        }

        public Config ReadGpbConfiguration()
        {
            var path = DeviceFile(HwType);
            if (!File.Exists(path))
            {
                return new Config { Header = new Header { Version = GpbVersion.AppGpbVersion } };
            }

            GpbFileReader.ReadFromFile(path, out Config config);
            return config;
        }

        public void WriteGpbConfiguration(Config gpbConfiguration)
        {
            WriteGpbConfiguration(gpbConfiguration, HwType);
        }

        public void WriteGpbConfiguration(Config gpbConfiguration, XL_HWTYPE hwType)
        {
            var path = DeviceFile(hwType);
            Directory.CreateDirectory(mDeviceFolder);
            GpbFileWriter.WriteToFile(path, gpbConfiguration);
        }

        /// <summary>
        /// Each simulated device has numbers of its own, made from its hardware type number.
        /// </summary>
        public int GetArticleNumber()
        {
            return 7000 + Device(HwType).HWType;
        }

        public int GetSerialNumber()
        {
            return 100000 + Device(HwType).HWType;
        }

        /// <summary>
        /// The simulated device of that type at DevIndex; throws when there is none.
        /// </summary>
        private HWTypeInfo Device(XL_HWTYPE hwType)
        {
            var hwTypeInfo = new PluginAPIService().GetHWType(hwType.XlHwType);
            if (hwTypeInfo == null || DevIndex != 0)
            {
                throw new InvalidOperationException($"No device of hardware type {hwType.XlHwType} ({hwType}) with index {DevIndex} is connected.");
            }

            return hwTypeInfo;
        }

        private string DeviceFile(XL_HWTYPE hwType)
        {
            return Path.Combine(mDeviceFolder, $"{Device(hwType).HWName}_{DevIndex}.gpb");
        }

        public List<Tuple<XL_DEVICE, bool, bool>> GetAllEthernetDevices() => throw new NotSupportedException();
        public List<Tuple<XL_DEVICE, bool>> GetAllV3CapableDevices() => throw new NotSupportedException();
        public List<Tuple<XL_DEVICE, bool>> GetAllV3DevicesSameType(XL_HWTYPE type) => throw new NotSupportedException();
        public IEnumerable<DeviceInfo> GetConnectedDevices(int hwType, int hwIndex) => throw new NotSupportedException();
        public List<Tuple<uint, uint>> GetHWRevision() => throw new NotSupportedException();
        public List<Tuple<uint, uint>> GetHWRevision(XL_HWTYPE hwType, int serialNumber) => throw new NotSupportedException();
        public ConnectionType GetConnectionInfo() => throw new NotSupportedException();
        public Config ReadGpbConfiguration(int serialNumber) => throw new NotSupportedException();
        public byte[] ReadGpbConfigurationAsBuffer() => throw new NotSupportedException();
        public void WriteGpbConfiguration(byte[] gpbConfiguration) => throw new NotSupportedException();
        public void TwinklePort(int portIndex) => throw new NotSupportedException();
        public void SwitchEthernetVersion(bool switchToV3Version) => throw new NotSupportedException();
        public bool IsDeviceConnected() => throw new NotSupportedException();
        public bool IsDeviceConnected(XL_HWTYPE hwType, int serialNumber = -1) => throw new NotSupportedException();
        public bool SetHwTypeAndIndex(int serialNumber) => throw new NotSupportedException();
        public (uint, uint, uint) GetDriverVersion() => throw new NotSupportedException();
        public void BackUpAllV2Devices() => throw new NotSupportedException();
        public void FactoryReset() => throw new NotSupportedException();
        public void TwinklePorts(XL_DEVICE device) => throw new NotSupportedException();
        public IEnumerable<DeviceInfo> GetAllDevices() => throw new NotSupportedException();
        public List<string> GetBackupVasetContents() => throw new NotSupportedException();
    }
}
