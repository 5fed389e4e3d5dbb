namespace Melviren.HDF5.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class H5I.
    /// </summary>
    public class H5I
    {
        /// <summary>
        /// Enum ObjectType
        /// </summary>
        public enum ObjectType
        {
            /// <summary>
            /// These numbers mirror the native identifier type codes and are compared directly
            /// against what H5Iget_type returns, so they must not be renumbered. FILE starts at 1
            /// and the members after it count up by one.
            /// </summary>
            UNINIT = -2,     /*uninitialized type      */
            BADID = -1,      /*invalid Type            */
            FILE = 1,        /*type ID for File objects*/
            GROUP,       /*type ID for Group objects*/
            DATATYPE,    /*type ID for Datatype objects*/
            DATASPACE,   /*type ID for Dataspace objects*/
            DATASET,           /*type ID for Dataset objects*/
            ATTR,              /*type ID for Attribute objects*/
            REFERENCE,         /*type ID for Reference objects*/
            VFL,               /*type ID for virtual file layer*/
            GENPROP_CLS,       /*type ID for generic property list classes*/
            GENPROP_LST,       /*type ID for generic property lists*/
            ERROR_CLASS,       /*type ID for error classes*/
            ERROR_MSG,         /*type ID for error messages*/
            ERROR_STACK,       /*type ID for error stacks*/

            /* Number of library types, MUST BE LAST! */
            NTYPES
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="obj_id">The object identifier.</param>
        /// <returns>ObjectType.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern ObjectType H5Iget_type(int obj_id);

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <param name="obj_id">The object identifier.</param>
        /// <param name="buf">The buf.</param>
        /// <param name="sizeOfBuffer">The size.</param>
        /// <returns>System.Int32.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Iget_name(int obj_id, IntPtr buf, int sizeOfBuffer);

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="id">The id for which to get the type.</param>
        /// <returns>Melviren.HDF5.Interop.H5I.ObjectType.</returns>
        public static ObjectType GetType(H5Id id)
        {
            // Only the raw integer handle is passed. A closed or unknown handle is reported as
            // BADID rather than raising an exception.
            return H5Iget_type(id.Id);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        [Obsolete("Use H5I.UTF8.GetName to get the name.")]
        public static void GetName()
        {
            // This always throws. It only points callers that use the parameterless name to the
            // UTF8 variant.
            throw new NotImplementedException("Use H5I.UTF8.GetName to get the name.");
        }

        /// <summary>
        /// Class UTF8.
        /// </summary>
        public class UTF8
        {
            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <param name="id">The id for the name.</param>
            /// <returns>System.String.</returns>
            /// <exception cref="HDF5Exception">
            /// H5Aread failed in HDF5.
            /// </exception>
            public static string GetName(H5Id id)
            {
                string result = string.Empty;
                using (var m = new MarshalBLT())
                {
                    // Calling with a null buffer and a size of zero only asks for the length of
                    // the name. That length excludes the terminating zero.
                    int size = H5I.H5Iget_name(id.Id, IntPtr.Zero, 0);
                    if (size < 0)
                    {
                        throw new HDF5Exception("H5Iget_name failed in HDF5.");
                    }
                    // The buffer holds size characters plus one for the terminating zero the
                    // native side writes. For example, a 5-byte name gets a 6-slot buffer.
                    string str = new string(' ', size) + "\0"; // the + \0 is to give c some room
                    IntPtr ptr = m.Alloc(str);
                    // The size passed includes the terminator slot. Passing only size would make
                    // the native side cut off the last character to fit its zero.
                    if (H5I.H5Iget_name(id.Id, ptr, size + 1) < 0)
                    {
                        throw new HDF5Exception("H5Aread failed in HDF5.");
                    }
                    // The string must be read inside the using block, because the memory allocated
                    // by m is released when the block ends.
                    result = MarshalUtility.PtrToStringUTF8(ptr);
                }
                return result;
            }
        }

    }

}
