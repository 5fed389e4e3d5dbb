using System.Runtime.InteropServices;

namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// Provides HDF5 interface access to dataset objects.
    /// </summary>
    public class H5D
    {
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Dopen2(int loc_id, [MarshalAs(UnmanagedType.LPStr)] string name, int accessPropertyListId);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Dget_type(int dataset_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Dclose(int dataset_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Dcreate2(int loc_id, [MarshalAs(UnmanagedType.LPStr)] string name, int type_id, int space_id, int lcpl_id, int dcpl_id, int dapl_id);

        /// <summary>
        /// Opens an existing dataset.
        /// </summary>
        /// <param name="groupId">Identifier of the file or group within which the dataset is to be opened.</param>
        /// <param name="datasetName">Name of the dataset to be accessed. </param>
        /// <param name="propertyListId">Dataset access property list  </param>
        /// <returns>Returns a <see cref="H5DatasetId"/> representing the dataset.</returns>
        /// <exception cref="HDF5Exception">Thrown if H5Dopen2 fails.</exception>
        public static H5DatasetId Open(H5GroupId groupId, string datasetName, H5PropertyListId propertyListId = null)
        {
            // A null list becomes id 0, which is the library default access list.
            propertyListId = propertyListId ?? new H5PropertyListId(0);

            int h5Id = H5Dopen2(groupId.Id, datasetName, propertyListId.Id);
            if (h5Id < 0)
            {
                throw new HDF5Exception("H5Dopen failed in HDF5.");
            }
            else
            {
                return new H5DatasetId(h5Id);
            }
        }

        /// <summary>
        /// Closes the specified dataset.
        /// </summary>
        /// <param name="datasetId">Identifier of the dataset to be closed. </param>
        /// <exception cref="HDF5Exception">Thrown if H5Dclose fails.</exception>
        public static int Close(H5DatasetId datasetId)
        {
            // The native status is returned, and on success it is never negative.
            int h5Id = H5Dclose(datasetId.Id);
            if (h5Id < 0)
            {
                throw new HDF5Exception("H5Dclose failed in HDF5.");
            }

            return h5Id;
        }

        /// <summary>
        /// Returns an identifier for a copy of the datatype for a dataset.
        /// </summary>
        /// <param name="datasetId">Identifier of the dataset to be accessed.</param>
        /// <returns>Returns a <see cref="H5DataTypeId"/>.</returns>
        /// <exception cref="HDF5Exception">Thrown if H5Dget_type returns faults.</exception>
        /// <remarks>
        /// This function makes a copy of the datatype in the dataset and returns a
        /// new dataype identifier. Thus, H5Tclose() should be used to release
        /// resources once they are no longer being used.
        /// </remarks>
        public static H5DataTypeId GetDataType(H5DatasetId datasetId)
        {
            // The id refers to a copy of the type, and the caller owns and must close it.
            int typedId = H5Dget_type(datasetId.Id);
            if (typedId < 0)
            {
                throw new HDF5Exception("H5Dget_type failed in HDF5.");
            }

            return new H5DataTypeId(typedId);
        }
    }
}
