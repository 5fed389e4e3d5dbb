namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// Base for every typed handle in this library. It only carries the raw integer the native
    /// library returned, and it owns no native resource of its own. Closing must be done through
    /// the matching H5A, H5D, H5F or H5G Close call.
    /// </summary>
    public class H5Id
    {
        /// <summary>
        /// An identifier is a unique integer index.
        /// All HDF5 applications must first obtain a valid identifier in order to access 
        /// HDF5 data stored within a file.
        /// </summary>
        /// <param name="h5Id">An integer insexer.</param>
        internal H5Id(int h5Id)
        {
            // The value is stored as given, with no range check. Callers in this library only
            // construct ids after checking that the native return value is not negative.
            Id = h5Id;
        }

        /// <summary>
        /// The integer index.
        /// </summary>
        public int Id { get; private set; }
    }

    /// <summary>
    /// Used to interface with file objects.
    /// </summary>
    public class H5FileId : H5Id
    {
        /// <summary>
        /// Public so that callers can wrap an integer file handle from elsewhere. Nothing checks
        /// that the integer really refers to an open file.
        /// </summary>
        public H5FileId(int h5Id) :
            base(h5Id)
        {
        }
    }
}
