using System;
using System.IO;
using Melviren.HDF5.Interop;
using Xunit;

// HDF5 keeps one error stack and its ids per process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melviren.HDF5.Interop.Tests
{
    /// <summary>
    /// Paths of fresh files for one test, and a table of (id int, value double, name string)
    /// records made the way a caller of H5TB makes one.
    /// </summary>
    internal static class TestFiles
    {
        internal static readonly Type[] Columns = { typeof(int), typeof(double), typeof(string) };
        internal static readonly string[] FieldNames = { "id", "value", "name" };

        internal static string NewPath(string extension = ".h5")
        {
            return Path.Combine(Path.GetTempPath(), "melviren-" + Guid.NewGuid().ToString("N") + extension);
        }

        internal static void MakeTable(H5GroupId group, string name, object[,] records)
        {
            H5TB.GetFieldInfo(Columns, out ulong[] sizes, out ulong[] offsets, out H5DataTypeId[] types, out ulong recordSize);
            using (var marshaller = new MarshalBLT())
            {
                IntPtr data = marshaller.Alloc(records, Columns);
                H5TB.MakeTable(group, name, "table", (ulong)records.GetLength(0), recordSize, FieldNames, offsets,
                               types, 0, IntPtr.Zero, false, data);
            }
        }

        internal static object[,] ReadTable(H5GroupId group, string name)
        {
            H5TB.GetTableInfo(group, name, out ulong nFields, out ulong nRecords);
            var records = new object[nRecords, nFields];
            using (var marshaller = new MarshalBLT())
            {
                H5TB.ReadTable(group, name, marshaller.Alloc(records, Columns, true));
            }
            return records;
        }

        internal static H5CompoundDataType RecordType()
        {
            H5TB.GetFieldInfo(Columns, out ulong[] sizes, out ulong[] offsets, out H5DataTypeId[] types, out ulong recordSize);
            return H5T.Compound.Create(FieldNames, offsets, types, recordSize);
        }
    }
}
