namespace Melviren.HDF5.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class H5P.
    /// </summary>
    public static class H5P
    {
        /// <summary>
        /// This is 0, the value the other wrappers pass as the default property list.
        /// </summary>
        public const int DEFAULT = 0;

        /// <summary>
        /// Link creation properties.
        /// </summary>
        public enum LINK { /*lint +e(641) */
            /// <summary>
            /// These numbers only select a case in GetHDF5TypeId. They are not native identifiers.
            /// </summary>
            ACCESS_DEFAULT = 0,/*!< Default link access property list       */
            CREATE_DEFAULT = 1  /*!< Default link creation property list       */
        }

        public enum DATASET
        { /*lint +e(641) */

            /** properties for dataset creation **/
            CREATE_DEFAULT = 0,

            /** Default dataset access property list class Root property list for all dataset access property lists           **/
            ACCESS_DEFAULT = 1,

            /** Default dataset xfer property list class Root property list for all dataset transfer properties lists         **/
            XFER_DEFAULT = 2
        }
        
        // The names defined were obtained from scouring the HDF5 headers, nothing official
        /// <summary>
        /// Gets the HDF5 type identifier.
        /// </summary>
        /// <param name="hdf5TypeEnum">The HDF5 type enum.</param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public static int GetHDF5TypeId(DATASET hdf5TypeEnum)
        {
            // Each member maps to an exported global symbol name. Any value outside the listed
            // members throws.
            switch (hdf5TypeEnum)
            {
                case DATASET.ACCESS_DEFAULT:
                    return H5P.GetHDF5TypeId("H5P_LST_DATASET_ACCESS_g");
                case DATASET.CREATE_DEFAULT:
                    return H5P.GetHDF5TypeId("H5P_LST_DATASET_CREATE_g");
                case DATASET.XFER_DEFAULT:
                    return H5P.GetHDF5TypeId("H5P_LST_DATASET_XFER_g");
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the HDF5 type identifier.
        /// </summary>
        /// <param name="hdf5TypeEnum">The HDF5 type enum.</param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public static int GetHDF5TypeId(LINK hdf5TypeEnum)
        {
            switch (hdf5TypeEnum)
            {
                case LINK.ACCESS_DEFAULT:
                    return H5P.GetHDF5TypeId("H5P_LST_LINK_ACCESS_g");
                case LINK.CREATE_DEFAULT:
                    return H5P.GetHDF5TypeId("H5P_LST_LINK_CREATE_g");
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the HDF5 type identifier.
        /// </summary>
        /// <param name="hdfTypeIdString">The HDF5 type identifier string.</param>
        /// <returns>System.Int32.</returns>
        internal static int GetHDF5TypeId(string hdfTypeIdString)
        {
            // The library is loaded and freed on every call. Load counting keeps a library that is
            // already in use resident.
            IntPtr lib = PInvokeUtility.LoadLibrary(H5.GetHdf5DllName());
            if (lib != IntPtr.Zero)
            {
                // These exported names are global variables that hold the default list ids. Their
                // address is read as data and never called.
                IntPtr typeId = PInvokeUtility.GetProcAddress(lib, hdfTypeIdString);
                // If the symbol is not exported, -1 is returned instead of an exception.
                int h5TypeId = -1;
                if (typeId != IntPtr.Zero)
                {
                    // Only 32 bits are read, which matches the int ids used throughout these
                    // wrappers.
                    h5TypeId = Marshal.ReadInt32(typeId);
                }
                PInvokeUtility.FreeLibrary(lib);
                return h5TypeId;
            }
            // Only a failed library load throws. A missing symbol was already handled by returning
            // -1.
            throw new Exception(string.Format("Failed to load library: {0}", PInvokeUtility.GetLastError()));
        }

    }
}
