/*
 * Loads a device Config from a protocol buffer file, reading all bytes into memory before parsing
 * and rejecting input that carries unknown fields.
 */
using System.IO;
using Google.Protobuf;
using Vector.Networkinterfaces.ConfigData.Device;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public class GpbFileReader
    {
        public static void ReadFromFile(string path, out Config deviceConfig)
        {
            deviceConfig = null;
            using FileStream stream = File.OpenRead(path);
            var br = new BinaryReader(stream);
            // Reads the whole file.
            var inputBuffer = br.ReadBytes((int)stream.Length);

            // Static flag shared across calls; clearing it before parsing keeps a value left from
            // an earlier read from being reported for this file.
            UnknownFieldSetExt.HasUnknownFields = false;

            deviceConfig = Config.Parser.ParseFrom(inputBuffer);
            if (UnknownFieldSetExt.HasUnknownFields)
            {
                throw new UnknownFieldException();
            }
        }
    }
}
