using System;

namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// H5 datatypes.
    /// </summary>
    public partial class H5T
    {
        /// <summary>
        /// All 64 bits are set, which equals UInt64.MaxValue (2^64 - 1). The native library reads
        /// this size as variable-length.
        /// </summary>
        public const UInt64 VARIABLE = UInt64.MaxValue;
    }
}
