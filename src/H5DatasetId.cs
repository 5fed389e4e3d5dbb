namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// Used to interface with dataset objects.
    /// </summary>
    public class H5DatasetId : H5PrimaryDataObject
    {
        /// <summary>
        /// Wraps a dataset handle returned by H5Dopen2.
        /// </summary>
        public H5DatasetId(int h5Id) :
            base(h5Id)
        {
        }
    }
}
