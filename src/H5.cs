using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// The H5 class provides the general APIs for the  HDF5 Library C Interface. 
    /// This class will initialize the HDF5 Library.
    /// </summary>
    public class H5
    {
        /// <summary>
        /// Name of the hdf5 dll for windows x86 and x64.
        /// </summary>
        public const string hdf5DllWindows = "hdf5-vc140-1_8_14.dll";

        /// <summary>
        /// Name of the hdf5 high-level library dll for windows x86 and x64.
        /// </summary>
        public const string hdf5HighLevelDllWindows = "hdf5_hl-vc140-1_8_14.dll";

        /// <summary>
        /// Name of the hdf5 dll for linux.
        /// </summary>
        public const string hdf5DllLinux = "libhdf5.so";

        /// <summary>
        /// Name of the hdf5 high-level library dll for linux.
        /// </summary>
        public const string hdf5HighLevelDllLinux = "libhdf5_hl.so";

        /// <summary>
        /// Indicates the version has been checked to ensure it is correct.
        /// </summary>
        private static bool versionChecked;

        /// <summary>
        /// Stores the path to the hdf5 core library dll.
        /// </summary>
        private static string dllPath;

        /// <summary>
        /// Initializes the native hdf5 library.
        /// </summary>
        [DllImport(hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5open();

        /// <summary>
        /// Retrieves the version of the native hdf5 library.
        /// </summary>
        [DllImport(hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5get_libversion(ref uint major, ref uint minor, ref uint release);

        /// <summary>
        /// Frees memory allocated by the native hdf5 library.
        /// </summary>
        [DllImport(hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5free_memory(IntPtr ptr);

        /// <summary>
        /// Gets the default name of the HDF5 DLL.
        /// </summary>
        /// <returns>The default name of the HDF5 DLL.</returns>
        public static string GetHdf5DllName()
        {
            // Any platform that does not report Unix gets the Windows dll name.
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return hdf5DllWindows;
            }

            return hdf5DllLinux;
        }

        /// <summary>
        /// Gets the safe path for the HDF5 DLL.
        /// </summary>
        /// <returns>Returns the path to the HDF5 dll.</returns>
        public static string GetHdf5DllPath()
        {
            // The result is cached after the first call. A null or empty cache is recomputed on
            // every call.
            if (string.IsNullOrEmpty(dllPath))
            {
                dllPath = GetHdf5DllName();

                // Location is the directory of this managed assembly, so a native dll placed next
                // to it is preferred.
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // When no copy sits next to the assembly, the bare name is returned and the
                // operating system's normal search order resolves it.
                if (File.Exists(Path.Combine(assemblyPath, dllPath)))
                {
                    dllPath = Path.Combine(assemblyPath, dllPath);
                }
            }

            return dllPath;
        }

        /// <summary>
        /// Gets the name of the HFD5 High-Level DLL.
        /// </summary>
        /// <returns>The default name of the HDF5 High-Level DLL.</returns>
        internal static string GetHdf5HighLevelDllName()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return hdf5HighLevelDllWindows;
            }

            return hdf5HighLevelDllLinux;
        }

        /// <summary>
        /// Releases memory used by the native library.
        /// </summary>
        /// <param name="ptr">Pointer to the block of memory to be released.</param>
        public static void FreeMemory(IntPtr ptr)
        {
            // The pointer must have been allocated by the native library. Memory from the managed
            // marshaller must not be released here.
            H5free_memory( ptr );
        }

        /// <summary>
        /// Initializes the H5 class.
        /// </summary>
        /// <remarks>
        /// This makes a call to the native H5open() which initializes the hdf5 library using the C shared library.
        /// </remarks>
        static H5()
        {
            // initialize the hdf5 library
            H5open();
        }

        /// <summary>
        /// Checks the version of the HDF5 library.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The version of the hdf5 library is compared against version 1.8.2.
        /// </para>
        /// </remarks>
        /// <exception cref="HDF5Exception">Thrown if H5get_libversion fails to get the version or if the version does not match.</exception>
        internal static void CheckVersion()
        {
            // The check runs at most once per process. A failed check also sets the flag, so only
            // the first caller sees the exception.
            if (versionChecked)
            {
                return;
            }

            // The flag is set before the native call, so an exception thrown below does not cause
            // the check to be repeated.
            versionChecked = true;

            // determine the version of hdf5 with which the interop layer was built.
            uint majnum = 0, minnum = 0, relnum = 0;
            // A negative return means the native call failed, and the out values are then left at
            // zero.
            if (H5get_libversion( ref majnum, ref minnum, ref relnum ) < 0)
            {
                throw new HDF5Exception(
                    "Unable to determine the hdf5 library, but version 1.8.2 is required."
                    );
            }

            // 1.8.2 is the oldest release accepted; a later one, such as 1.8.14 or 1.10.8, passes.
            if (majnum < 1 ||
                (majnum == 1 && (minnum < 8 ||
                (minnum == 8 && relnum < 2))))
            {
                throw new HDF5Exception(
                    string.Format(
                    "The hdf5 library is version {0}.{1}.{2}, but version 1.8.2 is required.", 
                    majnum, 
                    minnum, 
                    relnum
                    ));
            }
        }

        /// <summary>
        /// Used to specify the order in which objects are walked.
        /// </summary>
        public enum Index
        {
            /// <summary> 
            /// \internal Error value
            /// </summary>
            UNKNOWN = -1,

            /// <summary>
            /// Fast walking
            /// </summary>
            NAME,

            /// <summary>
            /// Creation order.
            /// </summary>
            CRT_ORDER,

            /// <summary> 
            /// \internal Sentinel
            /// </summary>
            N
        }

        /// <summary>
        /// Used to speciy the order in which iterations occur.
        /// </summary>
        public enum IterOrder
        {
            /// <summary> 
            /// \internal Error value
            /// </summary>
            UNKNOWN = -1,

            /// <summary>
            /// Increasing order
            /// </summary>
            INC,

            /// <summary>
            /// Decreasing order.
            /// </summary>
            DEC,

            /// <summary>
            /// Fastest available order.
            /// </summary>
            NATIVE,

            /// <summary> 
            /// \internal Sentinel
            /// </summary>
            N
        }

        /// <summary>
        /// Defines the operation function for walking a group.
        /// </summary>
        /// <param name="group_id">
        /// Identifier of the group being walked.
        /// </param>
        /// <param name="name">
        /// Name of the object.
        /// </param>
        /// <param name="info">
        /// Information about the current object with the C structure H5G_info_t.
        /// </param>
        /// <param name="op_data">
        /// The operation data pointer supplied as input in the calling function.
        /// </param>
        /// <returns>Zero causes the iterator to continue, returning zero when all group members have been processed.
        /// Non-zero cases the iterator to immediately return that value.</returns>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int IterationOperator(int group_id, [MarshalAs(UnmanagedType.LPStr)] string name, IntPtr info, IntPtr op_data);

        /// <summary>
        /// Information about z storage. This is used by the H5G_info_t C structure.
        /// </summary>
        public struct ih_info_t
        {
            /// <summary>
            /// Index storage size.
            /// </summary>
            public ulong index_size;

            /// <summary>
            /// Heap storage size.
            /// </summary>
            public ulong heap_size;
        }
    }
}
