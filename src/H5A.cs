using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// Provides HDF5 interface access to attribute objects associated with files, groups, datasets, and named data types.
    /// </summary>
    public class H5A
    {
        /// <summary>
        /// All imports name the Windows dll constant, regardless of what GetHdf5DllName returns for
        /// the current platform.
        /// </summary>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Aclose(int attr_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Acreate2(int loc_id, [MarshalAs(UnmanagedType.LPStr)] string attr_name, int type_id, int space_id, int acpl_id, int aapl_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Aget_space(int attr_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Aopen(int loc_id, [MarshalAs(UnmanagedType.LPStr)] string attr_name, int aapl_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        public static extern int H5Aread(int attr_id, int dtype_id, IntPtr buf);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        public static extern int H5Awrite(int attr_id, int dtype_id, IntPtr buf);

        /// <summary>
        /// The n argument is the start index and is updated by the native iteration, so it must be
        /// passed by reference.
        /// </summary>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Aiterate2(int loc_id, H5.Index index, H5.IterOrder order, ref Int64 n, [MarshalAs(UnmanagedType.FunctionPtr)] H5.IterationOperator op, IntPtr data);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Aexists(int loc_id, [MarshalAs(UnmanagedType.LPStr)] string name);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Adelete(int loc_id, [MarshalAs(UnmanagedType.LPStr)] string name);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Aget_type(int attr);

        /// <summary>
        /// Creates an attribute on an HDF5 object.
        /// </summary>
        /// <param name="groupId">The id of the object the attribute is attached to.</param>
        /// <param name="attributeName">Name of attribute to create.</param>
        /// <param name="dataTypeId">The data type of the attribute.</param>
        /// <param name="dataSpaceId">The data space of the attribute.</param>
        /// <returns>Returns an instance of <see cref="H5AttributeId"/>.</returns>
        /// <exception cref="HDF5Exception">Thrown if H5Acreate2 fails.</exception>
        public static H5AttributeId Create(H5PrimaryDataObject groupId, string attributeName, H5DataTypeId dataTypeId, H5DataSpaceId dataSpaceId)
        {
            // create attribute
            int h5Id = H5Acreate2(groupId.Id, attributeName, dataTypeId.Id, dataSpaceId.Id, 0, 0);
            // A negative id signals failure. A valid id must later be released with Close.
            if (h5Id < 0)
            {
                throw new HDF5Exception("H5Acreate2 failed in HDF5.");
            }
            else
            {
                return new H5AttributeId(h5Id);
            }
        }

        /// <summary>
        /// Opens an existing attribute.
        /// </summary>
        /// <param name="groupId">The id of the group or file containing the attribute.</param>
        /// <param name="attributeName">Name of attribute to open.</param>
        /// <returns>Returns an instance of <see cref="H5AttributeId"/>.</returns>
        /// <exception cref="HDF5Exception">Thrown if H5Aopen fails.</exception>
        public static H5AttributeId Open(H5PrimaryDataObject groupId, string attributeName)
        {
            // open attribute
            int h5Id = H5Aopen(groupId.Id, attributeName, 0);
            if (h5Id < 0)
            {
                throw new HDF5Exception("H5Aopen_by_name failed in HDF5.");
            }
            else
            {
                return new H5AttributeId(h5Id);
            }
        }

        /// <summary>
        /// Closes the specified HDF5 id attribute.
        /// </summary>
        /// <param name="attributeId">A reference to the H5AttributeId to close.</param>
        /// <exception cref="HDF5Exception">Thrown if H5Aclose fails.</exception>
        public static void Close(H5AttributeId attributeId)
        {
            if (H5Aclose(attributeId.Id) < 0)
            {
                throw new HDF5Exception("H5Aclose failed in HDF5.");
            }
        }

        /// <summary>
        /// Provides information about the attribute size and shape
        /// </summary>
        /// <param name="attributeId">The attribute identifier</param>
        /// <returns>Returns a <see cref="H5DataSpaceId"/>.</returns>
        public static H5DataSpaceId GetSpace(H5AttributeId attributeId)
        {
            int h5Id = H5Aget_space(attributeId.Id);
            if (h5Id < 0)
            {
                throw new HDF5Exception("H5Aget_space failed in HDF5.");
            }

            return new H5DataSpaceId(h5Id);
        }

        /// <summary>
        /// Write bytes to an attribute.
        /// </summary>
        [Obsolete("Use H5A.UTF8.Write or H5A.Reference.Write to write the attribute data.")]
        public static void Write()
        {
            throw new NotImplementedException("Use H5A.UTF8.Write to write the attribute data.");
        }

        /// <summary>
        /// Reads bytes from an attribute.
        /// </summary>
        [Obsolete("Use H5A.UTF8.Read or H5A.Reference.Write to read the attribute data.")]
        public static void Read()
        {
            throw new NotImplementedException("Use H5A.UTF8.Read to read the attribute data.");
        }

        /// <summary>
        /// Writes attribute data to an hdf5 compound attribute using the compound data type
        /// to create the space needed to transform the data into the hdf5 compound type.
        /// </summary>
        /// <param name="attributeId">The attribute id to write the data to.</param>
        /// <param name="h5CompoundDataType">The compound data type to use when creating the space needed. Also used to create the compound attriubte id.</param>
        /// <param name="compoundAttribute">The data to write to the compound attribute.</param>
        public static void Write(H5AttributeId attributeId, H5CompoundDataType h5CompoundDataType, object[,] compoundAttribute)
        {
            using (MarshalBLT marshaller = new MarshalBLT())
            {
                // The final false argument marks the buffer for writing. The marshaller owns the
                // buffer and frees it when the using block ends, so H5Awrite must finish inside
                // the block.
                IntPtr buffer = marshaller.Alloc(compoundAttribute, h5CompoundDataType.RecordStructure, false);

                // write attribute
                if (H5Awrite(attributeId.Id, h5CompoundDataType.Id, buffer) < 0)
                {
                    throw new HDF5Exception("H5Awrite failed in HDF5");
                }
            }
        }

        /// <summary>
        /// Reads attribute data from an hdf5 compound attribute using the compound data type
        /// to create the space needed to transform the data into the hdf5 compound type.
        /// </summary>
        /// <param name="attributeId">The attribute id to read the data from.</param>
        /// <param name="h5DataTypeId">The compound data type to use when creating the space needed. Also used to create the compound attriubte id.</param>
        /// <param name="compoundAttribute">The array the attribute data is read into.</param>
        public static void Read(H5AttributeId attributeId, H5CompoundDataType h5DataTypeId, ref object[,] compoundAttribute)
        {
            using (MarshalBLT marshaller = new MarshalBLT())
            {
                // The true argument marks the buffer for reading back into compoundAttribute.
                // Copy-back happens through the marshaller when it is disposed, so the array must
                // already have the attribute's record shape.
                IntPtr buffer = marshaller.Alloc(compoundAttribute, h5DataTypeId.RecordStructure, true);

                // read attribute
                if (H5Aread(attributeId.Id, h5DataTypeId.Id, buffer) < 0)
                {
                    throw new HDF5Exception("H5Aread failed in HDF5");
                }
            }
        }

        /// <summary>
        /// Reads attribute data from an hdf5 compound attribute using the compound data type
        /// to create the space needed to transform the data into the hdf5 compound type.
        /// </summary>
        /// <param name="attributeId">The attribute id to read the data from.</param>
        /// <param name="h5DataTypeId">The compound data type to use when creating the space needed. Also used to create the compound attriubte id.</param>
        /// <param name="compoundAttribute">The array the attribute data is read into.</param>
        /// <typeparam name="T">The type of data to be read.</typeparam>
        public static void Read<T>(H5AttributeId attributeId, H5CompoundDataType h5DataTypeId, ref T[] compoundAttribute)
        {
            using (MarshalBLT marshaller = new MarshalBLT())
            {
                // Strings need a pointer-per-element buffer, so they take a separate allocation
                // path from blittable element types.
                if (typeof(T).Equals(typeof(string)))
                {
                    // compoundAttribute is cast to string array here. This is only reached when T
                    // is string.
                    IntPtr buffer = marshaller.Alloc(compoundAttribute as string[], true);

                    // read attribute
                    if (H5Aread(attributeId.Id, h5DataTypeId.Id, buffer) < 0)
                    {
                        throw new HDF5Exception("H5Aread failed in HDF5");
                    }
                }
                else
                {
                    // Non-string element types go through the generic overload of Alloc.
                    IntPtr buffer = marshaller.Alloc(compoundAttribute);

                    // read attribute
                    if (H5Aread(attributeId.Id, h5DataTypeId.Id, buffer) < 0)
                    {
                        throw new HDF5Exception("H5Aread failed in HDF5");
                    }

                }
            }
        }


        /// <summary>
        /// Provides access to the HDF5 attribute data.
        /// </summary>
        public class UTF8
        {
            /// <summary>
            /// Writes UTF-8 character strings to the attribute.
            /// </summary>
            /// <param name="attributeId">The id of the attribute to write to.</param>
            /// <param name="buffer">The data that will be written.</param>
            /// <exception cref="ArgumentOutOfRangeException">Thrown the if the size of the attribute space is smaller than the size of the input buffer.</exception>
            /// <exception cref="HDF5Exception">Thrown if H5Awrite fails.</exception>
            public static void Write(H5AttributeId attributeId, string[] buffer)
            {
                // The UTF-8 variable-length string type from H5T is shared and is not closed here.
                H5DataTypeId typeId = H5T.UTF8_SV;
                Write(attributeId, typeId, buffer);
            }

            /// <summary>
            /// Writes UTF-8 character strings to the attribute.
            /// </summary>
            /// <param name="attributeId">The id of the attribute to write to.</param>
            /// <param name="typeId">The id of the data type.</param>
            /// <param name="buffer">The data that will be written.</param>
            /// <exception cref="ArgumentOutOfRangeException">Thrown the if the size of the attribute space is smaller than the size of the input buffer.</exception>
            /// <exception cref="HDF5Exception">Thrown if H5Awrite fails.</exception>
            public static void Write(H5AttributeId attributeId, H5DataTypeId typeId, string[] buffer)
            {
                // The element count of the attribute's space, for example 3 for a one-dimensional
                // space of length 3.
                H5DataSpaceId spaceId = H5A.GetSpace(attributeId);
                ulong npoints = H5S.GetSimpleExtentNPoints(spaceId);
                H5S.Close(spaceId);
                // Writing more strings than the space holds is rejected. A shorter buffer is
                // padded with empty strings, because the native write reads npoints of them.
                if (npoints < (ulong)buffer.Count())
                {
                    throw new ArgumentOutOfRangeException();
                }
                Array.Resize(ref buffer, (int)npoints);

                int ret;
                // The status is captured inside the block and checked after disposal, so the
                // native buffer is already released when the exception is thrown.
                using (MarshalBLT marshaller = new MarshalBLT())
                {
                    IntPtr buf = marshaller.Alloc<string>(buffer);
                    ret = H5A.H5Awrite(attributeId.Id, typeId.Id, buf);
                }

                // The exception is thrown after the marshaller has been disposed.
                if (ret < 0)
                {
                    throw new HDF5Exception("H5Awrite failed in HDF5.");
                }
            }

            /// <summary>
            /// Reads a UTF8 string value from an <see cref="H5AttributeId"/>.
            /// </summary>
            /// <param name="attributeId">The <see cref="H5AttributeId"/> to read.</param>
            /// <param name="buffer">Attribute data will be read from <paramref name="attributeId"/> into this array.</param>
            /// <remarks>The length of buffer must be equal to or greater then the dimensions of the attribute dataspace.</remarks>
            public static void Read(H5AttributeId attributeId, ref string[] buffer)
            {
                H5DataTypeId typeId = H5T.UTF8_SV;
                Read(attributeId, typeId, ref buffer);
            }

            /// <summary>
            /// Reads a UTF8 string value from an <see cref="H5AttributeId"/>.
            /// </summary>
            /// <param name="attributeId">The <see cref="H5AttributeId"/> to read.</param>
            /// <param name="typeId">The datatype id of the data.</param>
            /// <param name="buffer">Attribute data will be read from <paramref name="attributeId"/> into this array.</param>
            /// <remarks>The length of buffer must be equal to or greater then the dimensions of the attribute dataspace.</remarks>
            public static void Read(H5AttributeId attributeId, H5DataTypeId typeId, ref string[] buffer)
            {
                H5DataSpaceId spaceId = H5A.GetSpace(attributeId);
                ulong npoints = H5S.GetSimpleExtentNPoints(spaceId);
                H5S.Close(spaceId);
                // For reads the rule is reversed: the buffer must have at least as many slots as
                // the space has points, or the native read would overrun it.
                if (npoints > (ulong)buffer.Count())
                {
                    throw new ArgumentOutOfRangeException();
                }

                using (MarshalBLT marshaller = new MarshalBLT())
                {
                    // The true argument requests copy-back into buffer when the marshaller is
                    // disposed.
                    IntPtr buf = marshaller.Alloc(buffer, true);
                    if (H5A.H5Aread(attributeId.Id, typeId.Id, buf) < 0)
                    {
                        throw new HDF5Exception("H5Aread failed in HDF5.");
                    }
                }
            }
        }

        /// <summary>
        /// Provides access to reference data in an <see cref="H5AttributeId"/>.
        /// </summary>
        public class Reference
        {
            /// <summary>
            /// Writes a reference value to an attribute.
            /// </summary>
            /// <param name="attributeId">An <see cref="H5AttributeId"/>.</param>
            /// <param name="reference">The <see cref="H5R.Reference"/> to write to the attribute.</param>
            /// <exception cref="HDF5Exception"></exception>
            public static void Write(H5AttributeId attributeId, H5R.Reference reference)
            {
                // write attribute
                if (H5A.H5Awrite(attributeId.Id, H5T.STD_REF_OBJ.Id, reference.GCHandle.AddrOfPinnedObject()) < 0)
                {
                    throw new HDF5Exception("H5Awrite failed in HDF5");
                }
            }

            /// <summary>
            /// Reads the reference stored in the attribute.
            /// </summary>
            /// <param name="attributeId">An <see cref="H5AttributeId"/>.</param>
            /// <returns>Returns a reference.</returns>
            public static H5R.Reference Read(H5AttributeId attributeId)
            {
                // allocate space for attribute
                GCHandle attributeHandle = GCHandle.Alloc(0L, GCHandleType.Pinned);

                // get attribue value
                if (H5A.H5Aread(attributeId.Id, H5T.STD_REF_OBJ.Id, attributeHandle.AddrOfPinnedObject()) < 0)
                {
                    // On failure the pinned handle is freed. On success, ownership of the
                    // pinned 8-byte slot passes to the returned reference.
                    attributeHandle.Free();
                    throw new HDF5Exception("H5Aread failed in HDF5");
                }

                // return the reference
                return new H5R.Reference(attributeHandle, H5R.Type.H5R_OBJECT);
            }
        }

        /// <summary>
        /// Gets the list of attribute names on the object and adds them to the given attribute list.
        /// </summary>
        /// <param name="objectId">The object to iterate through.</param>
        /// <param name="attributeNames">The list that attribute names will be added to.</param>
        /// <returns>Returns the value returned by the attribute iteration.</returns>
        /// <exception cref="Exception">Thrown if H5Aiterate2 operation fails.</exception>
        public static int GetAttributeNames(H5PrimaryDataObject objectId, List<string> attributeNames)
        {
            // A null list is replaced locally, so the names collected into it are not visible to
            // the caller.
            if (attributeNames == null)
            {
                attributeNames = new List<string>();
            }

            // The delegate is held in a local for the whole call, so it cannot be collected while
            // native code calls back through it.
            H5.IterationOperator iteratorFunction = new H5.IterationOperator(
                (id, name, info, data) =>
                {
                    // Names are appended in ascending name order, after any entries already in the
                    // list.
                    attributeNames.Add(name);
                    // Returning 0 continues the iteration over every attribute.
                    return 0;
                }
            );

            // make iteratible over group children
            Int64 n = 0;
            // Starting at index 0 visits all attributes. The last argument passes no client data,
            // because the closure captures the list.
            int err = H5Aiterate2(objectId.Id, H5.Index.NAME, H5.IterOrder.INC, ref n, iteratorFunction, IntPtr.Zero);
            if (err < 0)
            {
                throw new Exception("H5Aiterate2 failed in HDF5.");
            }
            // Only zero or a positive value reaches this line. With the callback always returning
            // 0, this is 0.
            return err;
        }

        /// <summary>
        /// Determines whether an attribute with a given name exists on an object.
        /// </summary>
        /// <param name="objectId">The object to check for the attribute</param>
        /// <param name="name">The name of the attribute to check for</param>
        /// <returns>Returns <c>true</c> if the attribute exists, otherwise returns <c>false</c></returns>
        public static bool Exists(H5PrimaryDataObject objectId, string name)
        {
            return H5Aexists(objectId.Id, name) > 0;
        }

        /// <summary>
        /// Removes an attribute.
        /// </summary>
        /// <param name="objectId">The object to delete the attribute from.</param>
        /// <param name="name">The name of the attribute to delete.</param>
        /// <exception cref="HDF5Exception">Thrown if H5Adelete operation fails.</exception>
        public static int Delete(H5PrimaryDataObject objectId, string name)
        {
            // The attribute must not be open elsewhere for the deletion to be meaningful. A
            // negative status throws.
            int err = H5Adelete(objectId.Id, name);
            if (err < 0)
            {
                throw new HDF5Exception("H5Adelete failed in HDF5.");
            }

            return err;

        }

        /// <summary>
        /// Gets the datatype of the given H5Attribute.
        /// </summary>
        /// <param name="attributeId">An H5AttributeId</param>
        /// <returns>Returns an <see cref="H5DataTypeId"/>.</returns>
        public static H5DataTypeId GetDataType(H5AttributeId attributeId)
        {
            // The returned type id is a new handle that the caller should close.
            int type_id = H5Aget_type(attributeId.Id);
            if (type_id < 0)
            {
                throw new HDF5Exception("H5Aget_type failed in HDF5.");
            }

            return new H5DataTypeId(type_id);
        }
    }
}
