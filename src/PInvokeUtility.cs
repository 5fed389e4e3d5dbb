/*
 * Gives one API for loading a native library, finding an exported symbol, unloading it and
 * describing the last failure. Each call checks at run time whether the platform reports Unix and
 * forwards to libdl's dlopen, dlsym, dlclose and dlerror; otherwise it goes to kernel32.
 * GetLastError reports the most recent failure of the same family of calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Melviren.HDF5.Interop
{
    public static class PInvokeUtility
    {
        private static class Kernel32PInvokeMethods
        {
            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            internal static extern IntPtr LoadLibrary(string lpFileName);

            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern bool FreeLibrary(IntPtr hModule);

            /// <summary>
            /// Ansi with ExactSpelling matches kernel32's single narrow-string export of
            /// GetProcAddress.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
            internal static extern IntPtr GetProcAddress(IntPtr hModule, string procName);
        }

        private static class LinuxPInvokeMethods
        {
            [DllImport("libdl.so.2")]
            internal static extern IntPtr dlopen(string fileName, int flags);

            [DllImport("libdl.so.2")]
            internal static extern IntPtr dlsym(IntPtr handle, string symbol);

            [DllImport("libdl.so.2")]
            internal static extern int dlclose(IntPtr handle);

            [DllImport("libdl.so.2")]
            internal static extern IntPtr dlerror();
        }

        /// <summary>
        /// RTLD_NOW makes dlopen resolve all undefined symbols at load time, so a missing
        /// dependency fails here instead of at first use.
        /// </summary>
        private const int RTLD_NOW = 002;

        public static IntPtr LoadLibrary(string lpFilename)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // dlerror returns and clears the pending message, so calling it first leaves only
                // this call's failure for GetLastError to report.
                LinuxPInvokeMethods.dlerror(); // Flush error
                return LinuxPInvokeMethods.dlopen(lpFilename, RTLD_NOW);
            }
            else
            {
                return Kernel32PInvokeMethods.LoadLibrary(lpFilename);
            }
        }

        public static void FreeLibrary(IntPtr hModule)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                LinuxPInvokeMethods.dlclose(hModule);
            }
            else
            {
                Kernel32PInvokeMethods.FreeLibrary(hModule);
            }
        }

        public static IntPtr GetProcAddress(IntPtr hModule, string lpProcName)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                LinuxPInvokeMethods.dlerror(); // Flush error
                return LinuxPInvokeMethods.dlsym(hModule, lpProcName);
            }
            else
            {
                return Kernel32PInvokeMethods.GetProcAddress(hModule, lpProcName);
            }
        }

        public static String GetLastError()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Returns the message pending since the last dlerror call, or null if nothing
                // failed.
                return Marshal.PtrToStringAnsi(LinuxPInvokeMethods.dlerror());
            }
            else
            {
                // This depends on SetLastError = true on the kernel32 imports; only the numeric
                // code is returned, not a message.
                return "Last Error code: " + Marshal.GetLastWin32Error();
            }
        }
    }
}
