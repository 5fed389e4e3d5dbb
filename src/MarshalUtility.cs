/*
 * Converts native strings to managed ones: one reads a zero-terminated byte string and decodes it
 * as UTF-8, the other defers to the runtime's platform-default conversion.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Melviren.HDF5.Interop
{
    public static class MarshalUtility
    {
        public static string PtrToStringUTF8(IntPtr utf8Encoding)
        {
            // Counts bytes up to the first zero, so the pointer must reach a terminator; an
            // immediate zero returns string.Empty.
            var sLength = 0;
            while (Marshal.ReadByte(utf8Encoding, sLength) != 0) 
                sLength++;

            if (sLength == 0)
                return string.Empty;

            var sBytes = new byte[sLength];
            Marshal.Copy(utf8Encoding, sBytes, 0, sBytes.Length);

            return Encoding.UTF8.GetString(sBytes);
        }

        public static string PtrToString(IntPtr stringPtr)
        {
            return Marshal.PtrToStringAuto(stringPtr);
        }
    }
}
