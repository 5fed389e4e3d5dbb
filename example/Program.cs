/*
 * Creates an HDF5 file with an /inventory group, stores a two-element UTF-8 attribute, writes a
 * three-row table and adds a fourth row, then reads the attribute, the rows and the group's link
 * names back and prints them. The single columns array shapes both the table layout and every
 * MarshalBLT buffer. Everything is read before the group and file are closed.
 */
using System;
using System.Collections.Generic;
using Melviren.HDF5.Interop;

namespace Melviren.HDF5.Interop.Example
{
    /// <summary>
    /// Writes a group with a UTF-8 attribute and a typed table to an HDF5 file, reads both back and
    /// prints them. The file's path is the first argument (example.h5 by default).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : "example.h5";
            // Column types in field order; GetFieldInfo and each Alloc call rely on this order
            // matching fieldNames and the cells of every record row.
            Type[] columns = { typeof(int), typeof(double), typeof(string) };
            string[] fieldNames = { "id", "weight", "name" };

            H5FileId file = H5F.Create(path, H5F.OpenMode.ACC_TRUNC);
            H5GroupId group = H5G.Create(file, "/inventory");

            H5AttributeId attribute = H5A.Create(group, "labels", H5T.UTF8_SV, H5S.CompoundDataSpace(2));
            H5A.UTF8.Write(attribute, new[] { "Lager", "倉庫" });
            H5A.Close(attribute);

            H5TB.GetFieldInfo(columns, out ulong[] sizes, out ulong[] offsets, out H5DataTypeId[] types, out ulong recordSize);
            object[,] records = { { 1, 2.5, "bolt" }, { 2, 0.75, "nut" }, { 3, 12.0, "bracket" } };
            using (var marshaller = new MarshalBLT())
            {
                H5TB.MakeTable(group, "parts", "Parts", 3, recordSize, fieldNames, offsets, types, 0, IntPtr.Zero, false,
                               marshaller.Alloc(records, columns));
            }
            using (var marshaller = new MarshalBLT())
            {
                // Inserts one record at position 3, just past the three rows written above, so it
                // becomes the fourth row.
                H5TB.InsertRecord(group, "parts", 3, 1, marshaller.Alloc(new object[,] { { 4, 0.1, "washer" } }, columns));
            }

            attribute = H5A.Open(group, "labels");
            var labels = new string[2];
            H5A.UTF8.Read(attribute, ref labels);
            H5A.Close(attribute);

            H5TB.GetTableInfo(group, "parts", out ulong nFields, out ulong nRecords);
            // Sized from the stored table, so it also holds the inserted row: 4 records by 3
            // fields.
            var table = new object[nRecords, nFields];
            using (var marshaller = new MarshalBLT())
            {
                // The true flag makes the marshaller copy the buffer back into table when it is
                // disposed, so table is filled only once this using block ends.
                H5TB.ReadTable(group, "parts", marshaller.Alloc(table, columns, true));
            }

            var links = new List<string>();
            H5L.GetLinkNames(group, links);

            H5G.Close(group);
            H5F.Close(file);

            Console.WriteLine("file: " + path);
            Console.WriteLine("labels: " + string.Join(", ", labels));
            Console.WriteLine("links in /inventory: " + string.Join(", ", links));
            Console.WriteLine(string.Join("\t", fieldNames));
            for (int i = 0; i < table.GetLength(0); i++)
            {
                Console.WriteLine("{0}\t{1}\t{2}", table[i, 0], table[i, 1], table[i, 2]);
            }
        }
    }
}
