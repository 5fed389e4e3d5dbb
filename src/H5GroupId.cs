namespace Melviren.HDF5.Interop
{
    /// <remarks>
    /// New HDF5 object ids should be added as a class here that extends
    /// this class.
    /// </remarks>
    public abstract class H5PrimaryDataObject : H5Id
    {
        /// <summary>
        /// Objects that can carry attributes derive from this class. H5A methods accept only this
        /// type, so attributes cannot be attached to plain data space or attribute ids at compile
        /// time.
        /// </summary>
        protected H5PrimaryDataObject(int h5Id) :
            base(h5Id)
        {
        }
    }

    /// <summary>
    /// Used to interface with group objects.
    /// </summary>
    public class H5GroupId : H5PrimaryDataObject
    {
        /// <summary>
        /// Wraps a group handle returned by H5Gcreate2 or H5Gopen2.
        /// </summary>
        public H5GroupId(int h5Id) :
            base(h5Id)
        {
        }
    }
}
