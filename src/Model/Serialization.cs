/*
 * Round-trips HardwareConfiguration through XML files using one XmlSerializer, created when the
 * class is first used and reused by every call. Deserialize does not call PostLoadComplete, so the
 * caller must do so before using the XmlIgnore links.
 */
using System.IO;
using System.Xml.Serialization;
using Vector.HardwareConfigurator.Model.AbstractDataModel;

namespace Vector.HardwareConfigurator.Model
{
    /// <summary>
    /// Writes the model to an XML file and reads it back.
    /// </summary>
    public static class Serialization
    {
        private static readonly XmlSerializer SERIALIZER = new XmlSerializer(typeof(HardwareConfiguration));

        public static void Serialize(HardwareConfiguration hardwareConfiguration, string path)
        {
            // File.Create overwrites an existing file at the path.
            using (var stream = File.Create(path))
            {
                SERIALIZER.Serialize(stream, hardwareConfiguration);
            }
        }

        public static HardwareConfiguration Deserialize(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (HardwareConfiguration)SERIALIZER.Deserialize(stream);
            }
        }
    }
}
