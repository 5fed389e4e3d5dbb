/*
 * Wraps the integer error stack id that H5E.CurrentStack returns and H5E.NumberOfMessages reads.
 */
namespace Melviren.HDF5.Interop
{
    public class H5ErrorMessageId : H5Id
    {
        public H5ErrorMessageId(int h5Id) :
            base(h5Id)
        {
        }
    }
}
