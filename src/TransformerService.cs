/*
 * Forwards every ITransformerService call to one of two transformer instances it owns.
 * Model-to-Config conversions go to AbstractToGpbTransformer. Config-to-model conversion and
 * Ethernet channel lookup go to GpbToAbstractTransformer.
 */
using System.Collections.Generic;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.Networkinterfaces.ConfigData.Device;
using Config = Vector.Networkinterfaces.ConfigData.Device.Config;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public class TransformerService : ITransformerService
    {
        /// <summary>
        /// Both transformers are created once per service and reused for every call, so any state
        /// they keep lasts as long as this service.
        /// </summary>
        private readonly AbstractToGpbTransformer mAbstractToGpbTransformer = new AbstractToGpbTransformer();
        private readonly GpbToAbstractTransformer mGpbToAbstractTransformer = new GpbToAbstractTransformer();

        public EthChannel GetOrCreateEthChannel(VectorInterfaceConfiguration interfaceConfiguration, uint physicalPortNumber)
        {
            return mGpbToAbstractTransformer.GetOrCreateEthChannel(interfaceConfiguration, physicalPortNumber);
        }

        public HardwareConfiguration TransformToAbstractConfiguration(Config gpbDeviceConfiguration, XL_HWTYPE hwType)
        {
            return mGpbToAbstractTransformer.TransformToAbstractConfiguration(gpbDeviceConfiguration, hwType);
        }

        /// <summary>
        /// PersistencyService refuses to write unless this list has exactly one entry.
        /// </summary>
        public List<Config> TransformToGpbConfigurations(HardwareConfiguration hardwareConfiguration)
        {
            return mAbstractToGpbTransformer.TransformToGpbConfigurations(hardwareConfiguration);
        }

        public Config TransformToGpbConfigurations(HardwareConfiguration hardwareConfiguration, VectorInterfaceConfiguration vectorInterfaceConfiguration)
        {
            return mAbstractToGpbTransformer.TransformToGpbConfigurations(hardwareConfiguration, vectorInterfaceConfiguration);
        }
    }
}
