using System.Runtime.InteropServices;


namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// Provides HDF5 interface access to group objects.
    /// </summary>
    public class H5G
    {
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        public static extern int H5Gcreate2(int fileId, [MarshalAs(UnmanagedType.LPStr)] string groupName, int linkCreation, int groupCreation, int groupAccess);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Gopen2(int groupOrFileId, [MarshalAs(UnmanagedType.LPStr)] string filename, int gapl_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Gclose(int group_id);

        /// <summary>
        /// Creates a new empty group and gives it a name.
        /// </summary>
        /// <param name="fileOrGroupId">Identifier of the location at which the group is to be created. This may be a file or group.</param>
        /// <param name="groupName">A null-terminated string specifying the absolute or relative path of the group to be created.</param>
        /// <returns>Returns a group id for the new group.</returns>
        /// <exception cref="HDF5Exception">Thrown if H5Gcreate2 fails.</exception>
        public static H5GroupId Create(H5Id fileOrGroupId, string groupName)
        {
            // Passing 0 for the link, creation and access lists uses the library defaults. The
            // name may be absolute or relative to fileOrGroupId.
            int h5Id = H5Gcreate2(fileOrGroupId.Id, groupName, 0, 0, 0);
            if (h5Id < 0)
            {
                throw new HDF5Exception("H5Gcreate failed in HDF5.");
            }
            else
            {
                return new H5GroupId(h5Id);
            }
        }

        /// <summary>
        /// Opens an existing group by name
        /// </summary>
        /// <param name="fileOrGroupId">Identifier of the file or group in which the group resides. This could be the result of an <see cref="H5F.Open"/> or <see cref="H5G.Open"/> call.</param>
        /// <param name="groupName">A null-terminated string specifying the absolute or relative name of the group to be opend.</param>
        /// <returns>Returns a group id for the new group.</returns>
        /// <exception cref="HDF5Exception">Thrown if H5Gopen2 fails.</exception>
        public static H5GroupId Open(H5Id fileOrGroupId, string groupName)
        {
            // Access list 0 means the defaults. Any H5Id is accepted, not only files and groups.
            int h5Id = H5Gopen2(fileOrGroupId.Id, groupName, 0);
            if (h5Id < 0)
            {
                throw new HDF5Exception("H5Gopen failed in HDF5.");
            }
            else
            {
                return new H5GroupId(h5Id);
            }
        }

        /// <summary>
        /// Closes the specified group.
        /// </summary>
        /// <param name="groupId">Identifier of the group to be closed.</param>
        /// <exception cref="HDF5Exception">Thrown if H5Gclose fails.</exception>
        /// <remarks>
        /// This function closes the group identifier with the HDF5 library and releases resources used by it. 
        /// It is possible for the group to remain open after H5Gclose is called. That will happen if either 
        /// close_object was passed to the containing file’s file access property list or close semantics of 
        /// H5F_CLOSE_STRONG was specified. As long as there are open identifiers for the group, the group 
        /// will remain open.
        /// </remarks>
        public static void Close(H5GroupId groupId)
        {
            // A negative status throws. The id must not be used again after a successful close.
            if (H5Gclose(groupId.Id) < 0)
            {
                throw new HDF5Exception("H5Gclose failed in HDF5.");
            }
        }
    }
}
