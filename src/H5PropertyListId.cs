/*
 * Wraps a property list id; H5D.Open creates one holding 0 when the caller passes none.
 */
namespace Melviren.HDF5.Interop
{
    public class H5PropertyListId : H5Id
    {
        public H5PropertyListId(int h5Id) :
            base(h5Id)
        {
        }
    }
}
