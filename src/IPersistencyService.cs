/*
 * Declares how a hardware configuration model is read from and written to the connected device,
 * archived as a file in a shared folder, and how archived configuration files are listed by full
 * path.
 */
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using System.Collections.Generic;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public interface IPersistencyService
    {
        HardwareConfiguration ReadHardwareConfiguration();
        void WriteHardwareConfiguration(HardwareConfiguration hardwareConfiguration);
        void SaveToPublicFolder(HardwareConfiguration hardwareConfig);
        /// <summary>
        /// Unlike the two CurrentDevice listings, this one is not limited to the selected device.
        /// </summary>
        IEnumerable<string> MostRecentVasetPaths();
        IEnumerable<string> CurrentDeviceRecentXMLConfigs();
        IEnumerable<string> CurrentDeviceRecentVasetConfigs();
    }
        
}
