/*
 * Exercises the H5TB table API against fresh temporary HDF5 files and checks results by reading
 * the stored records back. One test checks how .NET column types map to a packed record layout.
 * Another makes a typed table and then inserts, reads, rewrites, shrinks and inspects it by field
 * index and by field name. A third builds a table of UTF-8 strings. Native buffers come from
 * MarshalBLT in using blocks, and each HDF5 call that uses a buffer runs inside the block that
 * owns it.
 */
using System;
using System.Collections.Generic;
using Melviren.HDF5.Interop;
using Xunit;

namespace Melviren.HDF5.Interop.Tests
{
    /// <summary>Typed tables and UTF-8 tables.</summary>
    public class TableTests
    {
        /// <summary>
        /// Fields are packed with no alignment padding, and a string field takes one pointer's
        /// width. On a 64-bit process the sizes are {8, 4, 8}, the offsets are {0, 8, 12} and the
        /// record is 20 bytes.
        /// </summary>
        [Fact]
        public void FieldLayoutIsPackedFromDotNetTypes()
        {
            H5TB.GetFieldInfo(new[] { typeof(string), typeof(int), typeof(double) }, out ulong[] sizes,
                              out ulong[] offsets, out H5DataTypeId[] types, out ulong recordSize);
            ulong pointer = (ulong)IntPtr.Size;
            Assert.Equal(new[] { pointer, 4UL, 8UL }, sizes);
            Assert.Equal(new[] { 0UL, pointer, pointer + 4 }, offsets);
            Assert.Equal(new[] { H5T.UTF8_SV, H5T.NATIVE_INT, H5T.NATIVE_DOUBLE }, types);
            Assert.Equal(pointer + 12, recordSize);
            // The list int, long is expected to throw NotImplementedException, so long is not an
            // accepted column type here.
            Assert.Throws<NotImplementedException>(() => H5TB.GetFieldInfo(new[] { typeof(int), typeof(long) },
                out sizes, out offsets, out types, out recordSize));
        }

