/*
 * Declares the device access layer: a device is selected through the settable HwType and DevIndex,
 * devices can be enumerated, Config data is read and written as objects or as raw byte buffers,
 * and device actions such as port twinkling, Ethernet version switching, backup and factory reset
 * are run.
 */
using System;
using System.Collections.Generic;
using Vector.Networkinterfaces.ConfigData.Device;
using XlDeviceAccess.Contracts;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{

    public interface IXlApiService
    {
        /// <summary>
        /// PersistencyService reads this, together with GetArticleNumber and GetSerialNumber, to
        /// build the current device's archive folder and to check a model's hardware type before
        /// writing. These values must therefore describe the intended device before those calls.
        /// </summary>
        XL_HWTYPE HwType { get; set; }
        int? DevIndex { get; set; }
        List<Tuple<XL_DEVICE, bool, bool>> GetAllEthernetDevices();
        List<Tuple<XL_DEVICE, bool>> GetAllV3CapableDevices();
        List<Tuple<XL_DEVICE, bool>> GetAllV3DevicesSameType(XL_HWTYPE type);
        IEnumerable<DeviceInfo> GetConnectedDevices(int hwType, int hwIndex);
        XL_HWTYPE ToHwTypeNum(string value);
        List<Tuple<uint, uint>> GetHWRevision();
        List<Tuple<uint, uint>> GetHWRevision(XL_HWTYPE hwType, int serialNumber);
        ConnectionType GetConnectionInfo();
        Config ReadGpbConfiguration();
        Config ReadGpbConfiguration(int serialNumber);
        byte[] ReadGpbConfigurationAsBuffer();
        void WriteGpbConfiguration(Config gpbConfiguration);
        /// <summary>
        /// PersistencyService.WriteHardwareConfiguration calls this overload only after confirming
        /// that the model's hardware type equals hwType.
        /// </summary>
        void WriteGpbConfiguration(Config gpbConfiguration, XL_HWTYPE hwType);
        void WriteGpbConfiguration(byte[] gpbConfiguration);
        void TwinklePort(int portIndex);
        void SwitchEthernetVersion(bool switchToV3Version);
        bool IsDeviceConnected();
        bool IsDeviceConnected(XL_HWTYPE hwType, int serialNumber = -1);
        int GetArticleNumber();
        int GetSerialNumber();
        bool SetHwTypeAndIndex(int serialNumber);
        (uint, uint, uint) GetDriverVersion();
        void BackUpAllV2Devices();
        void FactoryReset();
        void TwinklePorts(XL_DEVICE device);
        IEnumerable<DeviceInfo> GetAllDevices();
        List<string> GetBackupVasetContents();
    }
}
