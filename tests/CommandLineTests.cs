/*
 * Checks how CommandLine parses arguments. The cases are an object identifier that names device
 * and index, an option that takes two values, and an option whose value is the wrong kind,
 * rejected with FormatException.
 */
using System;
using Vector.HardwareConfigurator.ConfigurationInterface.Utils;
using Xunit;

namespace Vector.HardwareConfigurator.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void ObjectIdentifierNamesTheDevice()
        {
            // The identifier value packs the device name and hardware index as
            // /device:NAME/hwIndex:N, alongside a separate flag.
            var commandLine = new CommandLine(new[] { "-vobjectidentifier", "/device:EthInterfaceB/hwIndex:3", "-backup" });

            Assert.True(commandLine.HasObjectIdentifier);
            Assert.Equal(("EthInterfaceB", 3), (commandLine.HwName, commandLine.HwIndex));
            Assert.True(commandLine.ShouldBackup);
            Assert.False(commandLine.ShouldRestore);
        }

        [Fact]
        public void MigrateTakesTwoValues()
        {
            var commandLine = new CommandLine(new[] { "-migrate", "old.vaset", "target" });

            Assert.Equal(("old.vaset", "target"), (commandLine.VasetFile, commandLine.MigrationTargetPath));
            Assert.True(commandLine.ShouldDoMigration);
        }

        [Fact]
        public void UsbRemoteWithAWordForTheTypeThrows()
        {
            // The option's type value must be numeric, so the word usb makes the constructor
            // throw.
            Assert.Throws<FormatException>(() => new CommandLine(new[] { "-usbRemoteTypeAndIndex", "usb", "0" }));
        }
    }
}
