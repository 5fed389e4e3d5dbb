/*
 * Pins managed data so native code can be handed raw pointers to it, and keeps every GCHandle
 * until Dispose frees them. Strings, numeric arrays, string arrays and 2-D tables of string, int
 * and double cells each become a pinned buffer. A table becomes one byte buffer of fixed-size
 * records, whose string cells hold pointers to separately pinned data. A table or string array
 * passed with allocForRead is remembered, and Dispose first decodes what native code left in its
 * pinned buffer back into the caller's array, then releases every pin, so pointers are only usable
 * until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Melviren.HDF5.Interop
{
    public class MarshalBLT : IDisposable
    {
        /// <summary>
        /// Holds every handle made by any Alloc overload; releasing one would let the GC move the
        /// memory behind a pointer already given out.
        /// </summary>
        private readonly List<GCHandle> _gcPinnedPtr = new List<GCHandle>();

        /// <summary>
        /// Arrays compare by reference, so each caller array is its own key; the value is the very
        /// array that gets pinned, so native writes into it show up here.
        /// </summary>
        private readonly Dictionary<string[], IntPtr[]> _stringVectorToIntPtrArray = new Dictionary<string[], IntPtr[]>();

        /// <summary>
        /// The byte buffer is itself the pinned object, so after native code fills it, Dispose can
        /// decode it directly.
        /// </summary>
        private readonly Dictionary<object[,], byte[]> _objectArrayToByteArray = new Dictionary<object[,], byte[]>();

        /// <summary>
        /// Kept beside the buffer because decoding needs the same layout that encoding used.
        /// </summary>
        private readonly Dictionary<object[,], IEnumerable<Type>> _objectArrayColumnTypes = new Dictionary<object[,], IEnumerable<Type>>();

        public IntPtr Alloc(String value)
        {
            if (value == null)
            {
                // A null string still yields a usable pointer, to a pinned pointer-sized zero,
                // rather than IntPtr.Zero.
                var pinnedIntPtr = GCHandle.Alloc(IntPtr.Zero, GCHandleType.Pinned);
                _gcPinnedPtr.Add(pinnedIntPtr);
                return pinnedIntPtr.AddrOfPinnedObject();
            }
            var pinnedValue = GCHandle.Alloc(BitConverterExt.GetBytes(value), GCHandleType.Pinned);
            _gcPinnedPtr.Add(pinnedValue);
            return pinnedValue.AddrOfPinnedObject();
        }

        public IntPtr Alloc<T>(T[] value)
        {
            // String arrays are diverted before this check, which would otherwise reject them;
            // other element types throw NotSupportedException.
            bool isValidType = typeof(T).Equals(typeof(double))
                      || typeof(T).Equals(typeof(int))
                      || typeof(T).Equals(typeof(byte))
                      || typeof(T).Equals(typeof(IntPtr));
            if (typeof(T).Equals(typeof(String)))
            {
                // allocForRead is false here, so these strings are not copied back on Dispose.
                return Alloc(value as string[], false);
            }
            if (false == isValidType)
            {
                throw new NotSupportedException();
            }
            var pinnedValue = GCHandle.Alloc(value, GCHandleType.Pinned);
            _gcPinnedPtr.Add(pinnedValue);

            return pinnedValue.AddrOfPinnedObject();
        }


        public IntPtr Alloc(object[,] value, IEnumerable<Type> columnTypes, bool allocForRead = false)
        {
            var rows = value.GetLength(0);
            var columns = value.GetLength(1);
            // Materialized once so the per-cell lookups below index an array instead of
            // re-enumerating.
            var _columnTypes = columnTypes as Type[] ?? columnTypes.ToArray();
            int[] fieldSizes, fieldOffsets;
            int recordSize;
            GetFieldInfo(_columnTypes, out fieldSizes, out fieldOffsets, out recordSize);
            // One contiguous block of rows × recordSize bytes; with columns (string, int, double)
            // on a 64-bit process that is 20 bytes per row.
            var dataValue = new byte[recordSize * rows];
            if (allocForRead)
            {
                // Allocating the same table again replaces the earlier entry.
                _objectArrayToByteArray[value] = dataValue;
                _objectArrayColumnTypes[value] = _columnTypes;
            }

            // index advances by each cell's encoded length, so cells land at GetFieldInfo's
            // offsets only while those lengths equal the field sizes.
            int index = 0;
            for (int i = 0; i < rows; ++i)
            {

                for (int j = 0; j < columns; ++j)
                {
                    byte[] data = null;
                    object v = value[i, j];
                    Type t = _columnTypes[j];
                    if (t.Equals(typeof(string)))
                    {
                        if (allocForRead)
                        {
                            // For reading, the cell's current value is ignored and the record gets
                            // a pointer to a fresh pinned zero slot.
                            string dummyString = null;
                            IntPtr p = this.Alloc(dummyString);
                            data = BitConverterExt.GetBytes(p);
                        }
                        else
                        {
                            var strBytes = BitConverterExt.GetBytes((string)value[i, j]);
                            // The string's bytes are pinned on their own and only their address
                            // goes into the record, keeping every record the same size.
                            data = BitConverterExt.GetBytes(Alloc(strBytes));
                        }

                    }
                    else if (t.Equals(typeof(int)))
                    {
                        // A null int cell is stored as int.MaxValue; a null double cell below is
                        // stored as double.MaxValue.
                        data = v == null ? BitConverterExt.GetBytes(int.MaxValue) : BitConverterExt.GetBytes((int)v);
                    }
                    else if (t.Equals(typeof(double)))
                    {
                        data = v == null ? BitConverterExt.GetBytes(double.MaxValue) : BitConverterExt.GetBytes((double)value[i, j]);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }

                    data.CopyTo(dataValue, index);
                    index += data.Length;
                }

            }

            // Pins the packed buffer in place, so the returned address and the dictionary entry
            // refer to the same memory.
            return Alloc(dataValue);
        }

        /// <summary>
        /// Pins each string, then pins an array of their addresses and returns a pointer to its
        /// first element.
        /// </summary>
        public IntPtr Alloc(String[] value, Boolean allocForRead = false)
        {
            var nStrings = value.Length;
            IntPtr[] vecPtrs = new IntPtr[nStrings];
            for (long i = 0; i < nStrings; i++)
                vecPtrs[i] = Alloc(value[i]);

            if (allocForRead)
            {
                _stringVectorToIntPtrArray[value] = vecPtrs;
            }

            return Alloc(vecPtrs);
        }

        public IntPtr Alloc<T>(T[,] value)
        {
            var isValidType = typeof(T).Equals(typeof(double))
                              || typeof(T).Equals(typeof(int))
                              || typeof(T).Equals(typeof(IntPtr));
            if (false == isValidType)
            {
                throw new NotSupportedException();
            }
            // A 2-D array is one contiguous row-major block, so the single pointer covers every
            // element.
            var pinnedValue = GCHandle.Alloc(value, GCHandleType.Pinned);
            _gcPinnedPtr.Add(pinnedValue);

            return pinnedValue.AddrOfPinnedObject();
        }


        public void Dispose()
        {
            // Copy-back must run before the handles are freed, because the pointers it reads refer
            // to pinned memory; its exceptions are written to the console and swallowed so the
            // pins are still released.
            try
            {
                this.byteArrayToObjectArray();
            }
            catch (Exception err)
            {
                Console.WriteLine("Caught byteArrayToObject exception {0}", err.Message);
            }
            finally
            {
                foreach (var gc in _gcPinnedPtr)
                    if (gc.IsAllocated)
                        gc.Free();
                _gcPinnedPtr.Clear();
            }
        }

        private void byteArrayToObjectArray()
        {
            // Tables are decoded first, then each string array reads every pointer in its pinned
            // array as a UTF-8 string.
            foreach (var table in _objectArrayToByteArray.Keys)
            {
                this.byteArrayTo2DObjectArray(_objectArrayToByteArray[table], table, _objectArrayColumnTypes[table]);
            }

            foreach (var kvp in _stringVectorToIntPtrArray)
            {
                var numElements = kvp.Key.Length;
                for (var j = 0; j < numElements; j++)
                {
                    kvp.Key[j] = MarshalUtility.PtrToStringUTF8(kvp.Value[j]);
                }
            }
        }

        /// <summary>
        /// Lays fields out back to back with no padding: string takes IntPtr.Size, int 4 and double
        /// 8; for (string, int, double) on 64-bit the offsets are 0, 8, 12 and recordSize is 20.
        /// </summary>
        private static void GetFieldInfo(IEnumerable<Type> recordTypes, out int[] fieldSizes, out int[] fieldOffsets, out int recordSize)
        {
            int nFields = recordTypes.Count();
            fieldSizes = new int[nFields];
            fieldOffsets = new int[nFields];
            recordSize = 0;

            Type[] _recordTypes = recordTypes as Type[] ?? recordTypes.ToArray();
            for (int i = 0; i < nFields; ++i)
            {
                if (_recordTypes[i].Equals(typeof(string)))
                {
                    fieldSizes[i] = IntPtr.Size;
                    fieldOffsets[i] = recordSize;
                    recordSize += fieldSizes[i];
                }
                else if (_recordTypes[i].Equals(typeof(int)))
                {
                    fieldSizes[i] = Marshal.SizeOf((int)0);
                    fieldOffsets[i] = recordSize;
                    recordSize += fieldSizes[i];
                }
                else if (_recordTypes[i].Equals(typeof(double)))
                {
                    fieldSizes[i] = Marshal.SizeOf((double)0);
                    fieldOffsets[i] = recordSize;
                    recordSize += fieldSizes[i];
                }
                else
                {
                    // Any other column type stops both encoding and decoding before any buffer is
                    // built.
                    throw new NotImplementedException("Only string, int and double are supported.");
                }
            }
        }

        private void byteArrayTo2DObjectArray(byte[] _byteArray, object[,] objectArray, IEnumerable<Type> columnTypes)
        {
            var _columnTypes = columnTypes as Type[] ?? columnTypes.ToArray();
            var nRecords = objectArray.GetLength(0);
            var nFields = objectArray.GetLength(1);
            int[] fieldSizes, fieldOffsets;
            int recordSize;
            GetFieldInfo(columnTypes, out fieldSizes, out fieldOffsets, out recordSize);

            for (int i = 0; i < nRecords; ++i)
            {
                for (int j = 0; j < nFields; ++j)
                {
                    // Row 2's double field in the 20-byte example sits at 12 + 2 × 20 = 52.
                    var offset = fieldOffsets[j] + i * recordSize;
                    var t = _columnTypes[j];
                    if (t.Equals(typeof(string)))
                    {
                        // String fields take IntPtr.Size bytes, as GetFieldInfo computes them.
                        var p = IntPtr.Size == 8 ? new IntPtr(BitConverter.ToInt64(_byteArray, offset)) : new IntPtr(BitConverter.ToInt32(_byteArray, offset));
                        objectArray[i, j] = MarshalUtility.PtrToStringUTF8(p);
                    }
                    else if (t.Equals(typeof(int)))
                    {
                        objectArray[i, j] = BitConverter.ToInt32(_byteArray, offset);
                    }
                    else if (t.Equals(typeof(double)))
                    {
                        objectArray[i, j] = BitConverter.ToDouble(_byteArray, offset);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                }
            }
        }
    }
}
