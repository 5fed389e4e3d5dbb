namespace Melviren.HDF5.Interop
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class H5S.
    /// </summary>
    public class H5S
    {

        /// <summary>
        /// The unlimited
        /// </summary>
        public static ulong UNLIMITED = ulong.MaxValue;

        /// <summary>
        /// A null maxdims tells the library that each maximum equals the current size, so the
        /// dataspace cannot grow.
        /// </summary>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Screate_simple(int rank, ulong[] dims, ulong[] maxdims);

        /// <summary>
        /// Returns a negative value when the id is not an open dataspace.
        /// </summary>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Sclose(int space_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern long H5Sget_simple_extent_npoints(int space_id);
        
        /// <summary>
        /// Both arrays may be null. The call then reports only the rank.
        /// </summary>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Sget_simple_extent_dims(int space_id, [In, Out] ulong[] dims, [In, Out] ulong[] maxdims);
       
        /// <summary>
        /// Gets the h5 space id object.
        /// </summary>
        /// <value>The h5 space id object.</value>
        public static H5DataSpaceId H5R_OBJECT_SPACE { get { return new H5DataSpaceId(-1); } }
        
        /// <summary>
        /// Creates the specified H5DataSpaceId instance by calling
        /// H5S.create_simple; this is a convenience method as the
        /// maximum dimensions for a compound object space is always
        /// one-dimensional and a single number.
        /// </summary>
        /// <param name="numRecords">The number of records.</param>
        public static H5DataSpaceId CompoundDataSpace(ulong numRecords)
        {
            // This makes a fixed-size rank-1 space. For example, 100 records gives a single
            // dimension of 100 elements.
            return H5S.create_simple(1 /* rank: dimensions */, new ulong[] { numRecords }/* current dims */, null /* max dims */);
        }

        /// <summary>
        /// Creates a new simple dataspace and opens it for access.
        /// </summary>
        /// <param name="numberOfDimensions">Number of dimensions of dataspace</param>
        /// <param name="sizeOfEachDimension">Size of the dimension.</param>
        /// <param name="maximumSizeOfEachDimension">Maximum size of the dimension.</param>
        /// <returns>H5SpaceId</returns>
        /// <exception cref="HDF5Exception">
        /// H5Screate_simple failed in HDF5.
        /// </exception>
        public static H5DataSpaceId create_simple(int numberOfDimensions, ulong[] sizeOfEachDimension, ulong[] maximumSizeOfEachDimension = null)
        {
            // The library version is checked before any dataspace is created.
            H5.CheckVersion();
            // Each array must hold at least numberOfDimensions entries. UNLIMITED in maxdims lets
            // that dimension grow.
            int result = H5Screate_simple(numberOfDimensions, sizeOfEachDimension, maximumSizeOfEachDimension);
            if (result < 0)
            {
                throw new HDF5Exception("H5Screate_simple failed in HDF5.");
            }
            return new H5DataSpaceId(result);
        }

        /// <summary>
        /// Terminates access to a dataspace.
        /// </summary>
        /// <param name="spaceId">H5 dataspace id</param>
        /// <exception cref="HDF5Exception">
        /// H5Sclose failed in HDF5.
        /// </exception>
        public static void Close(H5DataSpaceId spaceId)
        {
            // Each dataspace id must be closed exactly once. Closing it a second time gives a
            // negative result and throws.
            if(H5Sclose(spaceId.Id) < 0)
            {
                throw new HDF5Exception("H5Sclose failed in HDF5.");
            }
        }

        /// <summary>
        /// Determines the number of elements in a dataspace.
        /// </summary>
        /// <param name="spaceId">H5 dataspace id.</param>
        /// <returns>The number of elements in the dataspace, zero (0) if the dataspace is empty.</returns>
        public static ulong GetSimpleExtentNPoints(H5DataSpaceId spaceId)
        {
            // An empty dataspace gives 0. For dims of 3 by 4, the result is 12.
            long result = H5Sget_simple_extent_npoints(spaceId.Id);
            if (result < 0)
            {
                throw new HDF5Exception("H5Sget_simple_extent_npoints failed in HDF5.");
            }
            return (ulong)result;
        }


        /// <summary>
        /// Retrieves dataspace dimension size and maximum size.
        /// </summary>
        /// <param name="spaceId">H5 dataspace id</param>
        /// <param name="dimensions">Size of the dimensions.</param>
        /// <param name="maximumDimensions">Maximum size of the dimensions.</param>
        /// <returns>The number of dimensions.</returns>
        /// <exception cref="HDF5Exception">
        /// H5Sget_simple_extent_dims failed in HDF5.
        /// </exception>
        public static int GetSimpleExtentDims(H5DataSpaceId spaceId, out ulong[] dimensions, out ulong[] maximumDimensions)
        {
            // The first call passes null arrays, so it only returns the rank, which is used to
            // size the arrays. A scalar space has rank 0 and gives empty arrays.
            int dimLen = H5Sget_simple_extent_dims(spaceId.Id, null, null);
            if (dimLen < 0)
            {
                throw new HDF5Exception("H5Sget_simple_extent_dims failed in HDF5.");
            }
            dimensions = new ulong[dimLen];
            maximumDimensions = new ulong[dimLen];
            // The second call fills both arrays. Its return value is the rank again.
            int result = H5Sget_simple_extent_dims(spaceId.Id, dimensions, maximumDimensions);
            if (result < 0)
            {
                throw new HDF5Exception("H5Sget_simple_extent_dims failed in HDF5.");
            }
            return result;
        }
    }
}
