namespace Melviren.HDF5.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class H5O.
    /// </summary>
    public class H5O
    {
        /// <summary>
        /// Enum Type
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// These numbers match the native object type codes: GROUP is 0, DATASET is 1 and
            /// NAMED_DATATYPE is 2. H5R.Open switches on them.
            /// </summary>
            H5O_TYPE_UNKNOWN = -1,      // Unknown object type              
            H5O_TYPE_GROUP,             // Object is a group                
            H5O_TYPE_DATASET,           // Object is a dataset              
            H5O_TYPE_NAMED_DATATYPE,    // Object is a named data type      
            H5O_TYPE_NTYPES             // Number of different object types (must be last!)        
        }

        /// <summary>
        /// The field order and 64-bit widths must match the native struct, because this is filled
        /// in by memory layout inside Information.
        /// </summary>
        public struct space_t
        {
            public ulong total;  /* Total space for storing object header in file */
            public ulong meta;   /* Space within header for object header metadata information */
            public ulong mesg;   /* Space within header for actual message information */
            public ulong free;   /* Free space within object header */
        }

        /* Data type for information about an object's header */
        public struct message_t
        {
            /// <summary>
            /// These fields are private but still take up space in the layout. Removing them would
            /// shift every later field in header_info_t.
            /// </summary>
            ulong present;
            ulong shared;
        }

        /// <summary>
        /// This is nested by value inside Information, so its size affects the offset of meta_size
        /// after it.
        /// </summary>
        public struct header_info_t
        {
            public uint version;  /* Version number of header format in file              */
            public uint nmesgs;   /* Number of object header messages              */
            public uint nchunks;  /* Number of object header chunks                */
            public uint flags;    /* Object header status flags                    */
            public space_t space;
            public message_t msg;
        }

        /* Data type for meta data information about an object */
        public struct meta_size_t
        {
            /* Object header size information */
            private H5.ih_info_t obj;       /* Size of object headers        */

            /* v1/v2 B-tree & local/fractal heap for attributes information */
            private H5.ih_info_t attr;          /* Size of attribute index & heap */
        }

        /* Data type for info for object */
        public struct Information
        {
            /// <summary>
            /// Every field's order and size define the native layout that H5Oget_info_by_name
            /// writes into. Reordering fields or changing a type would misplace all the data after
            /// it.
            /// </summary>
            public ulong fileno;                /* File number that object is located in        */
            public long addr;                  /* Object address in file                       */
            /// <summary>
            /// This uses the H5O.Type numbering, so an unknown object reads as -1.
            /// </summary>
            public Type type;                  /* Basic object type (group, dataset, etc.)     */
            public uint rc;                    /* Reference count of object                    */
            public long atime;                 /* Access time                                  */
            public long mtime;                 /* Modification time                            */
            public long ctime;                 /* Change time                                  */
            public long btime;                 /* Birth time                                   */
            public ulong num_attrs;             /* # of attributes attached to object           */
            public header_info_t hdr;            /* Object header information                    */
            public meta_size_t meta_size;          /* Extra metadata storage for obj & attributes  */
        }

        /// <summary>
        /// Opens an HDF5 object in the same way that H5G.Open, H5.Open_
        /// or H5T.Open is used, by name.
        /// </summary>
        /// <param name="loc_id">The group identifier containing the object to open.</param>
        /// <param name="name">The name of the object to open.</param>
        /// <param name="lapl_id">Link access property list.</param>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int H5Oopen(int loc_id, [MarshalAs(UnmanagedType.LPStr)] string name, int lapl_id);

        /// <summary>
        /// Closes the specified object.
        /// </summary>
        /// <param name="obj_id">Object identifier</param>
        /// <returns>0 on success, negative on failure.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int H5Oclose(int obj_id);

        /// <summary>
        /// Copies an HDF5 object to another location.
        /// </summary>
        /// <param name="src_loc_id">Source file or group identifier.</param>
        /// <param name="src_name">Name of object to copy.</param>
        /// <param name="dest_loc_id">Destination file or group identifier.</param>
        /// <param name="dest_name">Destination name for object.</param>
        /// <param name="lcpl_id">Link creation property list.</param>
        /// <param name="lapl_id">Link access property list during link traversal (as required).</param>
        /// <returns>Return Zero on success, negative on failure.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Ocopy(
                             int src_loc_id,
                             [MarshalAs(UnmanagedType.LPStr)] 
                             string src_name,
                             int dest_loc_id,
                             [MarshalAs(UnmanagedType.LPStr)] 
                             string dest_name,
                             int lcpl_id,
                             int lapl_id);

        /// <summary>
        /// Retrieves the metadata for an object specified by an identifier.
        /// </summary>
        /// <param name="loc_id">The identifier of the parent of the object</param>
        /// <param name="objectName">The HDF5 name of the object.</param>
        /// <param name="oinfo">The object information returned.</param>
        /// <param name="lapl_id">Link access property list.</param>
        /// <returns>Returns 0, negative on failure.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Oget_info_by_name(int loc_id, [MarshalAs(UnmanagedType.LPStr)] string objectName, ref Information oinfo, int lapl_id);

        /// <summary>
        /// NOTE: this should not be published as a method as according to HDF5 group, method not be used (for potential compatiblity issues).
        /// Always reports failure.
        /// </summary>
        /// <param name="loc_id">Parent ID.</param>
        /// <param name="addr">The location address. (Should be considered opaque).</param>
        /// <returns>Always -1.</returns>
        [Obsolete("NOTE: HDF group strongly cautions against using this method and since the only way to properly get the address is the sameinformation needed to just call H5O.Open this method should not be made available.")]
        private static int H5Oopen_by_addr(int loc_id, long addr)
        {
            // This always returns -1 and never calls into the native library.
            return -1;
        }

        /// <summary>
        /// Opens the specified member of the object specified by an identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <returns>An H5Id object identifying the newly opened object.</returns>
        /// <exception cref="HDF5Exception">
        /// H5Oopen failed in HDF5.
        /// </exception>
        public static H5Id Open(H5Id id, string name)
        {
            // The 0 is the default link access list. The caller owns the returned id and must
            // release it with Close.
            int result = H5O.H5Oopen(id.Id, name, 0 /* H5P_DEFAULT */);
            if (result < 0)
            {
                throw new HDF5Exception("H5Oopen failed in HDF5.");
            }
            // The id is wrapped only after the negative-failure check, so a returned H5Id always
            // holds a non-negative handle.
            return new H5Id(result);
        }

        /// <summary>
        /// Closes the specified object.
        /// </summary>
        /// <param name="id">The opened id.</param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="HDF5Exception">
        /// H5Oclose failed in HDF5.
        /// </exception>
        public static int Close(H5Id id)
        {
            // Closing an id that is already closed gives a negative result and throws.
            int result = H5O.H5Oclose(id.Id);
            if (result < 0)
            {
                throw new HDF5Exception("H5Oclose failed in HDF5.");
            }
            return result;
        }

        /// <summary>
        /// Copies an HDF5 object to another location.
        /// </summary>
        /// <param name="sourceParentId">Source file or group identifier.</param>
        /// <param name="sourceLinkName">Name of object to copy.</param>
        /// <param name="destinationParentId">Destination file or group identifier.</param>
        /// <param name="destLinkName">Destination name for object.</param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="HDF5Exception">
        /// H5Ocopy failed in HDF5.
        /// </exception>
        public static int Copy(H5Id sourceParentId, string sourceLinkName, H5Id destinationParentId, string destLinkName)
        {
            // This duplicates the object itself under the destination name, not just a link to it.
            // Default property lists are used for both lists.
            int result = H5O.H5Ocopy(
                sourceParentId.Id, sourceLinkName,
                destinationParentId.Id, destLinkName,
                0 /* H5P_DEFAULT */,
                0 /* H5P_DEFAULT */);
            if (result < 0)
            {
                throw new HDF5Exception("H5Ocopy failed in HDF5.");
            }
            return result;
        }

        /// <summary>
        /// Retrieves the metadata for an object specified by an identifier.
        /// </summary>
        /// <param name="parentId">The identifier of the parent of the object</param>
        /// <param name="objectName">The HDF5 name of the object.</param>
        /// <param name="objectInfo">The object information returned.</param>
        /// <param name="propertyListId">Link access property list. If null, assumed to be H5PropertyListId(H5P.DEFAULT).</param>
        /// <exception cref="HDF5Exception">H5Oget_info_by_name failed in HDF5.</exception>
        public static void GetInfoByName(H5Id parentId, string objectName, out Information objectInfo, H5PropertyListId propertyListId = null)
        {
            // The struct is initialized first because it is passed by ref, which requires a
            // definitely assigned value.
            objectInfo = new Information();
            // When no property list is given, the default (0) link access list is used.
            propertyListId = propertyListId ?? new H5PropertyListId(0 /* H5P.DEFAULT */);
            // The native side fills objectInfo in place, so its contents are only meaningful if no
            // exception is thrown.
            if (H5O.H5Oget_info_by_name(parentId.Id, objectName, ref objectInfo, propertyListId.Id) < 0)
            {
                throw new HDF5Exception("H5Oget_info_by_name failed in HDF5.");
            }
        }
    }
}
