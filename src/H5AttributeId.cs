namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// Used to interface with attribute objects.
    /// </summary>
    public class H5AttributeId : H5Id
    {
        /// <summary>
        /// Wraps an attribute handle from H5A.Create or H5A.Open.
        /// </summary>
        public H5AttributeId(int h5Id) :
            base(h5Id)
        {
        }
    }
}
