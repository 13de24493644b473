using System;
using System.IO;
using System.Linq;
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.Model;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.HardwareConfigurator.Plugins;
using Xunit;

namespace Vector.HardwareConfigurator.Tests
{
    [Collection("SharedFolders")]
    public sealed class PersistencyServiceTests : IDisposable
    {
        private readonly SharedFolders mSharedFolders = new SharedFolders();
        private readonly TransformerService mTransformer = new TransformerService();
        private readonly XlApiService mXlApiService = new XlApiService();
        private readonly PersistencyService mPersistencyService;

        public PersistencyServiceTests()
        {
            mPersistencyService = new PersistencyService(mTransformer, mXlApiService, new PluginAPIService());
        }

        public void Dispose()
        {
            mSharedFolders.Dispose();
        }

        /// <summary>
        /// Builds BACKUP_ROOT/EthInterfaceA/article-serial/version, with both numbers zero-padded
        /// to six digits, for example 007201-100201.
        /// </summary>
        private string DeviceFolder(string version) => Path.Combine(SharedFolders.BACKUP_ROOT, "EthInterfaceA", $"{mXlApiService.GetArticleNumber():d6}-{mXlApiService.GetSerialNumber():d6}", version);

        /// <summary>
        /// Makes an empty file with a chosen last-write time, so ordering by time does not depend
        /// on the order in which files were created.
        /// </summary>
        private static void Plant(string path, DateTime writeTime)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Empty);
            File.SetLastWriteTime(path, writeTime);
        }

        [Fact]
        public void ReadingTheDeviceGivesItsModelWithItsNumbers()
        {
            // Writes the message straight to the simulated device so that the read below has known
            // content.
            mXlApiService.WriteGpbConfiguration(mTransformer.TransformToGpbConfigurations(TestModels.TwoPorts(new EthInterfaceA(), "Read")).Single());

            var model = mPersistencyService.ReadHardwareConfiguration();

            Assert.Equal("Read", model.AbstractEthernetConfigurations.Single().NetworkName);
            var device = Assert.IsType<EthInterfaceA>(model.VectorInterfaceConfigurations.Single());
            Assert.Equal((7201, 100201), (device.ArticleNumber, device.SerialNumber));
        }

        [Fact]
        public void WritingTheDeviceBacksTheModelUpAndWritesItsMessage()
        {
            var device = new EthInterfaceA { ArticleNumber = mXlApiService.GetArticleNumber(), SerialNumber = mXlApiService.GetSerialNumber() };
            var model = TestModels.TwoPorts(device, "Written");

            mPersistencyService.WriteHardwareConfiguration(model);

            // The device must hold exactly the message the transformer makes from the model, and
            // the first recent XML backup must be this model.
            Assert.Equal(mTransformer.TransformToGpbConfigurations(model).Single(), mXlApiService.ReadGpbConfiguration());
            var backup = Serialization.Deserialize(mPersistencyService.CurrentDeviceRecentXMLConfigs().First());
            Assert.Equal("Written", backup.AbstractEthernetConfigurations.Single().NetworkName);
        }

        [Fact]
        public void AModelOfAnotherHardwareTypeIsRefusedAndAFailedBackupDoesNotStopTheWrite()
        {
            var before = mXlApiService.ReadGpbConfiguration();
            // Assert.Throws requires exactly Exception, not a subclass of it.
            var error = Assert.Throws<Exception>(() => mPersistencyService.WriteHardwareConfiguration(TestModels.TwoPorts(new EthInterfaceB())));
            Assert.Equal("Cannot write a EthInterfaceB configuration to a EthInterfaceA device.", error.Message);
            // A refused write must leave the device's message unchanged.
            Assert.Equal(before, mXlApiService.ReadGpbConfiguration());

            // The model's serial numbers name a backup folder whose path a file takes.
            var model = TestModels.TwoPorts(new EthInterfaceA());
            // A new EthInterfaceA has both numbers zero, which gives 000000-000000.
            Plant(Path.Combine(SharedFolders.BACKUP_ROOT, "EthInterfaceA", "000000-000000"), DateTime.Now);
            var shown = new StringWriter();
            var standardError = Console.Error;
            // Standard error is captured so that the backup failure can be checked; finally
            // restores it even if the write throws.
            Console.SetError(shown);
            try
            {
                mPersistencyService.WriteHardwareConfiguration(model);
            }
            finally
            {
                Console.SetError(standardError);
            }

            // The failed backup must be reported on standard error, and the device must still
            // receive the model's message.
            Assert.StartsWith("Error", shown.ToString());
            Assert.Equal(mTransformer.TransformToGpbConfigurations(model).Single(), mXlApiService.ReadGpbConfiguration());
        }

        [Fact]
        public void SavingKeepsTheFiveNewestBackups()
        {
            // Six backups for days 1 to 6, each with a matching write time.
            for (int day = 1; day <= 6; day++)
            {
                Plant(Path.Combine(DeviceFolder("v3"), $"2020-01-0{day}_00-00-00.xml"), new DateTime(2020, 1, day));
            }
            var other = Path.Combine(DeviceFolder("v3"), "notes.txt");
            // A non-XML file older than every backup must survive pruning.
            Plant(other, new DateTime(2019, 1, 1));

            mPersistencyService.SaveToPublicFolder(mPersistencyService.ReadHardwareConfiguration());

            var backups = mPersistencyService.CurrentDeviceRecentXMLConfigs().Select(Path.GetFileName).ToList();
            // Saving adds a seventh file, and keeping five leaves the new one plus days 6 down to
            // 3, so days 1 and 2 are deleted.
            Assert.Equal(5, backups.Count);
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), backups[0]);
            Assert.Equal(new[] { "2020-01-06_00-00-00.xml", "2020-01-05_00-00-00.xml", "2020-01-04_00-00-00.xml", "2020-01-03_00-00-00.xml" }, backups.Skip(1));
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void VasetBackupsAreListedNewestFirstAndPerDevice()
        {
            var older = Path.Combine(DeviceFolder("v2"), "2024-01-01_00-00-00.vaset");
            var newer = Path.Combine(DeviceFolder("v2"), "2024-02-01_00-00-00.vaset");
            Plant(older, new DateTime(2024, 1, 1));
            Plant(newer, new DateTime(2024, 2, 1));
            Plant(Path.Combine(DeviceFolder("v2"), "readme.txt"), new DateTime(2024, 3, 1));
            // A backup under a hardware type that the plugin table lacks, and it is the newest
            // .vaset file.
            var unknownType = Path.Combine(SharedFolders.BACKUP_ROOT, "UnknownType", "000001-000001", "v2", "2024-03-01_00-00-00.vaset");
            Plant(unknownType, new DateTime(2024, 3, 1));

            // Only the current device's .vaset files, newest first; readme.txt is left out even
            // though it is newer.
            Assert.Equal(new[] { newer, older }, mPersistencyService.CurrentDeviceRecentVasetConfigs());
            // Expected to give the newest .vaset per device, so the older file and the unknown
            // type's file are both absent.
            var mostRecent = mPersistencyService.MostRecentVasetPaths().ToList();
            Assert.Contains(newer, mostRecent);
            Assert.DoesNotContain(older, mostRecent);
            Assert.DoesNotContain(unknownType, mostRecent);
        }
    }
}
