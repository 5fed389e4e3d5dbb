namespace Melviren.HDF5.Interop
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Link Interface (H5L)
    /// </summary>
    public class H5L
    {
        /// <summary>
        /// Iterates through links in a group.
        /// </summary>
        /// <param name="group_id">Identifier of group containing objects to iterate over.</param>
        /// <param name="index">Type of index; valid values are:
        /// H5F_INDEX_NAME = 0, > Alphanumeric index on name.
        /// H5F_INDEX_CRT_ORDER = 1, > Index on creation order.
        /// H5F_INDEX_N = 2, > Number of indices defined.
        /// Note: referenced by Melviren.Hdf5.Interop.H5.Index</param>
        /// <param name="order">Order in which to iterate over index.</param>
        /// <param name="idx">[in,out] Pointer to the position the iteration to begin at; position where iteration stopped on return.</param>
        /// <param name="op">The callback function.</param>
        /// <param name="op_data">User-defined pointer to data required by op.</param>
        /// <returns>The last link processed by the operator, if it completed successfully, or the return value from the last invocation of the operator if it exited via short circuit.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Literate(int group_id, H5.Index index, H5.IterOrder order, ref long idx, [MarshalAs(UnmanagedType.FunctionPtr)] H5.IterationOperator op, IntPtr op_data);

        /// <summary>
        /// Returns >0 if the link exists, 0 (zero, not FALSE) if it does not exist, and <0 if errors occur.
        /// Check whether a link exists in an HDF5 file with H5Lexists.
        /// </summary>
        /// <param name="loc_id">Location identifier;</param>
        /// <param name="name">Link name</param>
        /// <param name="lapl_id">Link access property list identifier</param>
        /// <returns>>0 if the link exists, 0 (zero, not FALSE) if it does not exist, and <0 if errors occur.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Lexists(int loc_id, [MarshalAs(UnmanagedType.LPStr)] string name, int lapl_id);

        /// <summary>
        /// Renames a link within an HDF5 file.
        /// </summary>
        /// <param name="src_loc_id">Source file or group identifier.</param>
        /// <param name="src_name">Original link name.</param>
        /// <param name="dest_loc_id">Destination file or group identifier.</param>
        /// <param name="dest_name">New link name.</param>
        /// <param name="lcpl_id">Link creation property list.</param>
        /// <param name="lapl_id">Link access property list.</param>
        /// <returns>Returns Zero (0) on success, negative on failure.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Lmove(
                        int src_loc_id,
                        [MarshalAs(UnmanagedType.LPStr)]
                        string src_name,
                        int dest_loc_id,
                        [MarshalAs(UnmanagedType.LPStr)]
                        string dest_name,
                        int lcpl_id,
                        int lapl_id);

        /// <summary>
        /// Copies an HDF5 link to another location.
        /// </summary>
        /// <param name="src_loc_id">Source file or group identifier.</param>
        /// <param name="src_name">Original link name.</param>
        /// <param name="dest_loc_id">Destination file or group identifier.</param>
        /// <param name="dest_name">New link name.</param>
        /// <param name="lcpl_id">Link creation property list.</param>
        /// <param name="lapl_id">Link access property list</param>
        /// <returns>>=0 on success, negative on faliure</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Lcopy(
                        int src_loc_id,
                        [MarshalAs(UnmanagedType.LPStr)]
                        string src_name,
                        int dest_loc_id,
                        [MarshalAs(UnmanagedType.LPStr)]
                        string dest_name,
                        int lcpl_id,
                        int lapl_id);

        /// <summary>
        /// Removes the specified link from a group or file.
        /// </summary>
        /// <param name="loc_id">Identifier of file or group containing link to be removed</param>
        /// <param name="name">Name of the link to be removed</param>
        /// <param name="lapl_id">Link access property list</param>
        /// <returns>Zero on success, negative on failure.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Ldelete(int loc_id, [MarshalAs(UnmanagedType.LPStr)] string name, int lapl_id);

        /// <summary>
        /// Lists all objects in a group.
        /// </summary>
        /// <param name="groupId">The group identifier assoicated with the object.</param>
        /// <param name="items">A list of strings representing the objects in the list. If null, the string list is initialized.</param>
        /// <returns>Zero on success; negative on failure.</returns>
        public static int GetLinkNames(H5GroupId groupId, List<string> items)
        {
            // If items is null, a fresh list is used so the callback always has somewhere to add
            // names.
            items = items ?? new List<string>();
            // The native side calls this once per link, in name order. Returning 0 lets the
            // iteration continue; a positive value would stop it early.
            H5.IterationOperator action = (int id, string name, IntPtr info, IntPtr data) =>
                {
                    items.Add(name);
                    return 0;
                };

            // Iteration starts at the first link. The native side moves idx forward as it visits
            // links.
            long idx = 0;
            // The delegate is held in a local for the whole native call, so it stays reachable
            // while native code calls back into it.
            int result = H5Literate(groupId.Id, H5.Index.NAME, H5.IterOrder.INC, ref idx, action, IntPtr.Zero);
            // Only a negative result is a failure. Zero means every link was visited.
            if (result < 0)
            {
                throw new Exception("H5Literate failed in HDF5.");
            }
            return result;
        }

        /// <summary>
        /// Lists all objects in a group of a given type.
        /// </summary>
        /// <param name="groupId">The group identifier assoicated with the object.</param>
        /// <param name="items">A list of strings representing the objects in the list. If null, the string list is initialized.</param>
        /// <param name="type">The type of the links to retrieve.</param>
        /// <returns>Zero on success; negative on failure.</returns>
        public static int GetLinkNamesByType(H5GroupId groupId, List<string> items, H5I.ObjectType type)
        {
            items = items ?? new List<string>();
            // Each link is opened to learn its type, so every visited object must be openable. A
            // failed open throws from inside the callback.
            H5.IterationOperator action = (int id, string name, IntPtr info, IntPtr data) =>
            {
                H5Id obj = H5O.Open(groupId, name);
                if (H5I.GetType(obj) == type)
                {
                    items.Add(name);
                }
                // Every opened object is closed whether or not it matched, so handles do not pile
                // up while walking large groups.
                H5O.Close(obj);
                return 0;
            };

            // The iteration starts at position zero, so every link in the group is examined.
            long idx = 0;
            // The same name index and ascending order as GetLinkNames are used, so both methods
            // list matches in the same order.
            int result = H5Literate(groupId.Id, H5.Index.NAME, H5.IterOrder.INC, ref idx, action, IntPtr.Zero);
            if (result < 0)
            {
                throw new HDF5Exception("H5Literate failed in HDF5.");
            }
            return result;
        }

        /// <summary>
        /// Indicates a link of a specified name exists.
        /// NOTE: this function does not properly check data in the file, it just checks the file name.
        /// </summary>
        /// <param name="groupId">The group identifier grouping the object.</param>
        /// <param name="name">The name of the object for which to check for.</param>
        /// <returns><c>true</c> if the object exists within the group, <c>false</c> otherwise.</returns>
        public static bool Exists(H5GroupId groupId, string name)
        {
            // The 0 stands for the default link access property list. Only the link name is looked
            // up; the object it points to is not opened.
            return H5L.H5Lexists(groupId.Id, name, 0) > 0;
        }


        /// <summary>
        /// Indicates a group exists.
        /// NOTE: this function does not properly check data in the file, it just checks the file name.
        /// </summary>
        /// <param name="parentGroupId">The group identifier grouping the object.</param>
        /// <param name="groupName">The name of the object for which to check for.</param>
        /// <returns><c>true</c> if the group exists within the parent group, <c>false</c> otherwise.</returns>
        public static bool GroupExists(H5GroupId parentGroupId, string groupName)
        {
            // The link is checked first because H5O.Open would throw for a name that does not
            // exist.
            if (H5L.H5Lexists(parentGroupId.Id, groupName, 0) <= 0)
            {
                return false;
            }
            // double check by opening the item
            var groupObj = H5O.Open(parentGroupId, groupName);
            // The object is closed before the type is compared, so the handle is released whether
            // the answer is true or false.
            var type = H5I.GetType(groupObj);
            H5O.Close(groupObj);
            // A name that exists but points to a dataset or datatype gives false, not an
            // exception.
            return (H5I.ObjectType.GROUP == type);
        }

        /// <summary>
        /// Indicates a group exists.
        /// NOTE: this function does not properly check data in the file, it just checks the file name.
        /// </summary>
        /// <param name="parentGroupId">The group identifier grouping the dataset.</param>
        /// <param name="datasetName">The name of the object for which to check for.</param>
        /// <returns><c>true</c> if the dataset exists within the group, <c>false</c> otherwise.</returns>
        public static bool DatasetExists(H5GroupId parentGroupId, string datasetName)
        {
            // The link is checked first so a missing name returns false instead of making H5O.Open
            // throw.
            if (H5L.H5Lexists(parentGroupId.Id, datasetName, 0) <= 0)
            {
                return false;
            }
            // double check by opening the item
            var datasetObj = H5O.Open(parentGroupId, datasetName);
            // The handle is closed before the comparison, so it is released for both outcomes.
            var type = H5I.GetType(datasetObj);
            H5O.Close(datasetObj);
            return (H5I.ObjectType.DATASET == type);
        }

        /// <summary>
        /// Renames a link within an HDF5 file.
        /// </summary>
        /// <param name="sourceParentId">Source location id.</param>
        /// <param name="sourceLinkName">Original link name.</param>
        /// <param name="destinationParentId">Destination location id.</param>
        /// <param name="destLinkName">New link name.s</param>
        /// <returns>>= zero, negative on failure</returns>
        /// <exception cref="HDF5Exception">
        /// H5Lmove failed in HDF5.
        /// </exception>
        public static int Move(H5Id sourceParentId, string sourceLinkName, H5Id destinationParentId, string destLinkName)
        {
            // Both property lists are the library defaults. The source and destination may be
            // different groups, which moves the link between them.
            int result = H5Lmove(
                sourceParentId.Id, sourceLinkName,
                destinationParentId.Id, destLinkName,
                0 /* H5P_DEFAULT */,
                0 /* H5P_DEFAULT */);
            if (result < 0)
            {
                // according to the native module, this can fail when the source does not match
                // any valid objects in the file.
                throw new HDF5Exception("H5Lmove failed in HDF5.");
            }
            // Only non-negative values get here, because negative results throw above.
            return result;
        }

        /// <summary>
        /// Copies a data object.
        /// </summary>
        /// <param name="sourceParentId">Source location id.</param>
        /// <param name="sourceLinkName">Original link name.</param>
        /// <param name="destinationParentId">Destination location id.</param>
        /// <param name="destLinkName">New link name.s</param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="HDF5Exception">
        /// H5Lcopy failed in HDF5.
        /// </exception>
        public static int Copy(H5Id sourceParentId, string sourceLinkName, H5Id destinationParentId, string destLinkName)
        {
            // This copies the link, not the object's data, so both names end up referring to the
            // same object. H5O.Copy duplicates the object itself.
            int result = H5Lcopy(
                sourceParentId.Id, sourceLinkName,
                destinationParentId.Id, destLinkName,
                0 /* H5P_DEFAULT */,
                0 /* H5P_DEFAULT */);
            if (result < 0)
            {
                // according to the native module, this can fail when the source does not match
                // any valid objects in the file.
                throw new HDF5Exception("H5Lcopy failed in HDF5.");
            }
            // Only non-negative values get here. Failures have already thrown.
            return result;
        }

        /// <summary>
        /// Removes the specified link from a group or file.
        /// </summary>
        /// <param name="locationId">The location id of the target to delete.</param>
        /// <param name="linkName">Name of the link to be removed</param>
        /// <param name="propertyListId">Link access property list.</param>
        /// <exception cref="HDF5Exception">
        /// H5Ldelete failed in HDF5.
        /// </exception>
        public static void Delete(H5Id locationId, string linkName, H5PropertyListId propertyListId = null)
        {
            // When no property list is given, the default (0) link access list is used.
            propertyListId = propertyListId ?? new H5PropertyListId(0 /* H5P_DEFAULT */);
            // Only the named link is removed. Other links to the same object are left in place.
            if (H5Ldelete(locationId.Id, linkName, propertyListId.Id) < 0)
            {
                throw new HDF5Exception("H5Ldelete failed in HDF5.");
            }
        }

    }
}
