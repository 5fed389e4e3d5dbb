using System;
using System.Collections.Generic;
using System.Linq;

namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// Used to interface with data type objects.
    /// </summary>
    public class H5DataTypeId : H5PrimaryDataObject
    {
        /// <summary>
        /// Also used for the shared predefined types exposed by H5T, so not every instance should
        /// be closed by the caller.
        /// </summary>
        public H5DataTypeId(int h5Id) :
            base(h5Id)
        {
        }
    }

    /// <summary>
    /// Used to interface with compound data type objects.
    /// </summary>
    public class H5CompoundDataType : H5DataTypeId
    {
        /// <summary>
        /// Lists the managed type of each field of one record, in field order. MarshalBLT uses it
        /// to lay out the buffer for compound attribute reads and writes.
        /// </summary>
        public Type[] RecordStructure { get; }

        /// <summary>
        /// The field types must match the native compound type's members in count and order,
        /// otherwise the buffer layout and the native layout disagree.
        /// </summary>
        public H5CompoundDataType(int h5Id, IEnumerable<Type> recordStructure) :
            base(h5Id)
        {
            // An array argument is kept as the same instance rather than copied, so later changes
            // to that array by the caller are seen here. Any other sequence is copied once into a
            // new array.
            RecordStructure = recordStructure as Type[] ?? recordStructure.ToArray();
        }
    }
}
