/*
 * Checks that Utils.Mask2Prefix counts a byte mask's leading one bits and reports whether only
 * zeros follow them.
 */
using Vector.HardwareConfigurator.ConfigurationCommon;
using Xunit;

namespace Vector.HardwareConfigurator.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void Mask2PrefixCountsLeadingOnesAndRefusesABrokenMask()
        {
            // FF, FF, F0 give 8 + 8 + 4 = 20 leading ones, followed only by zeros.
            Assert.Equal((true, (ushort)20), Utils.Mask2Prefix(new byte[] { 0xFF, 0xFF, 0xF0, 0x00 }));
            // FF then 0F gives eight ones, then zeros followed by ones again, so the mask is
            // refused with 8 counted.
            Assert.Equal((false, (ushort)8), Utils.Mask2Prefix(new byte[] { 0xFF, 0x0F, 0x00, 0x00 }));
        }
    }
}
