/*
 * Runs the command-line program end to end against a simulated device and checks what the device
 * holds afterwards. Each test gets its own temp files, holding encoded device messages built from
 * TestModels.TwoPorts with the network names First and Second. It also gets a SharedFolders
 * instance that empties the backup and device folders for the test and restores them on Dispose.
 * Run calls Program.Main with the console redirected, and NetworkOnDevice reads the device back to
 * see which network it now carries.
 */
using System;
using System.IO;
using System.Linq;
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.ConfigurationInterface;
using Vector.HardwareConfigurator.Model;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Xunit;

namespace Vector.HardwareConfigurator.Tests
{
    /// <summary>
    /// Joins the SharedFolders collection, which has parallelization disabled, so these tests do
    /// not run alongside other tests while the shared folders are emptied and restored.
    /// </summary>
    [Collection("SharedFolders")]
    public sealed class ProgramTests : IDisposable
    {
        /// <summary>
        /// Arguments that select hardware index 0 of the EthInterfaceB device; every run below
        /// starts with them except the unknown-device case.
        /// </summary>
        private static readonly string[] SELECT_DEVICE = { "-vobjectidentifier", "/device:EthInterfaceB/hwIndex:0" };

        /// <summary>
        /// Declared before the two file fields, so its snapshot and emptying of the folders happen
        /// first; field initializers run in order, and xUnit builds a new instance for each test.
        /// </summary>
        private readonly SharedFolders mSharedFolders = new SharedFolders();
        private readonly string mFirst = DeviceFormatFile("First");
        private readonly string mSecond = DeviceFormatFile("Second");

        /// <summary>
        /// Deletes the temp files before the folders are given back their earlier contents.
        /// </summary>
        public void Dispose()
        {
            File.Delete(mFirst);
            File.Delete(mSecond);
            mSharedFolders.Dispose();
        }

        /// <summary>
        /// Encodes the single device message produced for a two-port EthInterfaceB model into a new
        /// temp file and returns its path.
        /// </summary>
        private static string DeviceFormatFile(string networkName)
        {
            var path = Path.GetTempFileName();
            GpbFileWriter.WriteToFile(path, new TransformerService().TransformToGpbConfigurations(TestModels.TwoPorts(new EthInterfaceB(), networkName)).Single());
            return path;
        }

        /// <summary>
        /// Returns Main's exit code and its trimmed standard output; error output is discarded, and
        /// the finally block puts the real console writers back even when Main throws.
        /// </summary>
        private static (int, string) Run(params string[] args)
        {
            var output = new StringWriter();
            var (standardOutput, standardError) = (Console.Out, Console.Error);
            Console.SetOut(output);
            Console.SetError(TextWriter.Null);
            try
            {
                return (Program.Main(args), output.ToString().Trim());
            }
            finally
            {
                Console.SetOut(standardOutput);
                Console.SetError(standardError);
            }
        }

        /// <summary>
        /// Reads the configuration from the device with hardware type 202 and returns its network's
        /// name; Single throws if there is not exactly one network.
        /// </summary>
        private static string NetworkOnDevice()
        {
            return new XlApiService { HwType = new XL_HWTYPE(202) }.ReadGpbConfiguration().Network.Network.Single().Name;
        }

        [Fact]
        public void FlashBackUpAndRestoreTheSelectedDevice()
        {
            // With -backup the program prints the backup file's path, so the captured output is
            // used as that path.
            var (exitCode, backupPath) = Run(SELECT_DEVICE.Concat(new[] { "-flash", mFirst, "-backup" }).ToArray());

            Assert.Equal(0, exitCode);
            Assert.Equal("First", Serialization.Deserialize(backupPath).AbstractEthernetConfigurations.Single().NetworkName);

            // After this run with -restore the device must hold First, the network the backup
            // saved, not Second.
            Assert.Equal(0, Run(SELECT_DEVICE.Concat(new[] { "-flash", mSecond, "-restore" }).ToArray()).Item1);
            Assert.Equal("First", NetworkOnDevice());
        }

        [Fact]
        public void AMissingFileOrAnUnknownDeviceEndsTheRunAndLeavesTheDevice()
        {
            // Puts First on the device; this run's result is not checked.
            Run(SELECT_DEVICE.Concat(new[] { "-flash", mFirst }).ToArray());

            Assert.NotEqual(0, Run(SELECT_DEVICE.Concat(new[] { "-flash", mFirst + ".missing" }).ToArray()).Item1);
            Assert.NotEqual(0, Run("-vobjectidentifier", "/device:NoSuchDevice/hwIndex:0", "-flash", mSecond).Item1);
            // Neither failed run may have changed what the device holds.
            Assert.Equal("First", NetworkOnDevice());
        }
    }
}
