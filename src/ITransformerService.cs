/*
 * Declares the conversions between the abstract HardwareConfiguration model and device Config
 * data: one overload yields a Config list for a whole model, the other a single Config for one
 * interface, plus lookup of an Ethernet channel by physical port number.
 */
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.Networkinterfaces.ConfigData.Device;
using System.Collections.Generic;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public interface ITransformerService
    {
        List<Config> TransformToGpbConfigurations(HardwareConfiguration hardwareConfiguration);
        Config TransformToGpbConfigurations(HardwareConfiguration hardwareConfiguration, VectorInterfaceConfiguration vectorInterfaceConfiguration);
        HardwareConfiguration TransformToAbstractConfiguration(Config gpbDeviceConfiguration, XL_HWTYPE hwType);
        EthChannel GetOrCreateEthChannel(VectorInterfaceConfiguration interfaceConfiguration, uint physicalPortNumber);
    }
}
