using System.IO;
using Google.Protobuf;
using Vector.Networkinterfaces.ConfigData.Device;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public class GpbFileWriter
    {
        public static void WriteToFile(string path, Config config)
        {
            // FileMode.Create truncates an existing file. The stream is closed even when
            // serialization or the write throws.
            using FileStream stream = File.Open(path, FileMode.Create);
            var bw = new BinaryWriter(stream);
            bw.Write(config.ToByteArray());
        }
    }
}
