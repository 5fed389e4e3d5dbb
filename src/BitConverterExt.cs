/*
 * Turns pointers, strings, 32-bit integers and doubles into byte arrays; strings become UTF-8, and
 * numbers keep BitConverter's platform byte order.
 */
using System;
using System.Text;

namespace Melviren.HDF5.Interop
{
    public static class BitConverterExt
    {
        private static UTF8Encoding _utf8Encoding;

        public static byte[] GetBytes(IntPtr value)
        {
            // IntPtr.Size bytes, so the result fills a string field slot in a 32-bit or 64-bit
            // process.
            return IntPtr.Size == 8 ? BitConverter.GetBytes(value.ToInt64()) : BitConverter.GetBytes(value.ToInt32());
        }

        public static byte[] GetBytes(String value)
        {
            if (_utf8Encoding == null) _utf8Encoding = new UTF8Encoding();

            // Appending '\0' adds one zero byte, so "ab" yields three bytes, terminated like a
            // native C string.
            return _utf8Encoding.GetBytes(value + '\0');
        }

        public static byte[] GetBytes(Int32 value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(Double value)
        {
            return BitConverter.GetBytes(value);
        }
    }
}
