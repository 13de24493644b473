/*
 * Static helpers for network settings. They convert between prefix lengths and byte masks, parse
 * decimal or 0x-prefixed hexadecimal numbers into big-endian byte arrays, validate and convert IP
 * and MAC address strings, and add IPAddress extensions for address version and prefix bounds.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public static class Utils
    {
        public static byte[] InvertMask(byte[] mask)
        {
            var cl = (byte[])mask.Clone();
            for (int i = 0; i < mask.Length; i++)
            {
                cl[i] = (byte)~cl[i];
            }
            return cl;
        }

        /// <summary>
        /// Fills bytes from the left: prefix 20 with len 4 gives 0xff, 0xff, then 4 remaining bits
        /// shift to 0xf0, then 0, i.e. 255.255.240.0. Prefix 0 gives all zeros. A prefix beyond
        /// len*8 gives all 0xff.
        /// </summary>
        public static byte[] Prefix2Mask(ushort prefix, int len)
        {
            byte[] mask = new byte[len];
            for (int i = 0; i < len; i++)
            {
                if (prefix >= 8)
                {
                    mask[i] = 0xff;
                    prefix -= 8;
                }
                else if (prefix > 0)
                {
                    mask[i] = (byte)(0xff << (8 - prefix));
                    prefix = 0;
                }
                else
                {
                    break;
                }
            }
            return mask;
        }

        public static (bool, ushort) Mask2Prefix(byte[] mask)
        {
            ushort prefix = 0;
            bool valid = true;
            int i = 0;
            byte b = 0;

            for (i = 0; i < mask.Length; ++i)
            {
                if (mask[i] == 0xff)
                {
                    prefix += 8;
                }
                else
                {
                    b = mask[i];
                    // Shifting a byte drops bits past the top: 0xf0 shifts four times to 0 and
                    // adds 4 to the prefix.
                    while ((b & 0x80) > 0)
                    {
                        prefix++;
                        b <<= 1;
                    }
                    break;
                }
            }

            // Bits left over after the leading ones mean a gap, e.g. 0xf4 stops at 0x40 and is
            // invalid.
            if (b != 0)
            {
                valid = false;
            }

            // Starts after the partial byte. When every byte was 0xff, i is already past the end
            // and nothing is checked.
            for (i++; i < mask.Length; ++i)
            {
                if (mask[i] != 0)
                {
                    valid = false;
                }
            }

            return (valid, prefix);
        }

        /// <summary>
        /// Case-insensitive check for a leading "0x". Leading whitespace or a null, empty or blank
        /// string makes it false.
        /// </summary>
        public static bool IsHex(string s)
        {
            return !string.IsNullOrWhiteSpace(s) && s.ToLower().StartsWith("0x");
        }

        /// <summary>
        /// Hex digits after "0x" are parsed as hexadecimal, everything else as decimal. "0x" alone
        /// or a value above 65535, e.g. "70000", returns false with number 0.
        /// </summary>
        public static bool TryParseNumber(string s, out ushort number)
        {
            number = 0;
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }

            if (IsHex(s))
            {
                return ushort.TryParse(s.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out number);
            }
            else
            {
                return ushort.TryParse(s, out number);
            }
        }

        /// <summary>
        /// Same rules as the ushort overload, for the full 64-bit range.
        /// </summary>
        public static bool TryParseNumber(string s, out ulong number)
        {
            number = 0;
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }

            if (IsHex(s))
            {
                return ulong.TryParse(s.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out number);
            }
            else
            {
                return ulong.TryParse(s, out number);
            }
        }

        /// <summary>
        /// Writes the parsed value big-endian into exactly byteLen bytes, dropping higher bits.
        /// "0x1234" with 3 gives 00 12 34, and "0x123456" with 2 gives 34 56. Returns null when
        /// parsing fails.
        /// </summary>
        public static byte[] Number2ByteArray(string s, int byteLen)
        {
            ulong number;
            if (TryParseNumber(s, out number))
            {
                var ret = new byte[byteLen];
                for (int i = byteLen - 1; i >= 0; i--)
                {
                    ret[i] = (byte)number;
                    number >>= 8;
                }
                return ret;
            }

            return null;
        }

        public enum Version
        {
            V4 = 4,
            V6 = 6
        }

        public static Version GetVersion(this IPAddress ip)
        {
            // A four-byte address is IPv4. Any other length is treated as IPv6.
            return ip.GetAddressBytes().Length == 4 ? Version.V4 : Version.V6;
        }

        public static int DefaultPrefix(this IPAddress ip)
        {
            return ip.GetVersion() == Version.V4 ? 32 : 128;
        }

        /// <summary>
        /// Accepts 1 to 32 for IPv4 and 1 to 128 for IPv6, so prefix 0 is rejected.
        /// </summary>
        public static bool IsValidPrefix(this IPAddress ip, int prefix)
        {
            return prefix >= 1 && prefix <= ip.DefaultPrefix();
        }

        private static readonly Regex kHexChar = new Regex("[0-9A-Fa-f]");

        public static bool IsValidIpAddress(string addressStr, out IPAddress ip)
        {
            ip = null;
            if (!IPAddress.TryParse(addressStr, out ip))
            {
                return false;
            }

            if (ip.GetVersion() == Version.V4)
            {
                // IPAddress.TryParse also accepts shortened IPv4 forms such as "10.1". Requiring
                // three dots rejects them, but ip still holds the parsed address when false is
                // returned.
                return addressStr.Count(c => c == '.') == 3;
            }

            return true;
        }

        public static bool IsValidMacAddress(string addressStr, out PhysicalAddress mac)
        {
            mac = null;
            if (string.IsNullOrWhiteSpace(addressStr))
            {
                return false;
            }

            // Exactly twelve hex characters must appear anywhere in the string. Separators are not
            // counted, so "00:1a:2b:3c:4d:5e" passes.
            if (kHexChar.Matches(addressStr).Count != 12)
            {
                return false;
            }

            try
            {
                // Colons become dashes and letters are uppercased, giving "00-1A-2B-3C-4D-5E" for
                // the example above. A parse failure returns false with mac null.
                mac = PhysicalAddress.Parse(addressStr?.Replace(':', '-').ToUpper());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the address fails IsValidIpAddress, including shortened IPv4 forms.
        /// </summary>
        public static byte[] Ip2ByteArray(string ipStr)
        {
            if (IsValidIpAddress(ipStr, out IPAddress ip))
            {
                return ip.GetAddressBytes();
            }

            return null;
        }

        public static byte[] Mac2ByteArray(string macStr)
        {
            if (IsValidMacAddress(macStr, out PhysicalAddress mac))
            {
                return mac.GetAddressBytes();
            }

            return null;
        }
        
        /// <summary>
        /// Formats each byte as two uppercase hex digits joined by colons, e.g. 00:1A:2B:3C:4D:5E.
        /// </summary>
        public static string ToPrettyString(this PhysicalAddress mac)
        {
            return string.Join(":", mac.GetAddressBytes().Select(b => b.ToString("X2")));
        }

    }
}
