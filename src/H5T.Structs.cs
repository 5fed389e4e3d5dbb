namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// H5T: Datatype Interface. 
    /// </summary>
    public partial class H5T
    {

    }
}
