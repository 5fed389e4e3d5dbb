namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// Used to interface with data space objects.
    /// </summary>
    public class H5DataSpaceId : H5Id
    {
        /// <summary>
        /// Wraps a data space handle, for example the one H5A.GetSpace returns.
        /// </summary>
        public H5DataSpaceId(int h5Id) :
            base(h5Id)
        {
        }
    }
}
