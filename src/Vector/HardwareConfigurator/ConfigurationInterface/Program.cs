/*
 * Runs the command-line tool. It parses the arguments, shares one XlApiService with the
 * PersistencyService and, when asked, points that service at a named device. Then it performs the
 * requested flash, backup and restore steps. Any exception stops the remaining steps and ends the
 * run with exit code 1, writing the message to standard error.
 */
using System;
using System.Linq;
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.Model;
using Vector.HardwareConfigurator.Plugins;
using Vector.Networkinterfaces.ConfigData.Device;

namespace Vector.HardwareConfigurator.ConfigurationInterface
{
    public static class Program
    {
        /// <summary>
        /// Selects the device, then flashes, backs up and restores in that order. Returns 1 with
        /// the message on standard error when a step fails.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                var commandLine = new Utils.CommandLine(args);
                var xlApiService = new XlApiService();
                var persistencyService = new PersistencyService(new TransformerService(), xlApiService, new PluginAPIService());

                if (commandLine.HasObjectIdentifier)
                {
                    // Set before any step runs so that every step acts on the chosen device;
                    // without an identifier the service keeps its own defaults.
                    xlApiService.HwType = xlApiService.ToHwTypeNum(commandLine.HwName);
                    xlApiService.DevIndex = commandLine.HwIndex;
                }

                if (commandLine.ShouldFlash)
                {
                    // The file's message goes to the device as read, without passing through the
                    // XML model.
                    GpbFileReader.ReadFromFile(commandLine.FlashFile, out Config config);
                    xlApiService.WriteGpbConfiguration(config);
                }

                if (commandLine.ShouldBackup)
                {
                    persistencyService.SaveToPublicFolder(persistencyService.ReadHardwareConfiguration());
                    // Prints the first of the device's recent XML backups, which the save above
                    // has just added.
                    Console.WriteLine(persistencyService.CurrentDeviceRecentXMLConfigs().First());
                }

                if (commandLine.ShouldRestore)
                {
                    // With no XML backup for the device, First throws, and the run returns 1.
                    persistencyService.WriteHardwareConfiguration(Serialization.Deserialize(persistencyService.CurrentDeviceRecentXMLConfigs().First()));
                }

                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
