/*
 * Checks the binary file format. A written Config must read back as an equal message, even while
 * another handle has the file open. A file whose header carries a field the schema lacks must be
 * refused with UnknownFieldException. Each test works in a temporary file that is deleted in
 * finally.
 */
using System.IO;
using System.Linq;
using Google.Protobuf;
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.Networkinterfaces.ConfigData.Device;
using Xunit;

namespace Vector.HardwareConfigurator.Tests
{
    public class GpbFileTests
    {
        [Fact]
        public void WrittenFileReadsBackAsTheSameMessage()
        {
            var config = new TransformerService().TransformToGpbConfigurations(TestModels.TwoPorts(new EthInterfaceA())).Single();
            var path = Path.GetTempFileName();
            try
            {
                GpbFileWriter.WriteToFile(path, config);
                Config read;
                // Another reader holds the file open meanwhile.
                using (File.OpenRead(path))
                {
                    // Passes only if the reader asks for no write access, since File.OpenRead
                    // shares the file for reading only.
                    GpbFileReader.ReadFromFile(path, out read);
                }

                // Generated protobuf messages compare by field values, so this checks content, not
                // identity.
                Assert.Equal(config, read);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FileWithAFieldTheFormatLacksIsRefused()
        {
            // A header that carries field 15 (varint 1), which the format does not define.
            var header = new Header { Version = 1 }.ToByteArray().Concat(new byte[] { 15 << 3, 1 }).ToArray();
            var path = Path.GetTempFileName();
            try
            {
                // Frames the header as field 1, length-delimited: tag byte 1 << 3 | 2 = 10, a
                // one-byte length, then the bytes. A one-byte length holds only while the header
                // stays under 128 bytes.
                File.WriteAllBytes(path, new byte[] { 1 << 3 | 2, (byte)header.Length }.Concat(header).ToArray());

                Assert.Throws<UnknownFieldException>(() => GpbFileReader.ReadFromFile(path, out _));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
