using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// Used to provide access to HDF5 file manipulation.
    /// </summary>
    public static class H5F
    {
        /// <summary>
        /// Represents the <c>H5Fcreate</c> function from the HDF5 API.
        /// </summary>
        /// <param name="filename">Name of the file to be created in HDF5 format.</param>
        /// <param name="flags">A file's access mode, which tells the library how the application program intends to access the file.</param>
        /// <param name="create_plist">The identifier for the file creation property list, or 0 for the library default file creation properties.</param>
        /// <param name="access_plist">The identifier for the file access property list, or 0 for the library default file access properties.</param>
        /// <returns>Returns the file identifier for the new HDF5 file if successful. Otherwise returns a negative value.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        public static extern int H5Fcreate([MarshalAs(UnmanagedType.LPStr)] string filename, UInt32 flags, int create_plist, int access_plist);

        /// <summary>
        /// Represents the <c>H5Fopen</c> function from the HDF5 API.
        /// </summary>
        /// <param name="fileName">Name of the file to be created in HDF5 format.</param>
        /// <param name="openMode">A file's access mode, which tells the library how the application program intends to access the file.</param>
        /// <param name="fapl_id">The identifier for the file access property list, or 0 for the library default file access properties.</param>
        /// <returns>Returns the file identifier for the new HDF5 file if successful. Otherwise returns a negative value.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Fopen([MarshalAs(UnmanagedType.LPStr)] string fileName, UInt32 openMode, int fapl_id);

        /// <summary>
        /// Represents the <c>H5Fclose</c> function from the HDF5 API.
        /// </summary>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Fclose(int file_id);

        /// <summary>
        /// Determines whether a file is an HDF5 file.
        /// </summary>
        /// <param name="filename">File name to check format.</param>
        /// <returns>Returns &gt; 0 if the <paramref name="filename"/> is an HDF5 file, 0 if <paramref name="filename"/> is not an HDF5 file, error otherwise.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Fis_hdf5([MarshalAs(UnmanagedType.LPStr)] string filename);

        /// <summary>
        /// Returns the number of open object identifiers for an HDF5 file.
        /// </summary>
        /// <param name="file_id">The file to query for open objects.</param>
        /// <param name="types">Characteristics of object that will be counted.</param>
        /// <returns>The number of open objects.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 H5Fget_obj_count(int file_id, ObjectType types);

        /// <summary>
        /// Represents flags used to specifies the file access flags
        /// </summary>
        /// <remarks>
        /// Flags can be combined with a bit-wise or operator e.g. <c>OpenMode.ACC_RDWR | OpenMode.ACC_DEBUG</c>. 
        /// Note that <c>ACC_TRUNC</c> and <c>ACC_EXCL</c> are mutually exclusive and cannot appear in the same combination. 
        /// <c>ACC_SWMR_WRITE</c> and <c>ACC_SWMR_READ</c> can be in combination with each other and with <c>ACC_RDWR</c> or <c>ACC_RDONLY</c>. 
        /// <c>ACC_DEBUG</c> is incompatible with <c>ACC_CREAT</c> and <c>ACC_TRUNC</c>.
        /// </remarks>
        [Flags]
        public enum OpenMode
        {
            /// <summary>
            /// <para>
            ///  Open for read-only access.
            /// </para>
            /// <para>
            ///  If <c>ACC_RDONLY</c> is passed, <see cref="H5F.Open"/> will fail if the file does not already exist.
            /// </para>
            /// </summary>
            ACC_RDONLY = 0x0000,

            /// <summary>
            /// <para>
            ///  Open for read-write access
            /// </para>
            /// <para>
            ///  If <c>ACC_RDWR</c> is passed, <c>read</c> and <c>write</c> calls to an object in the file will succeed or fail depending on whether the underlying HDF5 object is writable.
            /// </para>
            /// <para>
            ///  If <c>ACC_RDWR</c> is passed, <see cref="H5F.Open"/> will fail if the file does not already exist.
            /// </para>
            /// </summary>
            ACC_RDWR = 0x0001,

            /// <summary>
            /// <para>
            ///  Truncate an existing file, or create a new one, then open for read-write access.
            /// </para>
            /// <para>
            ///  If <c>ACC_TRUNC</c> is passed, existing objects in the fil will fail since it is assumed that the events it records did not happen.
            /// </para>
            /// <para>
            ///  The file will be truncated when opened in one of the following conditions happens.
            ///  <list type="bullet">
            ///    <item><description>No other threads in this process or other processes have the file open for read or write access.</description></item>
            ///    <item><description>The file is not contained on a network file system (NFS) or similar dismembered file system.</description></item>
            ///  </list>
            /// </para>
            /// </summary>
            ACC_TRUNC = 0x0002,

            /// <summary>
            /// <para>
            ///  Used close to <see cref="OpenMode.ACC_TRUNC"/> in that that it attempts to open a file. If the file already exists.
            /// </para>
            /// <para>
            ///  If <c>ACC_EXCL</c> is passed, <see cref="H5F.Open"/> will fail if the requested file already exists.
            /// </para>
            /// </summary>
            ACC_EXCL = 0x0004,

            /// <summary>
            /// Used in a debug context.
            /// </summary>
            ACC_DEBUG = 0x0008,

            /// <summary>
            /// Will create a new file if one does not already exist.
            /// </summary>
            ACC_CREAT = 0x0010,

            /// <summary>
            /// Combined with C++ Only
            /// </summary>
            ACC_DEFAULT = 0xffff,
        }

        /// <summary>
        /// Used to filter object types when counting open files, datasets, groups, datatypes, and attributes 
        /// </summary>
        /// <remarks>
        /// Flags can be combined with a bit-wise or operator e.g. <c>ObjectType.FILE | ObjectType.ATTR</c>.
        /// </remarks>
        [Flags]
        public enum ObjectType
        {
            /// <summary>
            /// File object id.
            /// </summary>
            FILE = 0x0001,

            /// <summary>
            /// Dataset object id.
            /// </summary>
            DATASET = 0x0002,

            /// <summary>
            /// Group object id.
            /// </summary>
            GROUP = 0x0004,

            /// <summary>
            /// Datatype object id.
            /// </summary>
            DATATYPE = 0x0008,

            /// <summary>
            /// Attribute object id.
            /// </summary>
            ATTR = 0x0010,

            /// <summary>
            /// Local
            /// </summary>
            LOCAL = 0x0020
        }

        /// <summary>
        /// Used to count all open objects in an HDF5 file.
        /// </summary>
        public static ObjectType AllObjectTypes =
            ObjectType.FILE |
            ObjectType.DATASET |
            ObjectType.GROUP |
            ObjectType.DATATYPE |
            ObjectType.ATTR;

        /// <summary>
        /// Creates an HDF5 file.
        /// </summary>
        /// <param name="fileName">Name of file to create.</param>
        /// <param name="openMode">The mode to use when opening the file.</param>
        /// <returns>Returns an instance of <see cref="H5FileId"/>.</returns>
        /// <exception cref="HDF5Exception">Thrown if H5Fcreate fails.</exception>
        public static H5FileId Create(string fileName, OpenMode openMode)
        {
            // The version check runs before the first file create or open. After that it is
            // skipped.
            H5.CheckVersion();

            // open file
            int h5Id = H5Fcreate(fileName, (uint)openMode, 0, 0);
            if (h5Id < 0)
            {
                throw new HDF5Exception("H5Fcreate failed in HDF5.");
            }
            else
            {
                return new H5FileId(h5Id);
            }
        }

        /// <summary>
        /// Opens an existing HDF5 file.
        /// </summary>
        /// <param name="fileName">Name of file to open.</param>
        /// <param name="openMode">The mode to use when opening the file.</param>
        /// <returns>Returns an instance of <see cref="H5FileId"/>.</returns>
        /// <exception cref="HDF5Exception">Thrown if H5Fopen fails.</exception>
        public static H5FileId Open(string fileName, OpenMode openMode)
        {
            // The same one-time version check as in Create.
            H5.CheckVersion();

            // open file
            int h5Id = H5Fopen(fileName, (uint)openMode, 0);
            if (h5Id < 0)
            {
                throw new HDF5Exception("H5Fopen failed in HDF5.");
            }
            else
            {
                return new H5FileId(h5Id);
            }
        }

        /// <summary>
        /// Closes the specified HDF5 file id.
        /// </summary>
        /// <param name="fileId">A reference to the H5FileId to close.</param>
        /// <exception cref="HDF5Exception">Thrown if H5Fclose fails.</exception>
        public static void Close(H5FileId fileId)
        {
            // Runs the same one-time check, so a close done first also triggers it.
            H5.CheckVersion();

            if (H5Fclose(fileId.Id) < 0)
            {
                throw new HDF5Exception("H5Fclose failed in HDF5.");
            }
        }

        /// <summary>
        /// Determines whether a file is an HDF5 file.
        /// </summary>
        /// <param name="filename">File name to check for HDF5 format.</param>
        /// <returns>Returns true if the file is in HDF5 format, false otherwise.</returns>
        public static bool IsHdf5(string filename)
        {
            // The native result is > 0 for HDF5, 0 for not HDF5 and negative on error, so only a
            // positive answer is true.
            return H5Fis_hdf5(filename) > 0;
        }

        /// <summary>
        /// Returns the number of open object identifiers for an HDF5 file.
        /// </summary>
        /// <param name="fileId">The <see cref="H5FileId"/> to query for open objects.</param>
        /// <param name="objectTypes">Characteristics of object that will be counted.</param>
        /// <returns>The number of open objects.</returns>
        public static UInt64 GetObjectCount(H5FileId fileId, ObjectType objectTypes)
        {
            Int64 count = H5Fget_obj_count(fileId.Id, objectTypes);
            if (count < 0)
            {
                throw new HDF5Exception("H5Fget_obj_count failed in HDF5.");
            }
            return (UInt64)count;
        }

        /// <summary>
        /// Looks for any open identifiers for an H5F file
        /// </summary>
        /// <param name="fileId">The file identifier</param>
        /// <returns>Returns the true if all identifiers for the file are closed.</returns>
        public static bool AllIdentifiersClosed(H5FileId fileId)
        {
            // LOCAL is left out of the mask. Counting includes the file id itself, so the result
            // is one when no other id is open on the file.
            return GetObjectCount(fileId, AllObjectTypes) == 1;
        }
    }
}
