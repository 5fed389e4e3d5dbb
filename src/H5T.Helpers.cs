using System;
using System.Collections.Generic;

namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// H5T: Datatype Interface. 
    /// </summary>
    public partial class H5T
    {
        /// <summary>
        /// Compound class: offers helper functionalities to create compound data structures.
        /// </summary>
        public class Compound
        {
            /// <summary>
            /// Create the compound data type.
            /// </summary>
            /// <param name="fieldNames">The field names.</param>
            /// <param name="fieldOffsets">The field offsets.</param>
            /// <param name="fieldTypes">The field types.</param>
            /// <param name="recordSize">The record size.</param>
            public static H5CompoundDataType Create (string[] fieldNames, UInt64[] fieldOffsets, H5DataTypeId[] fieldTypes, UInt64 recordSize)
            {
                // The compound type starts empty at recordSize bytes. Each member's offset plus
                // its size has to fit inside that record.
                int typeId; 
                // create type
                if ((typeId = H5Tcreate (Class.H5T_COMPOUND, recordSize)) < 0) {
                    throw new HDF5Exception ("H5Tcreate failed in HDF5.");
                }

                // insert members
                for (int ctr = 0; ctr < fieldNames.Length; ctr++) {
                    // The member types are copied into the compound type, so the caller keeps
                    // ownership of the ids in fieldTypes.
                    if (H5T.H5Tinsert (typeId, fieldNames [ctr], fieldOffsets [ctr], fieldTypes [ctr].Id) < 0) {
                        H5T.H5Tclose (typeId);
                        throw new HDF5Exception ("H5Tinsert failed in HDF5.");
                    }
                }

                // Builds the managed element types in the same order as fieldTypes. Position i
                // here describes member i of the record.
                var types = new List<Type> ();
                foreach (var id in fieldTypes) {
                    // Matching uses AreEqual rather than id equality, so a copied double, int or
                    // UTF-8 variable string type is still recognised.
                    if (H5T.AreEqual (H5T.NATIVE_DOUBLE, id)) {
                        types.Add (typeof(double));
                    }
                    else if (H5T.AreEqual (H5T.NATIVE_INT, id)) {
                        types.Add (typeof(int));
                    }
                    else if (H5T.AreEqual (H5T.UTF8_SV, id)) {
                        types.Add (typeof(string));
                    }
                    else {
                        // Only native double, native int and UTF-8 variable-length strings are
                        // supported. Any other member type closes the native compound type and
                        // throws.
                        H5T.H5Tclose (typeId);
                        throw new NotSupportedException ();
                    }
                }

                return new H5CompoundDataType (typeId, types);
            }
        }
    }
}
