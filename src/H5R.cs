namespace Melviren.HDF5.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class H5R.
    /// </summary>
    public class H5R
    {
        /// <summary>
        /// Enum Type
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// These values must match the native reference type codes because they are passed
            /// straight to H5Rcreate and H5Rdereference.
            /// </summary>
            H5R_BADTYPE = -1,   /**< invalid Reference Type         */
            H5R_OBJECT,         /**< Object reference               */
            H5R_DATASET_REGION, /**< Dataset Region Reference       */
            H5R_MAXTYPE         /**< highest type (Invalid as true type) */
        }

        /// <summary>
        /// Class Reference.
        /// </summary>
        public class Reference : IDisposable
        {
            /// <summary>
            /// This flag makes repeated Dispose calls, including the finalizer after an explicit
            /// Dispose, do nothing.
            /// </summary>
            private bool disposedValue = false;

            /// <summary>
            /// Gets the gc handle.
            /// </summary>
            /// <value>The gc handle.</value>
            public GCHandle GCHandle { get; private set; }
            /// <summary>
            /// Gets the type.
            /// </summary>
            /// <value>The type.</value>
            public Type Type { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="Reference" /> class.
            /// </summary>
            /// <param name="gcHandle">The gc handle.</param>
            /// <param name="type">The type.</param>
            internal Reference(GCHandle gcHandle, Type type)
            {
                this.GCHandle = gcHandle;
                this.Type = type;
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    // A default GCHandle, such as the one in InvalidReference, is never allocated,
                    // so this check avoids freeing it.
                    if(this.GCHandle.IsAllocated) // kinda handy if they call us twice
                    {
                        this.GCHandle.Free();
                    }
                    
                    disposedValue = true;
                }
            }

            /// <summary>
            /// Finalizes an instance of the <see cref="Reference"/> class.
            /// </summary>
            ~Reference()
            {
               // The finalizer touches only the handle, so the pinned memory is released even if
               // Dispose is never called.
               Dispose(false);
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            void IDisposable.Dispose()
            {
                Dispose(true);
                // After an explicit dispose the finalizer is not needed, because the handle has
                // already been freed.
                GC.SuppressFinalize(this);
            }
        }


        /// <summary>
        /// Invalids the reference.
        /// </summary>
        public static Reference InvalidReference = new Reference(new GCHandle(), H5R.Type.H5R_BADTYPE);

        /// <summary>
        /// Creates the specified HDF5 reference to an object or a region within a dataset. 
        /// H5R.H5Rcreate is used to create references, so that a reference returned from an
        /// H5R.H5Rdereference (non-null) can be passed into H5R.H5Rcreate to create an
        /// identical reference.
        /// </summary>
        /// <param name="refPtr">An IntPtr passed to the DLL that can be marshalled
        /// to an H5R.Reference type struct.</param>
        /// <param name="loc_id">Identifier for of the file or group containing the object
        /// being referenced or the dataset containing the region being reference</param>
        /// <param name="name">Name of the object or region being referenced.</param>
        /// <param name="ref_type">Type of reference.(object or region)</param>
        /// <param name="space_id">Dataspace identifier with selection.</param>
        /// <returns>Zero on success, negative on failure.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Rcreate(IntPtr /* H5R.Reference* */ refPtr, int loc_id, [MarshalAs(UnmanagedType.LPStr)] string name, H5R.Type ref_type, int space_id);

        /// <summary>
        /// Dereferences an HDF5 reference.
        /// </summary>
        /// <param name="id">identifier of the location containing the reference</param>
        /// <param name="ref_type">Reference types are specified in the predefined enumerated type H5R.Type.
        /// Current types are:<br />
        /// H5.Type.H5R_OBJECT = 0 for Object references <br />
        /// H5.Type.H5R_DATASET_REGION = 1 for Dataset Region references<br />
        /// H5.Type.H5R_MAXTYPE = 2 for termination of the enumerated variable list </param>
        /// <param name="_ref">Reference to open.</param>
        /// <returns>Valid H5 idenitifier on success, negative on failure.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Rdereference(int id, H5R.Type ref_type, IntPtr _ref);

        /// <summary>
        /// Given a reference to an object, H5Rget_obj_type2 returns the type of the object 
        /// pointed to by the reference in the out parameter. 
        /// This function is useful for checking the type of HDF5 object a reference points to.
        /// </summary>
        /// <param name="id">Identifier of the location containing the reference.</param>
        /// <param name="ref_type">Reference types are specified in the predefined enumerated H5R.Type.
        /// Current types are:<br />
        /// H5.Type.H5R_OBJECT = 0 for Object references <br />
        /// H5.Type.H5R_DATASET_REGION = 1 for Dataset Region references<br />
        /// H5.Type.H5R_MAXTYPE = 2 for termination of the enumerated variable list</param>
        /// <param name="refPtr">Reference to query.</param>
        /// <param name="obj_type">Type of referenced object.</param>
        /// <returns>Return value is zero (0) on success, negative on failure.</returns>
        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Rget_obj_type2(int id, H5R.Type ref_type, IntPtr /* H5R.Reference* */ refPtr, out H5O.Type obj_type);

        /// <summary>
        /// Creates the specified HDF5 reference to an object.
        /// </summary>
        /// <param name="objectLocation">Identifier of location being referenced</param>
        /// <param name="objectName">Name of the object or region being referenced.</param>
        /// <param name="refType">Type of reference (H5R.Type.H5R_OBJ)</param> 
        /// <param name="spaceId">spaceId Dataspace identifier with selection.</param>
        /// <returns>H5R.Reference.</returns>
        /// <exception cref="HDF5Exception">
        /// H5Rcreate failed in HDF5
        /// </exception>
        public static Reference Create(H5Id objectLocation, string objectName, H5R.Type refType = H5R.Type.H5R_OBJECT, H5DataSpaceId spaceId = null)
        {
            // When no dataspace is given, the object-reference space (id -1) is used.
            spaceId = spaceId ?? H5S.H5R_OBJECT_SPACE;

            // weirdness caused by the "enum | int" closed parameter set
            if (refType == Type.H5R_OBJECT && spaceId.Id != H5S.H5R_OBJECT_SPACE.Id)
            {
                // Region references may carry any dataspace, but object references must use the -1
                // space.
                throw new HDF5Exception("An object reference may only use H5DataSpaceId.H5R_OBJECT");
            }

            // The memory is pinned so native code can write the reference to a fixed address: 8 bytes
            // for an object reference, 12 for a region reference. The returned Reference takes
            // ownership and frees the handle.
            GCHandle refHandle = GCHandle.Alloc(new byte[refType == Type.H5R_DATASET_REGION ? 12 : 8], GCHandleType.Pinned);
            if (H5Rcreate(refHandle.AddrOfPinnedObject(), objectLocation.Id, objectName, refType, spaceId.Id) < 0)
            {
                refHandle.Free();
                throw new HDF5Exception("H5Rcreate failed in HDF5");
            }
            // The handle is owned by the Reference from here on. Disposing it invalidates the
            // reference bytes.
            return new Reference(refHandle, refType);
        }

        /// <summary>
        /// Given a reference to some ,H5Rdereference opens the group, dataset, or named datatype pointed
        /// to by the reference for the given Reference.
        /// </summary>
        /// <param name="objectId">Any Object Id</param>
        /// <param name="objectReference">The object reference.</param>
        /// <returns>Identifier of the open object(and closed the dereferenced object)</returns>
        /// <exception cref="HDF5Exception">
        /// H5Rdereference failed in HDF5
        /// </exception>
        public static H5PrimaryDataObject Open(H5Id objectId, Reference objectReference)
        {
            // This starts negative so that the failure check reads the value returned by the
            // native call.
            int dereference = -1;
            // The reference must not have been disposed, because AddrOfPinnedObject needs an
            // allocated handle.
            if ((dereference = H5R.H5Rdereference(objectId.Id, objectReference.Type, objectReference.GCHandle.AddrOfPinnedObject())) < 0)
            {
                throw new HDF5Exception("H5Rdereference failed in HDF5");
            }
            
            // The type is asked for from the same reference, and it decides which id wrapper class
            // is returned for the opened handle.
            switch (H5R.GetObjectType(objectId, objectReference))
            {
                case H5O.Type.H5O_TYPE_GROUP:
                    return new H5GroupId(dereference);
                case H5O.Type.H5O_TYPE_DATASET:
                    return new H5DatasetId(dereference);
                case H5O.Type.H5O_TYPE_NAMED_DATATYPE:
                    return new H5DataTypeId(dereference);
            }
            // An unknown type comes through as -1 and reaches this throw.
            throw new HDF5Exception("H5Rdereference failed in HDF5");
        }

        /// <summary>
        /// Given a reference to an object, H5Rget_obj_type2 returns the type of
        /// the object pointed to by the reference in the out parameter. This
        /// function is useful for checking the type of HDF5 object a
        /// reference points to.
        /// </summary>
        /// <param name="objectId">The id of the object.</param>
        /// <param name="objectReference">The object reference.</param>
        /// <returns>O.Type.</returns>
        /// <exception cref="HDF5Exception">H5Rget_obj_type2 failed in HDF5</exception>
        public static H5O.Type GetObjectType(H5Id objectId, Reference objectReference)
        {
            // This starts as UNKNOWN, but it is overwritten by the out parameter on success.
            H5O.Type refType = H5O.Type.H5O_TYPE_UNKNOWN;
            // The reference must still be allocated, and its Type must match the type it was
            // created with.
            if (H5R.H5Rget_obj_type2(objectId.Id, objectReference.Type, objectReference.GCHandle.AddrOfPinnedObject(), out refType) < 0)
            {
                throw new HDF5Exception("H5Rget_obj_type2 failed in HDF5");
            }
            return refType;
        }
    }
}
