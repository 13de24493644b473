/*
 * Moves hardware configurations between the model and the device, and archives them as timestamped
 * XML files in a shared public folder. Writing checks the model's hardware type against the
 * target, converts the model to exactly one Config through ITransformerService, archives it, then
 * hands it to IXlApiService. Reading runs the other way and stamps the device's serial and article
 * numbers onto the model. Saving names its folder from the interface type name and
 * CompleteSerialNumber. The per-device listings build their folder from the current device's
 * HwType text and zero-padded article and serial numbers. The cross-device listings scan every
 * supported hardware type folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.Model;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.HardwareConfigurator.Plugins;
using Vector.Networkinterfaces.ConfigData.Device;
using XlDeviceAccess.Contracts;
using System.Text.RegularExpressions;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public class PersistencyService : IPersistencyService
    {
        private readonly ITransformerService mTransformerService;
        private readonly IXlApiService mXlApiService;
        private readonly IPluginApiService mPluginApiService;

        /// <summary>
        /// Produces names made only of digits, dashes and an underscore, which is the shape the two
        /// patterns below look for.
        /// </summary>
        private const string CONFIG_FILE_FORMAT = "yyyy-MM-dd_HH-mm-ss";
        /// <summary>
        /// Falls back to CommonApplicationData when the common documents folder does not exist. The
        /// trailing backslash makes this a folder path.
        /// </summary>
        private readonly string mPublicConfigurationPath = Path.Combine((Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)) ? Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)), @"Vector\Hardware Configuration\");
        /// <summary>
        /// The patterns are not anchored, so a matching run anywhere in the tested string counts.
        /// RemoveOldConfigurations tests them against full paths, the listings against bare names.
        /// </summary>
        private readonly Regex mConfigFilePatternV2 = new Regex(@"\d{4}-\d+-\d+_\d+-\d+-\d+\.vaset");
        private readonly Regex mConfigFilePatternV3 = new Regex(@"\d{4}-\d+-\d+_\d+-\d+-\d+\.xml");

        /// <summary>
        /// Each access queries the API service again. d6 pads to at least six digits, so article
        /// 1234 and serial 56 give the folder "001234-000056" under the HwType display name.
        /// </summary>
        private string DevicePath => Path.Combine(mPublicConfigurationPath, mXlApiService.HwType.ToString(), $"{this.mXlApiService.GetArticleNumber():d6}-{this.mXlApiService.GetSerialNumber():d6}");
        private string DevicePathV2 => Path.Combine(DevicePath, "v2");
        private string DevicePathV3 => Path.Combine(DevicePath, "v3");

        public PersistencyService(ITransformerService transformerService, IXlApiService xlApiService, IPluginApiService pluginApiService)
        {
            mTransformerService = transformerService;
            mXlApiService = xlApiService;
            mPluginApiService = pluginApiService;
        }

        public void WriteHardwareConfiguration(HardwareConfiguration hardwareConfiguration)
        {
            WriteHardwareConfiguration(hardwareConfiguration, mXlApiService.HwType);
        }

        public void WriteHardwareConfiguration(HardwareConfiguration hardwareConfiguration, XL_HWTYPE hwType)
        {
            // The model's first interface configuration decides its hardware type, through its
            // runtime type name. First throws if the model has no interface configurations.
            var configHwType = mXlApiService.ToHwTypeNum(hardwareConfiguration.VectorInterfaceConfigurations.First().GetType().Name);
            if (hwType != configHwType)
            {
                throw new Exception($"Cannot write a {configHwType} configuration to a {hwType} device.");
            }

            var gpbConfigurations = mTransformerService.TransformToGpbConfigurations(hardwareConfiguration);
            // Only a model that converts to a single Config can be written, since one device
            // receives it.
            if (gpbConfigurations.Count != 1)
            {
                throw new Exception($"Cannot write multiple device configurations from one xml file.");
            }

            // Archiving happens before the device write, and its failures are only shown to the
            // user. A file can therefore be archived even when the following device write throws.
            try
            {
                SaveToPublicFolder(hardwareConfiguration);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error ", MessageBoxButton.OK);
            }

            mXlApiService.WriteGpbConfiguration(gpbConfigurations.First(), hwType);
        }

        public HardwareConfiguration ReadHardwareConfiguration()
        {
            // Reads from whichever device the API service currently has selected and converts
            // using that device's HwType.
            var hardwareConfiguration = mTransformerService.TransformToAbstractConfiguration(mXlApiService.ReadGpbConfiguration(), mXlApiService.HwType);
            // Device identity is taken from the API service rather than from the Config data.
            hardwareConfiguration.VectorInterfaceConfigurations.First().SerialNumber = mXlApiService.GetSerialNumber();
            hardwareConfiguration.VectorInterfaceConfigurations.First().ArticleNumber = mXlApiService.GetArticleNumber();
            return hardwareConfiguration;
        }

        /// <summary>
        /// Keeps the five most recently written XML files matching the timestamp pattern and
        /// deletes the rest. With seven such files, the two oldest are removed. Other files in the
        /// folder are left alone.
        /// </summary>
        private void RemoveOldConfigurations(string directoryPath)
        {
            var all = Directory
                .EnumerateFiles(directoryPath)
                .Where(f => mConfigFilePatternV3.IsMatch(f))
                .OrderByDescending(File.GetLastWriteTime);
            var toDelete = all.Skip(5);
            foreach (var fileName in toDelete)
            {
                File.Delete(fileName);
            }
        }

        public void SaveToPublicFolder(HardwareConfiguration hardwareConfig)
        {
            string originalTitle = hardwareConfig.Title;

            string serialNumber = hardwareConfig.VectorInterfaceConfigurations.First().CompleteSerialNumber;

            // Layout is public folder / interface type name / CompleteSerialNumber / v3.
            var serializationFolderPath = Path.Combine(mPublicConfigurationPath, hardwareConfig.VectorInterfaceConfigurations.First().GetType().Name, serialNumber, "v3");
            Directory.CreateDirectory(serializationFolderPath);

            var serializationTargetFile = Path.Combine(serializationFolderPath, GenerateFileName());
            // The caller's model gets its own title back, even when serialization throws.
            hardwareConfig.Title = $"Configured on {DateTime.Now:f}";
            try
            {
                Serialization.Serialize(hardwareConfig, serializationTargetFile);
            }
            finally
            {
                hardwareConfig.Title = originalTitle;
            }

            // Pruning runs after the new file is written, so the new file counts among the five
            // that are kept.
            RemoveOldConfigurations(serializationFolderPath);
        }

        public IEnumerable<string> MostRecentVasetPaths()
        {
            // Creating the root first keeps the enumeration below from failing on a fresh machine.
            Directory.CreateDirectory(mPublicConfigurationPath);

            // First level: only hardware type folders whose name the plugin service lists as
            // supported.
            var allExceptIsXL = Directory.EnumerateDirectories(this.mPublicConfigurationPath)
                .Where(f => mPluginApiService.GetSupportedHWType().Contains(new DirectoryInfo(f).Name));

            // Second level: one folder per device. Only devices that have a v2 subfolder continue.
            var lowestLevelDirectories = allExceptIsXL
                .SelectMany(Directory.EnumerateDirectories)
                .Select(f => Path.Combine(f, "v2/"))
                .Where(Directory.Exists);

            // Yields at most one path per device: its newest .vaset, by last write time. Devices
            // with no .vaset are dropped. The whole query is deferred, so the folders are read
            // when the caller enumerates the result.
            var mostRecentVasetConfigs = lowestLevelDirectories
                .Select(specificInterfaceDirectory => Directory
                    .EnumerateFiles(specificInterfaceDirectory)
                        .Where(file => file.EndsWith(@".vaset"))
                        .OrderByDescending(File.GetLastWriteTime)
                        .FirstOrDefault())
                .Where(p => !string.IsNullOrEmpty(p));

            return mostRecentVasetConfigs;
        }

        /// <summary>
        /// Same folder walk as MostRecentVasetPaths, but it takes each device's newest file ending
        /// in "converted.xml" from v3 and orders those across devices, newest first.
        /// </summary>
        private IEnumerable<string> MostRecentConfigs()
        {
            Directory.CreateDirectory(mPublicConfigurationPath);

            var mostRecentlyWrittenConfigs = Directory.EnumerateDirectories(this.mPublicConfigurationPath)
                .Where(f => mPluginApiService.GetSupportedHWType().Contains(new DirectoryInfo(f).Name))
                .SelectMany(Directory.EnumerateDirectories)
                .Select(specificInterfaceDirectory => Directory
                                .EnumerateFiles(Path.Combine(specificInterfaceDirectory, "v3/"))
                                .Where(file => file.EndsWith(@"converted.xml"))
                                .OrderByDescending(File.GetLastWriteTime)
                                .FirstOrDefault())
                .Where(file => !string.IsNullOrEmpty(file))
                .OrderByDescending(File.GetLastWriteTime);

            return mostRecentlyWrittenConfigs;
        }

        /// <summary>
        /// The folder is created before listing, so a device with no archive yields an empty
        /// sequence. GetFiles reads the folder now, but filtering and ordering run when the result
        /// is enumerated.
        /// </summary>
        public IEnumerable<string> CurrentDeviceRecentVasetConfigs()
        {
            var serializationFolderPath = DevicePathV2;
            Directory.CreateDirectory(serializationFolderPath);
            var files = new DirectoryInfo(serializationFolderPath).GetFiles()
                                                            .Where(f => mConfigFilePatternV2.IsMatch(f.Name))
                                                            .OrderByDescending(file => file.LastWriteTime)
                                                            .Select(f => f.FullName);
            return files;
        }

        /// <summary>
        /// Same as the v2 listing, for the v3 folder that the XML timestamp pattern applies to.
        /// </summary>
        public IEnumerable<string> CurrentDeviceRecentXMLConfigs()
        {
            var serializationFolderPath = DevicePathV3;
            Directory.CreateDirectory(serializationFolderPath);
            var files = new DirectoryInfo(serializationFolderPath).GetFiles()
                                                            .Where(f => mConfigFilePatternV3.IsMatch(f.Name))
                                                            .OrderByDescending(file => file.LastWriteTime)
                                                            .Select(f => f.FullName);
            return files;
        }

        /// <summary>
        /// Uses local time with one-second resolution, so two saves within the same second target
        /// the same file name.
        /// </summary>
        private string GenerateFileName() => DateTime.Now.ToString(CONFIG_FILE_FORMAT) + ".xml";
    }
}
