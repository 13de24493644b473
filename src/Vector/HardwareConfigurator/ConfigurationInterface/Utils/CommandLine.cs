/*
 * Turns a process argument array into typed settings. The constructor stores the array and runs
 * each Check method once. Each Check method finds its option by a case-insensitive match on a
 * whole token and reads the one or two tokens after it. The Should and Has flags that call
 * IndexOfOption search the stored array again on every read. Options may appear in any order, and
 * only the first occurrence of each is used. A missing value leaves the matching string property
 * null, while a malformed USB number or IPv4 address makes the constructor throw.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Vector.HardwareConfigurator.ConfigurationInterface.Utils
{
    public class CommandLine
    {
        private const string CALLER_ARGUMENT = "-caller";
        private const string FLASH_ARGUMENT = "-flash";
        private const string MIGRATION_WIZARD_ARGUMENT = "-migrationWizard";
        private const string OBJECT_IDENTIFIER_ARGUMENT = "-vobjectidentifier";
        private const string OPEN_DEVICE_BY_FILE_ARGUMENT = "-openDeviceByFile";
        private const string BACKEND_SERVER_ARGUMENT = "-backendServer";
        /// <summary>
        /// Public, unlike the other option names, so that other code can refer to this option by
        /// its exact spelling.
        /// </summary>
        public const string COPY_PLUGIN_ARGUMENT = "-copyRemotePlugin";
        private const string BACKUP_ARGUMENT = "-backup";
        private const string RESTORE_ARGUMENT = "-restore";
        private const string MIGRATE_ARGUMENT = "-migrate";
        private const string USB_REMOTE_ARGUMENT = "-usbRemoteTypeAndIndex";
        private const string IPV4_REMOTE_ARGUMENT = "-ipv4RemoteAddress";

        private readonly string[] mArgs;

        public string Caller { get; private set; }

        public int HwIndex { get; private set; }

        /// <summary>
        /// Starts as an empty string rather than null, so it stays empty when the object identifier
        /// is absent or does not match.
        /// </summary>
        public string HwName { get; private set; } = string.Empty;

        public string OpenDeviceByFilePath { get; private set; }

        public string FlashFile { get; private set; }

        public string VasetFile { get; private set; }

        public string MigrationTargetPath { get;  private set; }

        public string VectorToolXml { get; private set; }

        public int USBHwType { get; private set; }

        public int USBHwIndex { get; private set; }

        public IPAddress Ipv4Address { get; private set; }

        public bool ShouldOpenDeviceByFile => !string.IsNullOrEmpty(OpenDeviceByFilePath);

        public bool ShouldFlash => !string.IsNullOrEmpty(FlashFile);

        /// <summary>
        /// Both values must be present, so "-migrate a.vaset" with nothing after it is not a
        /// migration request.
        /// </summary>
        public bool ShouldDoMigration => !string.IsNullOrEmpty(VasetFile) && !string.IsNullOrEmpty(MigrationTargetPath);

        public bool ShouldDoMigrationWizard { get; private set; }

        public bool ShouldStartBackendServer => (IndexOfOption(BACKEND_SERVER_ARGUMENT) != -1);

        public bool ShouldBackup => (IndexOfOption(BACKUP_ARGUMENT) != -1);

        public bool ShouldRestore => (IndexOfOption(RESTORE_ARGUMENT) != -1);

        public bool ShouldUSBRemote => (IndexOfOption(USB_REMOTE_ARGUMENT) != -1);

        public bool ShouldIPv4Remote => (IndexOfOption(IPV4_REMOTE_ARGUMENT) != -1);

        public bool ShouldRemote => ShouldUSBRemote || ShouldIPv4Remote;

        public bool ShouldCopyRemotePlugin => (IndexOfOption(COPY_PLUGIN_ARGUMENT) != -1);

        public bool HasObjectIdentifier => (IndexOfOption(OBJECT_IDENTIFIER_ARGUMENT) != -1);

        public CommandLine(string[] args)
        {
            // The array is kept after parsing because the flag properties search it lazily.
            mArgs = args;
            Parse();
        }

        private string GetNextArgument(int idx)
        {
            // Guards the last position: with three arguments, idx 2 has no successor and yields
            // null.
            if (mArgs.Count() > (idx + 1))
            {
                return mArgs[idx + 1];
            }

            return null;
        }

        private int IndexOfOption(string option)
        {
            // Pairs each token with its position and returns the index of the first token equal to
            // the option, ignoring case. For example, "-FLASH" matches "-flash". The result is -1
            // when nothing matches.
            return mArgs.Select((v, i) => new { Index = i, Value = v }).FirstOrDefault(y => string.Compare(option, y.Value, StringComparison.OrdinalIgnoreCase) == 0)?.Index ?? -1;
        }

        private void Parse()
        {
            CheckCaller();
            CheckHwIdentifier();
            CheckFlash();
            CheckMigrate();
            CheckMigrationWizard();
            CheckOpenDeviceByFile();
            // USB parsing runs before the IPv4 check, so a bad USB value throws before the address
            // is read.
            CheckUSBRemote();
            CheckIPv4Remote();
        }

        private void CheckCaller()
        {
            // Without "-caller" Caller stays null.
            int idxOfOption = IndexOfOption(CALLER_ARGUMENT);
            if (idxOfOption != -1)
            {
                Caller = GetNextArgument(idxOfOption);
            }
        }

        private void CheckHwIdentifier()
        {
            int idxOfOption = IndexOfOption(OBJECT_IDENTIFIER_ARGUMENT);
            if (idxOfOption != -1)
            {
                string arg = GetNextArgument(idxOfOption);
                // Expects exactly "/device:NAME/hwIndex:N", with N of one to five digits. The
                // index fits in an int, so int.Parse cannot overflow. A value that does not match,
                // or none at all, leaves HwName empty and HwIndex 0.
                MatchCollection matches = Regex.Matches(arg ?? string.Empty, @"^/device:(\w+)/hwIndex:(\d{1,5})$", RegexOptions.IgnoreCase);
                if (matches.Count == 1)
                {
                    foreach (System.Text.RegularExpressions.Match match in matches)
                    {
                        if (match.Groups.Count == 3)
                        {
                            HwName = match.Groups[1].Value;
                            HwIndex = int.Parse(match.Groups[2].Value);
                        }
                    }                    
                }
            }
        }

        private void CheckOpenDeviceByFile()
        {
            int idxOfOption = IndexOfOption(OPEN_DEVICE_BY_FILE_ARGUMENT);
            if (idxOfOption != -1)
            {
                OpenDeviceByFilePath = GetNextArgument(idxOfOption);
            }
        }

        private void CheckFlash()
        {
            int idxOfOption = IndexOfOption(FLASH_ARGUMENT);
            if (idxOfOption != -1)
            {
                FlashFile = GetNextArgument(idxOfOption);
            }
        }

        private void CheckMigrate()
        {
            int idxOfOption = IndexOfOption(MIGRATE_ARGUMENT);
            if (idxOfOption != -1)
            {
                
                VasetFile = GetNextArgument(idxOfOption);

                // The target path is read only when a source file follows the option. For example,
                // "-migrate a.vaset C:\out" yields VasetFile "a.vaset" and MigrationTargetPath
                // "C:\out".
                if (VasetFile != null)
                {
                    MigrationTargetPath = GetNextArgument(idxOfOption + 1);
                }
            }
        }

        private void CheckMigrationWizard()
        {
            int idxOfOption = IndexOfOption(MIGRATION_WIZARD_ARGUMENT);
            if (idxOfOption != -1)
            {
                VectorToolXml = GetNextArgument(idxOfOption);
                // Set whenever the option is present, even if no XML path follows and
                // VectorToolXml stays null.
                ShouldDoMigrationWizard = true;
            }
        }

        private void CheckUSBRemote()
        {
            int idxOfOption = IndexOfOption(USB_REMOTE_ARGUMENT);
            if (idxOfOption != -1)
            {
                // Reads two consecutive tokens. For example, "-usbRemoteTypeAndIndex 57 2" gives
                // type 57 and index 2. A missing token reaches int.Parse as null and throws
                // ArgumentNullException, and a non-numeric token throws FormatException.
                USBHwType = int.Parse(GetNextArgument(idxOfOption));
                USBHwIndex = int.Parse(GetNextArgument(idxOfOption + 1));
            }
        }

        private void CheckIPv4Remote()
        {
            int idxOfOption = IndexOfOption(IPV4_REMOTE_ARGUMENT);
            if (idxOfOption != -1)
            {
                // IPAddress.Parse throws FormatException for text that is not a valid address and
                // ArgumentNullException when no value follows the option.
                Ipv4Address = IPAddress.Parse(GetNextArgument(idxOfOption));
            }
        }
    }
}
