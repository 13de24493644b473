/*
 * Holds the configuration format version the application understands, plus an exception whose
 * message reports a device configuration version as newer than that one and which keeps the
 * device's version number.
 */
using System;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public class GpbVersion
    {
        public const uint AppGpbVersion = 1;

        public class GpbVersionException : Exception
        {
            public uint ConfigGpbVersion { get; }

            public GpbVersionException(uint configGpbVersion)
                : base(string.Format("Version mismatch: Configuration version {0} on the connected device is newer than application version {1}.", configGpbVersion, AppGpbVersion))
            {
                ConfigGpbVersion = configGpbVersion;
            }
        }
    }
}
