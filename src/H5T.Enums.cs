using System;

namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// H5T: Datatype Interface. 
    /// </summary>
    public partial class H5T
    {

        #region Enums

        /// <summary>
        /// Datatype Extended Types
        /// </summary>
        public enum H5ExtType
        {       
            /// <summary>
            /// Variable length UTF-8 encoded string datatype.
            /// </summary>
            UTF8_VS
        };

        /// <summary>
        /// Datatype Native Types
        /// </summary>
        public enum NativeDataType
        {   
            /// <summary>
            /// signed 8-bit big-endian integer.
            /// </summary>
            STD_I8BE, // 8-bit big-endian signed integer 
            /// <summary>
            /// Signed 8-bit little-endian integer.
            /// </summary>
            STD_I8LE, // 8-bit little-endian signed integer 
            /// <summary>
            /// Signed 16-bit big-endian integer.
            /// </summary>
            STD_I16BE, // 16-bit big-endian signed integer 
            /// <summary>
            /// Signed 16-bit little-endian integer.
            /// </summary>
            STD_I16LE, // 16-bit little-endian signed integer 
            /// <summary>
            /// Signed 32-bit big-endian integer.
            /// </summary>
            STD_I32BE, // 32-bit big-endian signed integer 
            /// <summary>
            /// Signed 32-bit little-endian integer.
            /// </summary>
            STD_I32LE, // 32-bit little-endian signed integer 
            /// <summary>
            /// Signed 64-bit big-endian integer.
            /// </summary>
            STD_I64BE, // 64-bit big-endian signed integer 
            /// <summary>
            /// Signed 64-bit little-endian integer.
            /// </summary>
            STD_I64LE, // 64-bit little-endian signed integer 
            /// <summary>
            /// Unsigned 8-bit big-endian integer.
            /// </summary>
            STD_U8BE, // 8-bit big-endian unsigned integer
            /// <summary>
            /// Unsigned 8-bit little-endian integer.
            /// </summary>
            STD_U8LE, // 8-bit little-endian unsigned integer
            /// <summary>
            /// Unsigned 16-bit big-endian integer.
            /// </summary>
            STD_U16BE, // 16-bit big-endian unsigned integer
            /// <summary>
            /// Unsigned 16-bit little-endian integer.
            /// </summary>
            STD_U16LE, // 16-bit little-endian unsigned integer
            /// <summary>
            /// Unsigned 32-bit big-endian integer.
            /// </summary>
            STD_U32BE, // 32-bit big-endian unsigned integer 
            /// <summary>
            /// Unsigned 32-bit little-endian integer.
            /// </summary>
            STD_U32LE, // 32-bit little-endian unsigned integer 
            /// <summary>
            /// Unsigned 64-bit big-endian integer.
            /// </summary>
            STD_U64BE, // 64-bit big-endian unsigned integer 
            /// <summary>
            /// Unsigned 64-bit little-endian integer.
            /// </summary>
            STD_U64LE, // 64-bit little-endian unsigned integer
            /// <summary>
            /// 8-bit big-endian bit field.
            /// </summary>
            STD_B8BE, // 8-bit big-endian bit field 
            /// <summary>
            /// 8-bit little-endian bit field.
            /// </summary>
            STD_B8LE, // 8-bit little-endian bit field 
            /// <summary>
            /// 16-bit big-endian bit field.
            /// </summary>
            STD_B16BE, // 16-bit big-endian bit field 
            /// <summary>
            /// 16-bit little-endian bit field.
            /// </summary>
            STD_B16LE, // 16-bit little-endian bit field 
            /// <summary>
            /// 32-bit big-endian bit field.
            /// </summary>
            STD_B32BE, // 32-bit big-endian bit field 
            /// <summary>
            /// 32-bit little-endian bit field.
            /// </summary>
            STD_B32LE, // 32-bit little-endian bit field 
            /// <summary>
            /// 64-bit big-endian bit field.
            /// </summary>
            STD_B64BE, // 64-bit big-endian bit field 
            /// <summary>
            /// 64-bit little-endian bit field.
            /// </summary>
            STD_B64LE, // 64-bit little-endian bit field 
            /// <summary>
            /// Object reference.
            /// </summary>
            STD_REF_OBJ, // Object reference 
            /// <summary>
            /// Dataset Region reference.
            /// </summary>
            STD_REF_DSETREG, // Dataset Region reference 
            /// <summary>
            /// Little-endian IEEE 32-bit float.
            /// </summary>
            IEEE_F32LE, // little-endian IEEE 32-bit float 
            /// <summary>
            /// Big-endian IEEE 32-bit float.
            /// </summary>
            IEEE_F32BE, // big-endian IEEE 32-bit float 
            /// <summary>
            /// Little-endian IEEE 64-bit float.
            /// </summary>
            IEEE_F64LE, // little-endian IEEE 64-bit float 
            /// <summary>
            /// Big-endian IEEE 64-bit float.
            /// </summary>
            IEEE_F64BE, // big-endian IEEE 64-bit float
            /// <summary>
            /// C-style string.
            /// </summary>
            C_S1, // C-style string
            /// <summary>
            /// Native signed character. Size varies.
            /// </summary>
            NATIVE_SCHAR, // native signed character 
            /// <summary>
            /// Native unsigned character. Size varies.
            /// </summary>
            NATIVE_UCHAR, // native unsigned character 
            /// <summary>
            /// Native signed short integer. Size varies.
            /// </summary>
            NATIVE_SHORT, // native signed short integer 
            /// <summary>
            /// Native unsigned short integer. Size varies.
            /// </summary>
            NATIVE_USHORT, // native unsigned short integer 
            /// <summary>
            /// Native signed integer. Size varies.
            /// </summary>
            NATIVE_INT, // native signed integer 
            /// <summary>
            /// Native unsigned integer. Size varies.
            /// </summary>
            NATIVE_UINT, // native unsigned integer 
            /// <summary>
            /// Native signed long integer. Size varies.
            /// </summary>
            NATIVE_LONG, // native signed long integer 
            /// <summary>
            /// Native unsigned long integer. Size varies.
            /// </summary>
            NATIVE_ULONG, // native unsigned long integer 
            /// <summary>
            /// native signed long long integer. Size varies.
            /// </summary>
            NATIVE_LLONG, // native signed long long integer 
            /// <summary>
            /// Native unsigned long long integer. Size varies.
            /// </summary>
            NATIVE_ULLONG, // native unsigned long long integer 
            /// <summary>
            /// Native float. Size varies.
            /// </summary>
            NATIVE_FLOAT, // float 
            /// <summary>
            /// native double. Size varies.
            /// </summary>
            NATIVE_DOUBLE, // native double 
            /// <summary>
            /// Native long double. Size varies.
            /// </summary>
            NATIVE_LDOUBLE, // native long double 
            /// <summary>
            ///  Native bit field. Size varies.
            /// </summary>
            NATIVE_B8, // native bit field 
            /// <summary>
            /// Native bit field. Size varies.
            /// </summary>
            NATIVE_B16, // native bit field 
            /// <summary>
            /// Native bit field. Size varies.
            /// </summary>
            NATIVE_B32, // native bit field 
            /// <summary>
            /// Native bit field. Size varies.
            /// </summary>
            NATIVE_B64, // native bit field 
            /// <summary>
            /// Native opaque type. Size varies.
            /// </summary>
            NATIVE_OPAQUE, // native opaque type 
            /// <summary>
            /// Native haddr_t range comparison. Size varies..
            /// </summary>
            NATIVE_HADDR, // native haddr_t range comparison 
            /// <summary>
            /// Native hsize_t range comparison. Size varies.
            /// </summary>
            NATIVE_HSIZE, // native hsize_t range comparison 
            /// <summary>
            /// Native hssize_t range comparison. Size varies.
            /// </summary>
            NATIVE_HSSIZE, // native hssize_t range comparison 
            /// <summary>
            /// Error return value. Size varies.
            /// </summary>
            NATIVE_HERR, // error return value 
            /// <summary>
            /// Native boolean type. Size varies.
            /// </summary>
            NATIVE_HBOOL// native boolean type
        }
        /// <summary>
        /// Datatype Classes
        /// </summary>
        public enum Class
        {   
            /// <summary>
            /// Error.
            /// </summary>
            H5T_NO_CLASS = -1, //error 
            /// <summary>
            /// Integer types.
            /// </summary>
            H5T_INTEGER,  // integer types 
            /// <summary>
            /// Floating-point types.
            /// </summary>
            H5T_FLOAT,    // floating-point types 
            /// <summary>
            /// Time and date types.
            /// </summary>
            H5T_TIME,     // date and time types 
            /// <summary>
            /// Character string types.
            /// </summary>
            H5T_STRING,   // character string types 
            /// <summary>
            /// Bit field types.
            /// </summary>
            H5T_BITFIELD, // bit field types 
            /// <summary>
            /// Opaque types.
            /// </summary>
            H5T_OPAQUE,   // opaque types 
            /// <summary>
            /// Compound types.
            /// </summary>
            H5T_COMPOUND, // compound types 
            /// <summary>
            /// Reference types.
            /// </summary>
            H5T_REFERENCE,// reference types 
            /// <summary>
            /// Enumeration types
            /// </summary>
            H5T_ENUM,     // enumeration types 
            /// <summary>
            /// Variable-length types.
            /// </summary>
            H5T_VLEN,     // Variable-Length types 
            /// <summary>
            /// Array types.
            /// </summary>
            H5T_ARRAY,    // Array types 
            /// <summary>
            /// Number of datatype classes.
            /// </summary>
            H5T_NCLASSES  // this must be last 
        };
        /// <summary>
        /// Datatype character sets
        /// </summary>
        public enum CSET
        {   
            /// <summary>
            /// Error flag.
            /// </summary>
            ERROR = -1,
            /// <summary>
            /// US ASCII character set.
            /// </summary>
            ASCII = 0,
            /// <summary>
            /// UTF-8 character set.
            /// </summary>
            UTF8 = 1
        };
        /// <summary>
        /// Direction to return field names.
        /// </summary>
        public enum Direction{
            /// <summary>
            /// VanillaHDF5 internal default, which is currently ascending.
            /// </summary>
            DEFAULT = 0, 
            /// <summary>
            /// Ascending.
            /// </summary>
            ASCEND, 
            /// <summary>
            /// Descending.
            /// </summary>
            DESCEND
        }

        #endregion Enums
    }
}