        /// <summary>
        /// The steps share one table "t", so each assertion depends on the changes made before it.
        /// </summary>
        [Fact]
        public void TypedTableIsMadeFilledReadChangedAndShrunk()
        {
            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            H5GroupId group = H5G.Create(file, "tables");
            // For int, double, string the offsets come out as {0, 4, 12}, and the record is 12
            // plus the pointer size.
            H5TB.GetFieldInfo(TestFiles.Columns, out ulong[] sizes, out ulong[] offsets, out H5DataTypeId[] types, out ulong recordSize);
            object[,] records = { { 1, 1.5, "one" }, { 2, 2.5, "two" }, { 4, 4.5, "four" } };

            using (var marshaller = new MarshalBLT())
            {
                IntPtr data = marshaller.Alloc(records, TestFiles.Columns);
                // This makes 3 records with a chunk size of 2, no fill data and no compression.
                H5DatasetId created = H5TB.Create(group, "t", "title", 3, recordSize, TestFiles.FieldNames, offsets,
                                                  types, 2, IntPtr.Zero, false, data);
                Assert.Equal(H5I.ObjectType.DATASET, H5I.GetType(created));
                H5TB.Close(created);
                // The name "t" already exists in the group, so making it a second time must throw.
                Assert.Throws<HDF5Exception>(() => H5TB.MakeTable(group, "t", "title", 3, recordSize,
                    TestFiles.FieldNames, offsets, types, 2, IntPtr.Zero, false, data));
            }
            H5TB.Close(H5TB.Open(group, "t"));
            Assert.Throws<HDF5Exception>(() => H5TB.Open(group, "missing"));

            using (var marshaller = new MarshalBLT())
            {
                // Inserting one record at position 2 places "three" between "two" and "four".
                H5TB.InsertRecord(group, "t", 2, 1, marshaller.Alloc(new object[,] { { 3, 3.5, "three" } },
                                                                      TestFiles.Columns));
            }
            Assert.Equal(new object[,] { { 1, 1.5, "one" }, { 2, 2.5, "two" }, { 3, 3.5, "three" }, { 4, 4.5, "four" } },
                         TestFiles.ReadTable(group, "t"));

            H5TB.GetTableInfo(group, "t", out ulong nFields, out ulong nRecords);
            Assert.Equal((3UL, 4UL), (nFields, nRecords));
            // The long overload reports the same counts as the ulong one.
            H5TB.GetTableInfo(group, "t", out long signedFields, out long signedRecords);
            Assert.Equal((3L, 4L), (signedFields, signedRecords));
            Assert.Throws<HDF5Exception>(() => H5TB.GetTableInfo(group, "missing", out nFields, out nRecords));
            var names = new List<string>();
            H5TB.GetFieldNames(group, "t", names);
            Assert.Equal(TestFiles.FieldNames, names);
            // The stored sizes and offsets match the packed layout computed from Columns, so the
            // file keeps that layout without adding padding.
            H5TB.GetFieldInfo(group, "t", out string[] storedNames, out ulong[] storedSizes, out ulong[] storedOffsets,
                              out ulong storedSize);
            Assert.Equal(TestFiles.FieldNames, storedNames);
            Assert.Equal(sizes, storedSizes);
            Assert.Equal(offsets, storedOffsets);
            Assert.Equal(recordSize, storedSize);

            // Fields id and name of records 1 and 2, by index; then value and name of records 2 and 3, by name.
            var idAndName = new[] { typeof(int), typeof(string) };
            using (var marshaller = new MarshalBLT())
            {
                // Fields 0 and 2 (id and name) are written for records 1 and 2, starting at index
                // 1 with a count of 2.
                H5TB.WriteRecordFields(group, "t", new[] { 0, 2 }, 1, 2,
                                       marshaller.Alloc(new object[,] { { 20, "TWO" }, { 30, "THREE" } }, idAndName));
            }
            var readByIndex = new object[2, 2];
            using (var marshaller = new MarshalBLT())
            {
                // readByIndex is compared only after the marshaller's using block has ended.
                H5TB.ReadRecordFields(group, "t", new[] { 0, 2 }, 1, 2, marshaller.Alloc(readByIndex, idAndName, true));
            }
            Assert.Equal(new object[,] { { 20, "TWO" }, { 30, "THREE" } }, readByIndex);

            var valueAndName = new[] { typeof(double), typeof(string) };
            using (var marshaller = new MarshalBLT())
            {
                // This starts at record 2 with a count of 2, so "three" and "four" get new values
                // and names.
                H5TB.WriteRecordFields(group, "t", new[] { "value", "name" }, 2, 2,
                                       marshaller.Alloc(new object[,] { { 33.0, "drei" }, { 44.0, "vier" } }, valueAndName));
            }
            var readByName = new object[2, 2];
            using (var marshaller = new MarshalBLT())
            {
                H5TB.ReadRecordFields(group, "t", new[] { "value", "name" }, 2, 2,
                                      marshaller.Alloc(readByName, valueAndName, true));
            }
            Assert.Equal(new object[,] { { 33.0, "drei" }, { 44.0, "vier" } }, readByName);
            Assert.Equal(new object[,] { { 1, 1.5, "one" }, { 20, 2.5, "TWO" }, { 30, 33.0, "drei" }, { 4, 44.0, "vier" } },
                         TestFiles.ReadTable(group, "t"));

            // Start 3 plus count 2 runs past the 4 records, and start 4 with count 1 lies past the
            // end. Both must fail with the index overload and with the name overload.
            Assert.Throws<HDF5Exception>(() => H5TB.WriteRecordFields(group, "t", new[] { 0 }, 3, 2, IntPtr.Zero));
            Assert.Throws<HDF5Exception>(() => H5TB.ReadRecordFields(group, "t", new[] { 0 }, 4, 1, IntPtr.Zero));
            Assert.Throws<HDF5Exception>(() => H5TB.WriteRecordFields(group, "t", new[] { "id" }, 3, 2, IntPtr.Zero));
            Assert.Throws<HDF5Exception>(() => H5TB.ReadRecordFields(group, "t", new[] { "id" }, 4, 1, IntPtr.Zero));
            // Fields listed out of stored order ({2, 0} or "name", "id") are rejected.
            Assert.Throws<HDF5Exception>(() => H5TB.WriteRecordFields(group, "t", new[] { 2, 0 }, 0, 1, IntPtr.Zero));
            Assert.Throws<HDF5Exception>(() => H5TB.ReadRecordFields(group, "t", new[] { 2, 0 }, 0, 1, IntPtr.Zero));
            Assert.Throws<HDF5Exception>(() => H5TB.WriteRecordFields(group, "t", new[] { "name", "id" }, 0, 1, IntPtr.Zero));
            Assert.Throws<HDF5Exception>(() => H5TB.ReadRecordFields(group, "t", new[] { "name", "id" }, 0, 1, IntPtr.Zero));
            // A repeated field name is rejected with ArgumentException instead of HDF5Exception.
            Assert.Throws<ArgumentException>(() => H5TB.ReadRecordFields(group, "t", new[] { "id", "id" }, 0, 1, IntPtr.Zero));

            // This first removes "TWO" at index 1. Then the long overload removes "one" at index
            // 0, so "drei" and "vier" are left.
            H5TB.DeleteRecords(group, "t", 1UL, 1UL);
            H5TB.DeleteRecords(group, "t", 0L, 1L);
            Assert.Equal(new object[,] { { 30, 33.0, "drei" }, { 4, 44.0, "vier" } }, TestFiles.ReadTable(group, "t"));
            // Start 1 plus count 5 is more than the 2 records that remain.
            Assert.Throws<HDF5Exception>(() => H5TB.DeleteRecords(group, "t", 1UL, 5UL));

            // A stored layout with padding, as a C struct lays out { int id; double value; }: 16 bytes a record.
            var padded = new byte[32];
            // The id takes bytes 0 to 3, bytes 4 to 7 are left unused, and the value starts at
            // byte 8.
            BitConverter.GetBytes(1).CopyTo(padded, 0);
            BitConverter.GetBytes(1.5).CopyTo(padded, 8);
            var second = new byte[16];
            BitConverter.GetBytes(2).CopyTo(second, 0);
            BitConverter.GetBytes(2.5).CopyTo(second, 8);
            using (var marshaller = new MarshalBLT())
            {
                // With a record count of 1, only the first 16 bytes of padded become the starting
                // record.
                H5TB.MakeTable(group, "padded", "title", 1, 16, new[] { "id", "value" }, new ulong[] { 0, 8 },
                               new[] { H5T.NATIVE_INT, H5T.NATIVE_DOUBLE }, 2, IntPtr.Zero, false, marshaller.Alloc(padded));
                // Inserting at position 1 of a one-record table appends "second" after it.
                H5TB.InsertRecord(group, "padded", 1, 1, marshaller.Alloc(second));
                // Both records, 2 × 16 bytes, are read back over the 32-byte padded array.
                H5TB.ReadTable(group, "padded", marshaller.Alloc(padded));
            }
            // The values turn up at offsets 0, 8, 16 and 24, so the padded stride is kept on disk
            // and on read.
            Assert.Equal((1, 1.5, 2, 2.5), (BitConverter.ToInt32(padded, 0), BitConverter.ToDouble(padded, 8),
                                            BitConverter.ToInt32(padded, 16), BitConverter.ToDouble(padded, 24)));

            H5G.Close(group);
            H5F.Close(file);
        }

