using System;
using System.Runtime.InteropServices;


namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// H5T: Datatype Interface. 
    /// </summary>
    public partial class H5T
    {
        #region H5T Native Datatypes

        #region ObjectOriented Support

        /// <summary>
        /// These initializers run in textual order, so the C_S1 handle is set before
        /// UTF8_constructor copies it through the C_S1 property. Moving the UTF-8 fields above this
        /// block would make that copy read an unset handle.
        /// </summary>
        private static H5DataTypeId _h5TNativeInteger = GetNativeDataType (NativeDataType.NATIVE_INT);
        private static H5DataTypeId _h5TNativeDouble = GetNativeDataType (NativeDataType.NATIVE_DOUBLE);
        private static H5DataTypeId _h5TNativeCS1 = GetNativeDataType (NativeDataType.C_S1);
        private static H5DataTypeId _h5TNativeSTD_REF_OBJ = GetNativeDataType (NativeDataType.STD_REF_OBJ);
        /// <summary>
        /// Both UTF-8 types are created once and shared for the whole process. Closing either of
        /// them through Close invalidates it for every later caller.
        /// </summary>
        private static H5DataTypeId _h5TNativeExtUtf8 = UTF8_constructor ();
        private static H5DataTypeId _h5TNativeExtUtf8SV = UTF8_VS_constructor ();

        /// <summary>
        /// Native integer type.
        /// </summary>
        public static H5DataTypeId NATIVE_INT
        {
            get{ return _h5TNativeInteger; }
        }

        /// <summary>
        /// Native double type.
        /// </summary>
        public static H5DataTypeId NATIVE_DOUBLE
        {
            get{ return _h5TNativeDouble; }
        }

        /// <summary>
        /// Native C-string.
        /// </summary>
        public static H5DataTypeId C_S1
        {
            get{ return _h5TNativeCS1; }
        }

        /// <summary>
        /// Native STD_REF_OBJ
        /// </summary>
        public static H5DataTypeId STD_REF_OBJ
        {
            get{ return _h5TNativeSTD_REF_OBJ; }
        }

        /// <summary>
        /// UTF8 encoded C-string.
        /// </summary>
        public static H5DataTypeId UTF8_S1
        {
            get{ return _h5TNativeExtUtf8; }
        }

        /// <summary>
        /// UTF8 encoded variable string type.
        /// </summary>
        public static H5DataTypeId UTF8_SV
        {
            get{ return _h5TNativeExtUtf8SV; }
        }

        /// <summary>
        /// Function used to return a UTF8 encoded string type.
        /// </summary>
        /// <returns>UTF8 encoded string type.</returns>
        private static H5DataTypeId UTF8_constructor ()
        {       
            // Works on a copy so the shared C_S1 handle keeps its own character set. Setting the
            // set on C_S1 itself would turn every later plain C-string into UTF-8.
            H5DataTypeId _h5TNativeString = Copy (C_S1);
            // The return code is not checked here. A failure leaves the copy with the character
            // set it inherited from C_S1.
            H5Tset_cset (_h5TNativeString.Id, (int)CSET.UTF8);
            return _h5TNativeString;
        }

        /// <summary>
        /// Function used to return a UTF8 encoded variable string type.
        /// </summary>
        /// <returns>UTF8 encoded variable string type.</returns>
        private static H5DataTypeId UTF8_VS_constructor ()
        {   
            // Builds on a fresh UTF-8 copy rather than on UTF8_S1, so resizing it does not change
            // the fixed-size shared type.
            H5DataTypeId _h5TNativeString = UTF8_constructor ();
            // VARIABLE marks the size as variable-length instead of a byte count.
            H5Tset_size (_h5TNativeString.Id, VARIABLE);
            return _h5TNativeString;
        }
        #endregion ObjectOriented Support

        #region Native Support Functions
        /// <summary>
        /// Function used to get the Hdf5 native types in kernel 32 mode
        /// </summary>
        /// <returns>H5DataTypeId object containing the Id.</returns>
        /// <param name="nativeDataType">H5T.NativeDataType.</param>
        public static H5DataTypeId GetNativeDataType (NativeDataType nativeDataType)
        {
            // The library is loaded here only to find the exported global that holds each
            // predefined type id. It is released again before the method returns.
            IntPtr moduleHandle = PInvokeUtility.LoadLibrary (H5.GetHdf5DllPath ());

            if (moduleHandle != IntPtr.Zero) {
                string nativeTypeName = string.Empty;

                // Only these four types are mapped to export names. Every other NativeDataType
                // value throws, even though the enum lists many more.
                switch (nativeDataType) {
                case NativeDataType.C_S1:
                    nativeTypeName = "H5T_C_S1_g";
                    break;
                case NativeDataType.NATIVE_DOUBLE:
                    nativeTypeName = "H5T_NATIVE_DOUBLE_g";
                    break;
                case NativeDataType.NATIVE_INT:
                    nativeTypeName = "H5T_NATIVE_INT_g";
                    break;
                case NativeDataType.STD_REF_OBJ:
                    nativeTypeName = "H5T_STD_REF_OBJ_g";
                    break;
                default:
                    throw new NotImplementedException (string.Format ("Type: {0} is not implemented", nativeDataType.ToString ()));
                }

                // The export is a global variable, not a function. Its address points at the int
                // id that the native library stored there.
                IntPtr nativeTypeAddress = PInvokeUtility.GetProcAddress (moduleHandle, nativeTypeName);
                // Stays -1 when the symbol is not found. The caller then receives a handle with a
                // negative id instead of an exception.
                int typeId = -1;

                if (nativeTypeAddress != IntPtr.Zero) {
                    // The id must be read before FreeLibrary below runs, because the address is
                    // invalid once the module unloads.
                    typeId = Marshal.ReadInt32 (nativeTypeAddress);
                }

                PInvokeUtility.FreeLibrary (moduleHandle);

                return new H5DataTypeId (typeId);
            } else {
                throw new Exception (string.Format ("Failed to load library: {0}", PInvokeUtility.GetLastError ()));
            }
        }

        /// <summary>
        /// Function used to get an extended datatype.
        /// </summary>
        /// <returns>H5DataTypeId object containing the Id.</returns>
        /// <param name="extType">H5T.H5ExtType.</param>
        public static H5DataTypeId GetExtendedType (H5ExtType extType)
        {
            switch (extType) {
            case H5ExtType.UTF8_VS:
                return UTF8_SV;
            default:
                throw new Exception ("H5T::getExtendedType : unknown type");
            }
        }

        #endregion Native Support Functions

        #region Copy Functions

        /// <summary>
        /// Used to make a copy of an extended data type.
        /// </summary>
        /// <returns>H5DataTypeId object containing the Id.</returns>
        /// <param name="extendedType">H5T.H5ExtType.</param>
        /// <remarks>Used by functions that don't support UTF8_VS.</remarks>
        public static H5DataTypeId Copy (H5ExtType extendedType)
        {
            // The argument is not inspected. The result is always a fresh copy of UTF8_SV that the
            // caller owns and may close without touching the shared instance.
            return Copy (UTF8_SV);
        }

        /// <summary>
        /// Used to make a copy of a native data type.
        /// </summary>
        /// <returns>H5DataTypeId object containing the Id.</returns>
        /// <param name="nativeDataType">H5T.NativeDataType.</param>
        public static H5DataTypeId Copy (NativeDataType nativeDataType)
        {
            // Each call resolves the native id again and then copies it. The caller owns the
            // returned copy and should close it.
            return Copy (GetNativeDataType (nativeDataType));
        }

        /// <summary>
        /// Used to make a copy of a H5T.Class object.
        /// </summary>
        /// <returns>H5DataTypeId object containing the Id.</returns>
        /// <param name="h5DataTypeId">H5DataTypeId.</param>
        public static H5DataTypeId Copy (H5DataTypeId h5DataTypeId)
        {
            // A negative result from the native call means failure and is turned into an
            // exception. A non-negative result is a new handle that needs its own Close.
            int newTypeId = H5Tcopy (h5DataTypeId.Id);

            if (newTypeId < 0) {
                throw new HDF5Exception ("H5Tcopy failed in HDF5.");
            }

            return new H5DataTypeId (newTypeId);
        }

        #endregion Copy Functions

        #region Close

        /// <summary>
        /// used to close a H5DataTypeId object.
        /// </summary>
        /// <param name="dataTypeId">H5DataTypeId.</param>
        public static void Close (H5DataTypeId dataTypeId)
        {
            // Calling this on NATIVE_INT, NATIVE_DOUBLE, C_S1, UTF8_S1 or UTF8_SV would close a
            // shared handle that other code keeps using.
            if (H5Tclose (dataTypeId.Id) < 0) {
                throw new HDF5Exception ("H5Tclose failed in HDF5.");
            }
        }

        #endregion Close

        #region Class get/set Functions

        #region SET

        /// <summary>
        /// Used to get the character set used by a type.
        /// </summary>
        /// <param name="dataTypeId">H5DataTypeId.</param>
        /// <returns>H5T.CSET</returns>
        public static CSET GetCSET (H5DataTypeId dataTypeId)
        {
            // A negative value, which matches CSET.ERROR, means failure. So the cast below only
            // ever sees ASCII, UTF8 or another non-negative code.
            int characterSet = H5Tget_cset (dataTypeId.Id);

            if (characterSet < 0) {
                throw new HDF5Exception ("H5Tget_cset failed in HDF5.");
            }

            return (CSET)characterSet;
        }

        #endregion SET

        #region size

        /// <summary>
        /// Used to set the size of the type.
        /// </summary>
        /// <param name="dataTypeId">H5DataTypeId.</param>
        /// <param name="size">Size in bytes.</param>
        public static void SetSize (H5DataTypeId dataTypeId, UInt64 size)
        {
            // Passing VARIABLE instead of a byte count makes a string type variable-length.
            if (H5Tset_size (dataTypeId.Id, size) < 0) {
                throw new HDF5Exception ("H5Tset_size failed in HDF5.");
            }
        }

        /// <summary>
        /// Used to get the size of the type.
        /// </summary>
        /// <param name="dataTypeId">H5DataTypeId.</param>
        /// <returns>Size in bytes.</returns>
        public static UInt64 GetSize (H5DataTypeId dataTypeId)
        {
            // The native result is returned as is, with no error check.
            return H5Tget_size (dataTypeId.Id);
        }

        #endregion size

        #endregion Class get/set Functions

        #region Extra functions

        /// <summary>
        /// Returns the number of fields of a compound datatype or the number of members of an enumeration datatype.
        /// </summary>
        /// <returns>The member count.</returns>
        /// <param name="dataTypeId">H5DataTypeId.</param>
        public static int GetMemberCount (H5DataTypeId dataTypeId)
        {
            // The native count is returned unchecked, so a negative value can reach the caller.
            return H5Tget_nmembers (dataTypeId.Id);
        }

        /// <summary>
        /// Retrieves the name of a field of a compound datatype or a member of an enumeration datatype.
        /// </summary>
        /// <returns>The member name.</returns>
        /// <param name="dataTypeId">H5DataTypeId.</param>
        /// <param name="fieldIndex">Field index (0-based) of the field or member belonging to the compound datatype 
        /// or enumeration datatype.</param>
        public static string GetMemberName (H5DataTypeId dataTypeId, UInt64 fieldIndex)
        {
            IntPtr valuePointer = H5Tget_member_name (dataTypeId.Id, fieldIndex);
            // The string is copied into managed memory before the native buffer is freed. Swapping
            // these two lines would read freed memory.
            string fieldName = Marshal.PtrToStringAnsi (valuePointer);
            // The native library allocates the name buffer, so it must be released through the
            // library's own free rather than Marshal.
            H5.FreeMemory (valuePointer);
            return fieldName;
        }

        /// <summary>
        /// Retrieves the datatype of the specified member.
        /// </summary>
        /// <returns>The member type.</returns>
        /// <param name="dataTypeId">H5DataTypeId.</param>
        /// <param name="fieldIndex">Field index (0-based) of the field belonging to the compound datatype 
        /// or method belonging to the enumeration datatype.</param>
        public static H5DataTypeId GetMemberType (H5DataTypeId dataTypeId, UInt64 fieldIndex)
        {
            // The returned member type is a new handle owned by the caller.
            int returnValue = H5Tget_member_type (dataTypeId.Id, fieldIndex);
            if (returnValue < 0) {
                throw new HDF5Exception ("H5Tget_member_type failed in HDF5.");
            }

            return new H5DataTypeId (returnValue);
        }

        /// <summary>
        /// Returns the byte offset of a field of a compound data type or the byte offset of a method of a enumeration data type.
        /// </summary>
        /// <returns>The member offset.</returns>
        /// <param name="dataTypeId">H5DataTypeId.</param>
        /// <param name="fieldIndex">Field index (0-based) of the field belonging to the compound datatype 
        /// or method belonging to the enumeration datatype.</param>
        public static UInt64 GetMemberOffset (H5DataTypeId dataTypeId, UInt64 fieldIndex)
        {
            return H5Tget_member_offset (dataTypeId.Id, fieldIndex);
        }

        /// <summary>
        /// Function used to compare two H5DataTypeIds to see if they are equal.
        /// </summary>
        /// <returns><c>true</c>, if the types are equal, <c>false</c> otherwise.</returns>
        /// <param name="dataTypeIdLeft">H5DataTypeId - left.</param>
        /// <param name="dataTypeIdRight">H5DataTypeId - right.</param>
        public static bool AreEqual (H5DataTypeId dataTypeIdLeft, H5DataTypeId dataTypeIdRight)
        {
            // H5Tequal returns a positive value for equal, zero for not equal and a negative value
            // on error. Testing for greater than zero makes an error read as not equal.
            return (H5Tequal (dataTypeIdLeft.Id, dataTypeIdRight.Id) > 0);
        }

        /// <summary>
        /// Creates an empty type of the given class and byte size, for example H5T_COMPOUND with 16
        /// bytes for an int and a double laid out with padding. The caller owns the handle.
        /// </summary>
        public static H5DataTypeId Create (H5T.Class h5tClass, UInt64 byteSize)
        {
            int returnValue = H5Tcreate (h5tClass, byteSize);

            if (returnValue < 0) {
                throw new HDF5Exception ("H5Tcreate failed in HDF5.");
            }

            return new H5DataTypeId (returnValue);
        }

        #endregion Extra functions

        #region DLL Hdf5 Imports

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Tcopy (int type_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Tset_size (int type_id, UInt64 size);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 H5Tget_size (int type_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Tset_cset (int type_id, int cset);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Tget_cset (int type_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Tclose (int type_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Tget_nmembers (int type_id);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr H5Tget_member_name (int type_id, UInt64 field_index);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Tget_member_type (int type_id, UInt64 field_idx);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 H5Tget_member_offset (int type_id, UInt64 field_idx);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Tequal (int type_id1, int type_id2);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)]
        private static extern int H5Tcreate (H5T.Class class_enum, UInt64 size);

        [DllImport(H5.hdf5DllWindows, CallingConvention = CallingConvention.Cdecl)] 
        private static extern int H5Tinsert (int parent_id, [MarshalAs(UnmanagedType.LPStr)] string name, UInt64 offset, int member_id);
        #endregion DLL Hdf5 Imports



        #endregion H5T Native Datatypes
    }
}
