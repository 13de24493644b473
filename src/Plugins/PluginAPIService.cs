using System.Collections.Generic;
using System.Linq;
using Vector.HardwareConfigurator.Model.AbstractDataModel;

namespace Vector.HardwareConfigurator.Plugins
{
    public interface IPluginApiService
    {
        /// <summary>
        /// The names of all supported hardware types.
        /// </summary>
        List<string> GetSupportedHWType();
    }

    /// <summary>
    /// A hardware type: its number and its name, which is also the name of its model class.
    /// </summary>
    public class HWTypeInfo
    {
        public int HWType { get; }

        public string HWName { get; }

        public HWTypeInfo(int hwType, string hwName)
        {
            HWType = hwType;
            HWName = hwName;
        }
    }

    /// <summary>
    /// The table of the hardware types the program supports.
    /// </summary>
    public class PluginAPIService : IPluginApiService
    {
        public static readonly IReadOnlyList<HWTypeInfo> HW_TYPES = new List<HWTypeInfo>
        {
            new HWTypeInfo(201, "EthInterfaceA"),
            new HWTypeInfo(202, "EthInterfaceB")
        };

        /// <summary>
        /// Returns null for a number the table does not hold.
        /// </summary>
        public HWTypeInfo GetHWType(int hwType)
        {
            return HW_TYPES.FirstOrDefault(t => t.HWType == hwType);
        }

        public List<string> GetSupportedHWType()
        {
            return HW_TYPES.Select(t => t.HWName).ToList();
        }
    }

    /// <summary>
    /// Makes the interface configuration of a hardware type from its name.
    /// </summary>
    public static class DynamicVNCreator
    {
        /// <summary>
        /// Returns null when the model has no interface configuration class of that name.
        /// </summary>
        public static VectorInterfaceConfiguration CreateInstance(string hwName)
        {
            var type = typeof(VectorInterfaceConfiguration).Assembly.GetType($"Vector.HardwareConfigurator.Model.AbstractDataModel.{hwName}");
            if (type == null || !type.IsSubclassOf(typeof(VectorInterfaceConfiguration)))
            {
                return null;
            }

            return (VectorInterfaceConfiguration)System.Activator.CreateInstance(type);
        }
    }
}