        /// <summary>
        /// The strings here are stored record by record in a flat array, fields first within each
        /// record.
        /// </summary>
        [Fact]
        public void Utf8TableIsMadeFilledAndRead()
        {
            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            H5GroupId group = H5G.Create(file, "tables");
            string[] fields = { "key", "wert", "値" };
            // This makes 2 records of 3 fields from 6 strings. Success is shown by a non-negative
            // return value.
            Assert.True(H5TB.UTF8.MakeTable("strings", group, "s", 3, 2, fields,
                                            new[] { "a", "ä", "あ", "c", "ç", "ち" }) >= 0);
            // Making "s" again reports failure with a negative value instead of throwing.
            Assert.True(H5TB.UTF8.MakeTable("strings", group, "s", 3, 1, fields, new[] { "x", "y", "z" }) < 0);
            // Inserting at position 1 puts the "b" record between the "a" and "c" records.
            H5TB.UTF8.InsertRecord(group, "s", 1, 1, new[] { "b", "ß", "い" });

            var read = new string[9];
            // 3 records × 3 fields need 9 slots.
            H5TB.UTF8.ReadTable(group, "s", ref read);
            Assert.Equal(new[] { "a", "ä", "あ", "b", "ß", "い", "c", "ç", "ち" }, read);
            var names = new List<string>();
            H5TB.GetFieldNames(group, "s", names);
            Assert.Equal(fields, names);
            var tooSmall = new string[8];
            // An array of 8 slots is too short for the 9 stored strings and throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => H5TB.UTF8.ReadTable(group, "s", ref tooSmall));
            // Start 9 is beyond the 3 records in the table.
            Assert.Throws<HDF5Exception>(() => H5TB.UTF8.InsertRecord(group, "s", 9, 1, new[] { "x", "y", "z" }));

            H5G.Close(group);
            H5F.Close(file);
        }
    }
}
