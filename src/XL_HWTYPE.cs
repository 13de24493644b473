/*
 * Wraps a numeric hardware type in a class with value equality, so instances with the same number
 * are equal through Equals, == and hashing. XL_DEVICE pairs it with a device index and serial
 * number. The display text comes from the plugin API on each ToString call.
 */
using System;
using XlDeviceAccess.Contracts;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    [Serializable]
    public class XL_DEVICE
    {
        public XL_HWTYPE HwType { get; set; }
        public int DevIndex { get; set; }
        public int SerialNumber { get; set; }
    }

    [Serializable]
    public class XL_HWTYPE
    {
        public static XL_HWTYPE XlHwTypeUndefined = new XL_HWTYPE(0);

        public readonly int XlHwType;

        public XL_HWTYPE(int hwType)
        {
            XlHwType = hwType;
        }

        public override int GetHashCode()
        {
            return XlHwType.GetHashCode();
        }

        /// <summary>
        /// Any object that is not an XL_HWTYPE, including null, compares unequal.
        /// </summary>
        public override bool Equals(object other)
        {
            return Equals(other as XL_HWTYPE);
        }

        private bool Equals(XL_HWTYPE other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return !ReferenceEquals(other, null) && XlHwType == other.XlHwType;
        }

        /// <summary>
        /// Two nulls are equal through the reference check. A null left side with a non-null right
        /// side is unequal. Otherwise the type numbers decide.
        /// </summary>
        public static bool operator ==(XL_HWTYPE x, XL_HWTYPE y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            return !ReferenceEquals(x, null) && x.Equals(y);
        }

        public static bool operator !=(XL_HWTYPE x, XL_HWTYPE y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            // Creates a new PluginAPIService on each call and returns "Undefined" when it has no
            // entry for the number. PersistencyService uses this text as a folder name.
            var hwTypeInfo = new Vector.HardwareConfigurator.Plugins.PluginAPIService().GetHWType(XlHwType);
            return (hwTypeInfo != null) ? hwTypeInfo.HWName : "Undefined";
        }
    }
}
