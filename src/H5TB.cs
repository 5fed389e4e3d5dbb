using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Melviren.HDF5.Interop
{
    /// <summary>
    /// Static wrappers over the HDF5 high-level table API. Every failing native call becomes an
    /// HDF5Exception, except the UTF8 MakeTable, which returns the native status as is.
    /// </summary>
    public class H5TB
    {
        #region Native imports
        /// <summary>
        /// All imports bind to one specific build of the high-level library with the Cdecl
        /// convention. Changing the DLL name or the convention breaks every call in this class.
        /// </summary>
        [DllImport(H5.hdf5HighLevelDllWindows, CallingConvention = CallingConvention.Cdecl)]
        private extern static Int32 H5TBmake_table([MarshalAs(UnmanagedType.LPStr)] String table_title,
                                                   Int32 loc_id, [MarshalAs(UnmanagedType.LPStr)] String dset_name,
                                                   UInt64 nfields, UInt64 nrecords, UInt64 type_size,
                                                   [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] String[] fieldNames,
                                                   UInt64[] field_offset, Int32[] field_types, UInt64 chunk_size, IntPtr fill_data, Int32 compress, IntPtr buf);

        [DllImport(H5.hdf5HighLevelDllWindows, CallingConvention = CallingConvention.Cdecl)]
        private extern static Int32 H5TBread_table(Int32 loc_id, [MarshalAs(UnmanagedType.LPStr)] String table_name, UInt64 typeSize, UInt64[] fieldOffsets, UInt64[] fieldSizes, IntPtr buf);
        
        [DllImport(H5.hdf5HighLevelDllWindows, CallingConvention = CallingConvention.Cdecl)]
        private extern static Int32 H5TBget_table_info(Int32 loc_id, [MarshalAs(UnmanagedType.LPStr)] String table_name, out UInt64 nFields, out UInt64 nRecords);
        
        [DllImport(H5.hdf5HighLevelDllWindows, CallingConvention = CallingConvention.Cdecl)]
        private extern static Int32 H5TBinsert_record(Int32 loc_id, [MarshalAs(UnmanagedType.LPStr)] String table_name, UInt64 start, UInt64 nrecords, UInt64 type_size, UInt64[] field_offsets, UInt64[] field_sizes, IntPtr buf);
        
        [DllImport(H5.hdf5HighLevelDllWindows, CallingConvention = CallingConvention.Cdecl)]
        private extern static Int32 H5TBdelete_record(Int32 loc_id, [MarshalAs(UnmanagedType.LPStr)] String table_name, UInt64 start, UInt64 nrecords);
      
        [DllImport(H5.hdf5HighLevelDllWindows, CallingConvention = CallingConvention.Cdecl)]
        private extern static Int32 H5TBget_field_info(Int32 loc_id, [MarshalAs(UnmanagedType.LPStr)] String table_name, IntPtr fieldNames, UInt64[] field_sizes, UInt64[] field_offsets, out UInt64 type_size);

        [DllImport(H5.hdf5HighLevelDllWindows, CallingConvention = CallingConvention.Cdecl)]
        private extern static Int32 H5TBwrite_fields_index(Int32 loc_id, [MarshalAs(UnmanagedType.LPStr)] String table_name, 
                                                           UInt64 nfields, Int32[] field_index, UInt64 start, UInt64 nrecords, UInt64 type_size,
                                                           UInt64[] field_offset, UInt64[] field_sizes, IntPtr data);

        [DllImport(H5.hdf5HighLevelDllWindows, CallingConvention = CallingConvention.Cdecl)]
        private extern static Int32 H5TBread_fields_index(Int32 loc_id, [MarshalAs(UnmanagedType.LPStr)] String table_name,
                                                          UInt64 nfields, Int32[] field_index, UInt64 start, UInt64 nrecords, UInt64 type_size,
                                                          UInt64[] field_offset, UInt64[] field_sizes, IntPtr data);

        [DllImport(H5.hdf5HighLevelDllWindows, CallingConvention = CallingConvention.Cdecl)]
        public extern static Int32 H5TBwrite_fields_name(Int32 loc_id, [MarshalAs(UnmanagedType.LPStr)] String table_name,
                                                          [MarshalAs(UnmanagedType.LPStr)] String field_names, UInt64 start, UInt64 nrecords, UInt64 type_size,
                                                          UInt64[] field_offset, UInt64[] field_sizes, IntPtr buf);

        [DllImport(H5.hdf5HighLevelDllWindows, CallingConvention = CallingConvention.Cdecl)]
        private extern static Int32 H5TBread_fields_name(Int32 loc_id, [MarshalAs(UnmanagedType.LPStr)] String table_name,
                                                         [MarshalAs(UnmanagedType.LPStr)] String fieldNames, UInt64 start, UInt64 nrecords, UInt64 type_size, 
                                                         UInt64[] field_offset, UInt64[] field_sizes, IntPtr data);
        #endregion
        #region Managed methods

        /// <summary>
        /// Computes the field sizes, offsets and HDF5 datatypes of a record made of the given <paramref name="recordTypes"/>.
        /// 
        /// Only string, int and double fields are supported; any other type throws.
        /// </summary>
        /// <param name="recordTypes"></param>
        /// <returns></returns>
        public static void GetFieldInfo(IEnumerable<Type> recordTypes, out UInt64[] fieldSizes, out UInt64[] fieldOffsets, out H5DataTypeId[] fieldTypes, out UInt64 recordSize)
        {
            // Count() may enumerate the sequence once here and ToArray below enumerates it again,
            // so the input should yield the same items on each pass.
            UInt64 numFields = (UInt64)recordTypes.Count();
            fieldSizes = new UInt64[numFields];
            fieldOffsets = new UInt64[numFields];
            fieldTypes = new H5DataTypeId[numFields];

            recordSize = 0;

            Type[] recordTypeA = recordTypes as Type[] ?? recordTypes.ToArray();
            for(UInt64 k = 0; k < numFields; k++)
            {
                if(recordTypeA[k].Equals(typeof(String)))
                {
                    // A string field holds a pointer to variable-length UTF-8 text, not the
                    // characters. Its width is 4 or 8 bytes, depending on the process bitness.
                    fieldSizes[k] = (UInt64)IntPtr.Size;
                    fieldOffsets[k] = recordSize;
                    fieldTypes[k] = H5T.UTF8_SV;

                    // Fields are packed with no padding. For example, string, int and double in a
                    // 64-bit process give offsets 0, 8 and 12 and a record size of 20.
                    recordSize += fieldSizes[k];
                }
                else if(recordTypeA[k].Equals(typeof(Int32)))
                {
                    fieldSizes[k] = 4;
                    fieldOffsets[k] = recordSize;
                    fieldTypes[k] = H5T.NATIVE_INT;

                    recordSize += fieldSizes[k];
                }
                else if(recordTypeA[k].Equals(typeof(Double)))
                {
                    fieldSizes[k] = 8;
                    fieldOffsets[k] = recordSize;
                    fieldTypes[k] = H5T.NATIVE_DOUBLE;

                    recordSize += fieldSizes[k];
                }
                else
                {
                    // Any other type stops the layout partway through, and the out arrays are left
                    // half filled.
                    throw new NotImplementedException("Only string, int and double are supported.");
                }
            }
        }

        /// <summary>
        /// Reads the layout of an existing table: names, sizes, member offsets, and the record size
        /// of the stored type, padding included.
        /// </summary>
        public static void GetFieldInfo(H5GroupId groupId, String tableName, out String[] fieldNames, out UInt64[] fieldSizes, out UInt64[] fieldOffsets, out UInt64 recordSize)
        {
            UInt64 nFields;
            UInt64 nRecords;
            GetTableInfo(groupId, tableName, out nFields, out nRecords);

            fieldNames = new String[nFields];
            fieldSizes = new UInt64[nFields];
            fieldOffsets = new UInt64[nFields];

            // Passing IntPtr.Zero for the names buffer skips name retrieval here. The names are
            // read from the compound type below.
            if (H5TBget_field_info(groupId.Id, tableName, IntPtr.Zero, fieldSizes, fieldOffsets, out recordSize) < 0)
            {
                throw new HDF5Exception("H5TBget_field_info failed in HDF5");
            }

            H5DatasetId table = H5D.Open(groupId, tableName);
            H5DataTypeId typ = H5D.GetDataType(table);
            // The native type size is replaced by the stored type's size, which matches the stored
            // member offsets below even when the stored type has padding.
            recordSize = H5T.GetSize(typ);

            for (UInt64 k = 0; k < nFields; k++)
            {
                // The stored member offsets overwrite the ones from the native call, while
                // fieldSizes keeps the native values.
                fieldOffsets[k] = H5T.GetMemberOffset(typ, k);

                fieldNames[k] = H5T.GetMemberName(typ, k);
            }

            H5T.Close(typ);
            H5D.Close(table);
        }

        /// <summary>
        /// This method will MAKE a Table.  The table must NOT exist already.
        /// This method will not create the proper groups.  They must be pre-created.  This includes parent groups.
        /// </summary>
        /// <param name="groupId"> GroupId where the data set will live </param>
        /// <param name="tableName"> Name of the table </param>
        /// <param name="tableTitle"> Title of the table (not sure what this is for) </param>
        /// <param name="numberOfRecords"> Initial (and current) number of records in the table </param>
        /// <param name="recordSize"> memory byte size of the record on disk </param>
        /// <param name="fieldNames"> Names of each of the fields </param>
        /// <param name="fieldOffsets"> Offsets within a record of each of the fields.  Used to parse records </param>
        /// <param name="fieldTypes"> Datatype of each of the fields. Can be mixed (e.g. a double and a long.) </param>
        /// <param name="chunkSize"> Size of table in records at a time (how many pieces it saves the data.) </param>
        /// <param name="ptrFillData"> null or data to initialize new records with </param>
        /// <param name="gzipCompression"> true creates gzip compressed data. false creates uncompressed.  Don't bother with this setting is chunkSize is zero </param>
        /// <param name="ptrByteData"> data to put into the table </param>
        public static void MakeTable(H5GroupId groupId, String tableName, String tableTitle, UInt64 numberOfRecords, UInt64 recordSize, String[] fieldNames, UInt64[] fieldOffsets, H5DataTypeId[] fieldTypes, UInt64 chunkSize, IntPtr ptrFillData, Boolean gzipCompression, IntPtr ptrByteData)
        {
            UInt64 numberOfFields = (UInt64)fieldNames.Length;
            
            // A chunk size of zero is replaced by 10 records. The parameter is unsigned, so it can
            // never be below zero.
            chunkSize = (chunkSize <= 0) ? 10 : chunkSize;

            // Field type handles are passed by their raw ids, so their order must match fieldNames
            // and fieldOffsets.
            if (H5TBmake_table(tableTitle, groupId.Id, tableName, numberOfFields, numberOfRecords, recordSize, fieldNames, fieldOffsets, fieldTypes.Select(typ => typ.Id).ToArray(), chunkSize, ptrFillData, gzipCompression ? 1 : 0, ptrByteData) < 0)
            {
                throw new HDF5Exception("H5TBmake_table failed in HDF5.");
            }
        }

        /// <summary>
        /// Create and Open a new table.
        /// </summary>
        /// <param name="groupId"> GroupId where the data set will live </param>
        /// <param name="tableName"> Name of the table </param>
        /// <param name="tableTitle"> Title of the table (not sure what this is for) </param>
        /// <param name="numberOfRecords"> Initial (and current) number of records in the table </param>
        /// <param name="recordSize"> memory byte size of the record on disk </param>
        /// <param name="fieldNames"> Names of each of the fields </param>
        /// <param name="fieldOffsets"> Offsets within a record of each of the fields.  Used to parse records </param>
        /// <param name="fieldTypes"> Datatype of each of the fields. Can be mixed (e.g. a double and a long.) </param>
        /// <param name="chunkSize"> Size of table in records at a time (how many pieces it saves the data.) </param>
        /// <param name="ptrFillData"> null or data to initialize new records with </param>
        /// <param name="gzipCompression"> true creates gzip compressed data. false creates uncompressed.  Don't bother with this setting is chunkSize is zero </param>
        /// <param name="ptrByteData"> data to put into the table </param>
        /// <returns>The opened HDF5 table/dataset id </returns>
        public static H5DatasetId Create(H5GroupId groupId, String tableName, String tableTitle, UInt64 numberOfRecords, UInt64 recordSize, String[] fieldNames, UInt64[] fieldOffsets, H5DataTypeId[] fieldTypes, UInt64 chunkSize, IntPtr ptrFillData, Boolean gzipCompression, IntPtr ptrByteData)
        {
            MakeTable(groupId, tableName, tableTitle, numberOfRecords, recordSize, fieldNames, fieldOffsets, fieldTypes, chunkSize, ptrFillData, gzipCompression, ptrByteData);
            // If MakeTable throws, nothing is opened. If Open fails, the table already exists on
            // disk.
            return Open(groupId, tableName);
        }

        
        public static H5DatasetId Open(H5GroupId groupId, String tableName)
        {
            // The generic object open is used, so the returned id must be released with Close
            // below, which calls H5Oclose.
            Int32 objectId = H5O.H5Oopen(groupId.Id, tableName, 0);

            if (objectId < 0)
            {
                throw new HDF5Exception("H5TB.Open failed in HDF5.");
            }

            return new H5DatasetId(objectId);
        }
        public static void Close(H5DatasetId tableId)
        {
            if (H5O.H5Oclose(tableId.Id) < 0)
            {
                throw new HDF5Exception("H5TB.Close failed in HDF5.");
            }
        }
        /// <summary>
        /// Insert <paramref name="numRecords"/> records at <paramref name="startIndex"/> in a table.
        /// The records already at and after that index are pushed down.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="tableName"></param>
        /// <param name="startIndex"></param>
        /// <param name="numRecords"></param>
        /// <param name="ptrByteData"></param>
        public static void InsertRecord(H5GroupId groupId, String tableName, UInt64 startIndex, UInt64 numRecords, IntPtr ptrByteData)
        {
            String[] fieldNames;
            UInt64[] fieldOffsets;
            UInt64[] fieldSizes;
            UInt64 recordSize;

            // collect record size, offsets and sizes from the table itself.
            GetFieldInfo(groupId, tableName, out fieldNames, out fieldSizes, out fieldOffsets, out recordSize);

            // The offsets and record size come from the stored table, so the buffer at ptrByteData
            // must be laid out to match them, numRecords records long.
            if (H5TBinsert_record(groupId.Id, tableName, startIndex, numRecords, recordSize, fieldOffsets, fieldSizes, ptrByteData) < 0)
            {
                throw new HDF5Exception("H5TBinsert_record failed in HDF5.");
            }
        }

        /// <summary>
        /// Read the entire table in <paramref name="tableName"/> into a block of memory at <paramref name="ptrByteData"/>
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="tableName"></param>
        /// <param name="ptrByteData"></param>
        /// <returns></returns>
        public static void ReadTable(H5GroupId groupId, String tableName, IntPtr ptrByteData)
        {
            String[] fieldNames;
            UInt64[] fieldOffsets;
            UInt64[] fieldSizes;
            UInt64 recordSize;

            GetFieldInfo(groupId, tableName, out fieldNames, out fieldSizes, out fieldOffsets, out recordSize);
            UInt64 nFields;
            UInt64 nRecords;

            // The record and field counts read here are not used afterwards. ptrByteData must
            // still hold nRecords times recordSize bytes.
            GetTableInfo(groupId, tableName, out nFields, out nRecords);
            
            if (H5TBread_table(groupId.Id, tableName, recordSize, fieldOffsets, fieldSizes, ptrByteData) < 0)
            {
                throw new HDF5Exception("H5TBread_table failed in HDF5.");
            }
        }

        /// <summary>
        /// Gets the <paramref name="fieldNames"/> and record sizes (metadata) for the read and write methods
        /// that use field indexes This caller is responsible for verifying that these values align to the field indexes
        /// they gave in.  Field indexes are ordered lowest to highest.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="tableName"></param>
        /// <param name="fieldIndexes"></param>
        /// <param name="fieldNames"></param>
        /// <param name="fieldSizes"></param>
        /// <param name="fieldOffsets"></param>
        /// <param name="recordSize"></param>
        /// <returns></returns>
        public static void GetFieldInfo(H5GroupId groupId, String tableName, IEnumerable<Int32> fieldIndexes, out String[] fieldNames, out UInt64[] fieldSizes, out UInt64[] fieldOffsets, out UInt64 recordSize)
        {
            // Picks a subset of fields and repacks them densely in index order. For example,
            // fields of sizes 8, 4 and 8 with indexes {0, 2} give offsets 0 and 8 and a record
            // size of 16.
            Int32[] fields = fieldIndexes as int[] ?? fieldIndexes.ToArray();
            Int32 nFields = fields.Count();
            String[] originalNames;
            UInt64[] originalOffsets, originalSizes;
            UInt64 originalRecordSize;

            GetFieldInfo(groupId, tableName, out originalNames, out originalSizes, out originalOffsets, out originalRecordSize);

            Int32 offset = 0;
            foreach(int index in fields)
            {
                // Equal neighbours pass this check, so a repeated index is accepted and that field
                // appears twice in the output.
                if(offset > index)
                {
                    throw new HDF5Exception("The field indexes must be in increasing order.");
                }

                offset = index;
            }

            recordSize = 0;

            String[] outputNameArray = new String[nFields];
            UInt64[] outputSizesArray = new UInt64[nFields];
            UInt64[] outputOffsetsArray = new UInt64[nFields];
            Int32 k = 0;

            foreach(Int32 index in fields)
            {
                // An index outside the table throws IndexOutOfRangeException rather than
                // HDF5Exception.
                outputNameArray[k] = originalNames[index];
                outputSizesArray[k] = originalSizes[index];
                outputOffsetsArray[k] = recordSize;

                recordSize += originalSizes[index];

                ++k;
            }

            fieldNames = outputNameArray;
            fieldSizes = outputSizesArray;
            fieldOffsets = outputOffsetsArray;
        }

        public static void WriteRecordFields(H5GroupId groupId, String tableName, IEnumerable<Int32> fieldIndexes,
                                             UInt64 startIndex, UInt64 numberOfRecords,  IntPtr recordData)
        {
            Int32[] fields = fieldIndexes as int[] ?? fieldIndexes.ToArray();
            UInt64 nFields = (UInt64)fields.Count();
           
            UInt64 currentNumberOfFields, currentNumberOfRecords;
            GetTableInfo(groupId, tableName, out currentNumberOfFields, out currentNumberOfRecords);

            // The sum is unsigned, so a start plus count that wraps past the maximum value slips
            // through this range check.
            if (startIndex + numberOfRecords > currentNumberOfRecords)
            {
                throw new HDF5Exception("Number of records to insert extends beyond the current table size.");
            }

            String[] fieldNames;
            UInt64[] fieldSizes, fieldOffsets;

            UInt64 recordSize;
            GetFieldInfo(groupId, tableName, fields, out fieldNames, out fieldSizes, out fieldOffsets, out recordSize);
            // recordData must hold numberOfRecords packed records of only the chosen fields, using
            // the offsets computed above.
            if (H5TBwrite_fields_index(groupId.Id, tableName, nFields, fields, startIndex, numberOfRecords, recordSize, fieldOffsets.ToArray(), fieldSizes.ToArray(), recordData) < 0)
            {
                throw new HDF5Exception("H5TBwrite_fields_index failed in HDF5.");
            }
        }

        public static void ReadRecordFields(H5GroupId groupId, String tableName, IEnumerable<Int32> fieldIndexes,
                                             UInt64 startIndex, UInt64 numberOfRecords, IntPtr recordData)
        {
            Int32[] fields = fieldIndexes as int[] ?? fieldIndexes.ToArray();
            UInt64 nFields = (UInt64)fields.Count();

            UInt64 currentNumberOfFields, currentNumberOfRecords;
            GetTableInfo(groupId, tableName, out currentNumberOfFields, out currentNumberOfRecords);

            if (startIndex + numberOfRecords > currentNumberOfRecords)
            {
                throw new HDF5Exception("Number of records to insert extends beyond the current table size.");
            }

            String[] fieldNames;
            UInt64[] fieldSizes, fieldOffsets;

            UInt64 recordSize;
            GetFieldInfo(groupId, tableName, fields, out fieldNames, out fieldSizes, out fieldOffsets, out recordSize);
            if (H5TBread_fields_index(groupId.Id, tableName, nFields, fields, startIndex, numberOfRecords, recordSize,
                                      fieldOffsets.ToArray(), fieldSizes.ToArray(), recordData) < 0)
            {
                throw new HDF5Exception("H5TBwrite_fields_index failed in HDF5.");
            }
        }

        /// <summary>
        /// Gets the <paramref name="fieldNames"/> and record sizes (metadata) for the read and write methods
        /// that use field indexes. This caller is responsible for verifying that these values align to the field indexes
        /// they gave in.  Field indexes are ordered lowest to highest.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="tableName"></param>
        /// <param name="fieldIndexes"></param>
        /// <param name="fieldNames"></param>
        /// <param name="fieldSizes"></param>
        /// <param name="fieldOffsets"></param>
        /// <param name="recordSize"></param>
        /// <returns></returns>
        public static void GetFieldInfo(H5GroupId groupId, String tableName, IEnumerable<String> fieldNames, out UInt64[] fieldSizes, out UInt64[] fieldOffsets, out UInt64 recordSize)
        {
            String[] names = fieldNames as string[] ?? fieldNames.ToArray();

            String[] originalNames;
            UInt64[] originalOffsets, originalSizes;
            UInt64 originalRecordSize;

            GetFieldInfo(groupId, tableName, out originalNames, out originalSizes, out originalOffsets, out originalRecordSize);

            List<Int32> indexesList = new List<Int32>();
          
            // tabulate the indexes for the names.
            for(Int32 k = 0; k < originalNames.Length; k++)
            {
                // Indexes are gathered in table order, whatever order the caller named them in.
                // Names that are not in the table are skipped here.
                if(names.Contains(originalNames[k]))
                {
                    indexesList.Add(k);
                }
            }

            // verify that the request names are provided in a order that makes sense.
            List<String> originalNamesList = originalNames.ToList();
            Int32 indexOffset = 0;
            foreach (String name in fieldNames)
            {
                // An unknown name gives -1. After any earlier match that fails the order check, so
                // the caller gets the ordering message rather than the missing-name one.
                Int32 index = originalNamesList.IndexOf(name);

                if(indexOffset > index)
                {
                    // Aggregate lists every table field so the caller can see the required order.
                    // A table with no fields would throw from Aggregate.
                    throw new HDF5Exception(String.Format("The order of the fields must match the original table: {0}.", originalNamesList.Aggregate((f, s) => f + ", " + s)));
                }

                indexOffset = index;

            }
            // A name given twice adds only one index but is counted twice, so duplicates land here
            // too.
            if(indexesList.Count != fieldNames.Count())
            {
                throw new ArgumentException("The names requested are not part of this table");
            }
            
            String[] outputNames;
            // The final sizes and offsets come from the index-based overload, which repacks the
            // selected fields densely.
            GetFieldInfo(groupId, tableName, indexesList, out outputNames, out fieldSizes, out fieldOffsets, out recordSize);
        }

        public static void WriteRecordFields(H5GroupId groupId, String tableName, IEnumerable<String> fieldNames,
                                             UInt64 startIndex, UInt64 numberOfRecords, IntPtr recordData)
        {
            String[] fields = fieldNames as string[] ?? fieldNames.ToArray();

            UInt64 currentNumberOfFields, currentNumberOfRecords;
            GetTableInfo(groupId, tableName, out currentNumberOfFields, out currentNumberOfRecords);

            if (startIndex + numberOfRecords > currentNumberOfRecords)
            {
                throw new HDF5Exception("Number of records to insert extends beyond the current table size.");
            }

            UInt64[] fieldSizes, fieldOffsets;
            UInt64 recordSize;
            GetFieldInfo(groupId, tableName, fields, out fieldSizes, out fieldOffsets, out recordSize);

            // The native call takes the selected fields as one comma-separated string, for example
            // "a,b". Names therefore must not contain commas.
            String param = String.Empty;
            foreach (String str in fields)
            {
                if (!String.IsNullOrEmpty(param)) param += ",";
                param += str;
            }

 
            if (H5TBwrite_fields_name(groupId.Id, tableName, param, startIndex, numberOfRecords, recordSize,
                                      fieldOffsets.ToArray(), fieldSizes.ToArray(), recordData) < 0)
            {
                throw new HDF5Exception("H5TBwrite_fields_index failed in HDF5.");
            }
        }

        public static void ReadRecordFields(H5GroupId groupId, String tableName, IEnumerable<String> fieldNames,
                                            UInt64 startIndex, UInt64 numberOfRecords, IntPtr recordData)
        {
            String[] fields = fieldNames as string[] ?? fieldNames.ToArray();

            UInt64 currentNumberOfFields, currentNumberOfRecords;
            GetTableInfo(groupId, tableName, out currentNumberOfFields, out currentNumberOfRecords);

            if (startIndex + numberOfRecords > currentNumberOfRecords)
            {
                throw new HDF5Exception("Number of records to insert extends beyond the current table size.");
            }

            UInt64[] fieldSizes, fieldOffsets;
            UInt64 recordSize;
            GetFieldInfo(groupId, tableName, fields, out fieldSizes, out fieldOffsets, out recordSize);

            String param = String.Empty;
            foreach (String str in fields)
            {
                if (!String.IsNullOrEmpty(param)) param += ",";
                param += str;
            }

            if (H5TBread_fields_name(groupId.Id, tableName, param, startIndex, numberOfRecords, recordSize,
                                     fieldOffsets.ToArray(), fieldSizes.ToArray(), recordData) < 0)
            {
                throw new HDF5Exception("H5TBread_fields_name failed in HDF5.");
            }
        }
        
        public static Int32 DeleteRecords(H5GroupId groupId, String tableName, Int64 startIndex, Int64 numRecords)
        {
            // Negative values wrap to very large unsigned numbers in this cast. The native status
            // is dropped and 0 is always returned.
            DeleteRecords(groupId, tableName, (UInt64)startIndex, (UInt64)numRecords);
            return 0;
        }
        public static Int32 DeleteRecords(H5GroupId groupId, String tableName, UInt64 startIndex, UInt64 numRecords)
        {
            Int32 returnValue = H5TBdelete_record(groupId.Id, tableName, startIndex, numRecords);
            
            if(returnValue < 0)
            {
                throw new HDF5Exception("H5TBdelete_record failed in HDF5.");
            }

            return returnValue;
        }
        /// <summary>
        /// Gets the <paramref name="nFields"/> and <paramref name="nRecords"/> of table named <paramref name="tableName"/>.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="tableName"></param>
        /// <param name="nFields"></param>
        /// <param name="nRecords"></param>
        /// <returns></returns>
        public static Int32 GetTableInfo(H5GroupId groupId, String tableName, out Int64 nFields, out Int64 nRecords)
        {

            UInt64 uNfields, uNrecords;
            GetTableInfo(groupId, tableName, out uNfields, out uNrecords);
            // Casting back to signed wraps counts above Int64.MaxValue to negatives.
            nFields = (Int64)uNfields;
            nRecords = (Int64)uNrecords;

            return 0;
        }
        /// <summary>
        /// Gets the <paramref name="nFields"/> and <paramref name="nRecords"/> of table named <paramref name="tableName"/>.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="tableName"></param>
        /// <param name="nFields"></param>
        /// <param name="nRecords"></param>
        /// <returns></returns>
        public static void GetTableInfo(H5GroupId groupId, String tableName, out UInt64 nFields, out UInt64 nRecords)
        {
            if (H5TBget_table_info(groupId.Id, tableName, out nFields, out nRecords) < 0)
            {
                throw new HDF5Exception("H5TBget_table_info failed in HDF5.");
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, so names are added after any items
        /// already there.
        /// </summary>
        public static Int32 GetFieldNames(H5GroupId groupId, String tableName, List<String> fieldNames)
        {
            UInt64 nFields, nRecords;
            GetTableInfo(groupId, tableName, out nFields, out nRecords);

            // The dataset and type handles are opened and closed here. If an exception is thrown
            // in between, they stay open.
            H5DatasetId table = H5D.Open(groupId, tableName);
            H5DataTypeId typ = H5D.GetDataType(table);

            for(UInt64 k = 0; k < nFields; k++)
            {
                fieldNames.Add(H5T.GetMemberName(typ, k));
            }
            H5T.Close(typ);
            H5D.Close(table);

            return 0;
        }


        #endregion

        #region UTF8 Methods
        /// <summary>
        /// Helpers for tables whose every field is a variable-length UTF-8 string, each stored as a
        /// pointer-sized slot.
        /// </summary>
        public class UTF8
        {
            #region UTF8 Methods
            /// <summary>
            /// This method creates a table whose fields are all UTF8 strings.
            /// </summary>
            /// <param name="tableTitle"></param>
            /// <param name="groupId"> parent group of tableName </param>
            /// <param name="tableName">The name to be assigned to the table within the parent group</param>
            /// <param name="nFields"></param>
            /// <param name="nRecords"></param>
            /// <param name="fieldNames"></param>
            /// <param name="data"></param>
            /// <returns></returns>
            public static Int32 MakeTable(String tableTitle, H5GroupId groupId, String tableName, Int64 nFields, Int64 nRecords,
                                   String[] fieldNames, String[] data)
            {
                // The record size follows the process bitness. For example, 3 fields take 24 bytes
                // in a 64-bit process and 12 in a 32-bit one.
                UInt64 stringSize = (UInt64)IntPtr.Size; // yield 32/64 architecture
                UInt64 recordSize = ((UInt64)nFields) * stringSize;
              
                UInt64[] fieldOffset = new UInt64[nFields];
                Int32[] fieldTypes = new Int32[nFields];
                H5DataTypeId typeUTF8 = H5T.UTF8_SV;
                
                // setup before pre-processing
                for(UInt64 k = 0; k < (UInt64)nFields; k++)
                {
                    fieldOffset[k] = k * stringSize;
                    fieldTypes[k] = typeUTF8.Id;
                }

                // marshal data and push
                {
                    // The marshaller owns the native copies of the strings, and the native call
                    // must finish inside this using block before they are released.
                    using (MarshalBLT marshaller = new MarshalBLT())
                    {
                        // data is laid out row by row and must hold nFields times nRecords
                        // strings.
                        IntPtr dataPointer = marshaller.Alloc(data);
                        // A chunk size of 10, no fill data and no compression are fixed here, and
                        // a negative status is returned rather than thrown.
                        return H5TBmake_table(tableTitle, groupId.Id, tableName, (UInt64)nFields, (UInt64)nRecords,
                                              recordSize, fieldNames, fieldOffset, fieldTypes, 10, IntPtr.Zero, 0,
                                              dataPointer);
                    }
                }
            }

            /// <summary>
            /// This method adds the record
            /// </summary>
            /// <param name="groupId"></param>
            /// <param name="tableName"></param>
            /// <param name="startIndex"></param>
            /// <param name="numRecords"></param>
            /// <param name="data"></param>
            /// <returns></returns>
            public static Int32 InsertRecord(H5GroupId groupId, String tableName, Int64 startIndex, Int64 numRecords, 
                                      String[] data)
            {
                UInt64 stringSize = (UInt64)IntPtr.Size; // yield 32/64 architecture

                UInt64 nFields, nRecords;
                // The layout is rebuilt from the table's field count. This assumes every field is
                // a string created by MakeTable above.
                H5TB.GetTableInfo(groupId, tableName, out nFields, out nRecords);

                UInt64 recordSize = nFields * stringSize;
                UInt64[] fieldOffset = new UInt64[nFields];
                UInt64[] fieldSizes = new UInt64[nFields];

                for (UInt64 k = 0; k < nFields; k++)
                {
                    fieldOffset[k] = k*stringSize;
                    fieldSizes[k] = stringSize;
                }

                Int32 returnValue;
                using (MarshalBLT marshaller = new MarshalBLT())
                {
                    IntPtr dataPointer = marshaller.Alloc(data);
                    returnValue = H5TBinsert_record(groupId.Id, tableName, (UInt64)startIndex, (UInt64)numRecords,
                                                    recordSize, fieldOffset, fieldSizes, dataPointer);
                    if (returnValue < 0)
                    {
                        throw new HDF5Exception("H5TBinsert_record failed in HDF5.");
                    }
                }
                
               
                return returnValue;
            }

            /// <summary>
            /// Reads the entire table into <paramref name="buffer"/>.
            /// </summary>
            /// <param name="groupId"></param>
            /// <param name="tableName"></param>
            /// <param name="buffer">must be large enough to contain the entire table.</param>
            /// <returns></returns>
            public static Int32 ReadTable(H5GroupId groupId, String tableName, ref String[] buffer)
            {
                UInt64 nFields, nRecords;
                H5TB.GetTableInfo(groupId, tableName, out nFields, out nRecords);

                // The check guards against an undersized buffer before native code writes into it.
                // For example, 3 fields by 5 records need at least 15 slots.
                if (nFields*nRecords > (UInt64)buffer.Count())
                {
                    throw new ArgumentOutOfRangeException();
                }

                UInt64 stringSize = (UInt64)IntPtr.Size; // yield 32/64 architecture
                UInt64 recordSize = nFields * stringSize;

                UInt64[] fieldOffset = new UInt64[nFields];
                UInt64[] fieldSizes = new UInt64[nFields];

                for (UInt64 k = 0; k < nFields; k++)
                {
                    fieldOffset[k] = k * stringSize;
                    fieldSizes[k] = stringSize;
                }

                Int32 returnValue;
                using (MarshalBLT marshaller = new MarshalBLT())
                {
                    // allocForRead:true has the marshaller copy the native strings back into
                    // buffer when it is disposed, so the results are only present after the using
                    // block ends.
                    IntPtr dataPointer = marshaller.Alloc(buffer, allocForRead:true);
                    returnValue = H5TBread_table(groupId.Id, tableName, recordSize, fieldOffset, fieldSizes, dataPointer);
                    if (returnValue < 0)
                    {
                        throw new HDF5Exception("H5TBread_table failed in HDF5.");
                    }
                }

                return returnValue;
            }
            #endregion
        }
        #endregion

        
    }
}
