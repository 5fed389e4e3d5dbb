/*
 * Covers the layer around the HDF5 calls: reading the error stack after a failed call, the default
 * property list ids, loading the native library and looking up its symbols, and MarshalBLT packing
 * records and strings into native buffers. The marshalling tests read and write those buffers
 * directly with Marshal, so they spell out the packed record layout byte offset by byte offset.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Melviren.HDF5.Interop;
using Xunit;

namespace Melviren.HDF5.Interop.Tests
{
    /// <summary>Error stack, default property lists, native loading and marshalling.</summary>
    public class ErrorPropertyLoadingTests
    {
        [Fact]
        public void FailedCallLeavesAReadableErrorStack()
        {
            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            // The failed open leaves messages on the error stack for the checks below.
            Assert.Throws<HDF5Exception>(() => H5G.Open(file, "missing"));

            // The text numbers each stack entry from #0, one entry per line start.
            H5E.GetMessageInformation(out string text);
            Assert.StartsWith("#0: ", text);
            Assert.Contains("H5Gopen2", text);
            Assert.Contains("Symbol table", text);
            Assert.Contains("Object not found", text);
            // Counts the lines that start an entry, such as "#0: " and "#1: ".
            int entries = Regex.Matches(text, "^#\\d+: ", RegexOptions.Multiline).Count;
            Assert.True(entries > 1);
            // NumberOfMessages on CurrentStack must agree with that count.
            Assert.Equal((ulong)entries, H5E.NumberOfMessages(H5E.CurrentStack));

            // CurrentStack took the messages off the stack.
            H5E.GetMessageInformation(out text);
            // The second read finds nothing left.
            Assert.Equal(string.Empty, text);
            Assert.Equal(0UL, H5E.NumberOfMessages(H5E.CurrentStack));
            H5F.Close(file);
        }

        [Fact]
        public void DefaultPropertyListsServeTheCallsThatTakeOne()
        {
            // Each member of the dataset enum maps to the id of a generic property list.
            foreach (H5P.DATASET member in Enum.GetValues(typeof(H5P.DATASET)))
            {
                Assert.Equal(H5I.ObjectType.GENPROP_LST, H5I.GetType(new H5PropertyListId(H5P.GetHDF5TypeId(member))));
            }
            foreach (H5P.LINK member in Enum.GetValues(typeof(H5P.LINK)))
            {
                Assert.Equal(H5I.ObjectType.GENPROP_LST, H5I.GetType(new H5PropertyListId(H5P.GetHDF5TypeId(member))));
            }
            // 7 is no member of the enum and has no mapping.
            Assert.Throws<NotImplementedException>(() => H5P.GetHDF5TypeId((H5P.DATASET)7));

            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            H5GroupId root = H5G.Open(file, "/");
            TestFiles.MakeTable(root, "table", new object[,] { { 1, 1.0, "a" } });
            var datasetAccess = new H5PropertyListId(H5P.GetHDF5TypeId(H5P.DATASET.ACCESS_DEFAULT));
            var linkAccess = new H5PropertyListId(H5P.GetHDF5TypeId(H5P.LINK.ACCESS_DEFAULT));

            H5D.Close(H5D.Open(root, "table", datasetAccess));
            // The default link access list goes to each call below that takes one.
            H5O.GetInfoByName(root, "table", out H5O.Information info, linkAccess);
            Assert.Equal(H5O.Type.H5O_TYPE_DATASET, info.type);
            H5L.Delete(root, "table", linkAccess);
            Assert.False(H5L.Exists(root, "table"));
            // Once the link is gone, a second delete throws.
            Assert.Throws<HDF5Exception>(() => H5L.Delete(root, "table", linkAccess));

            H5G.Close(root);
            H5F.Close(file);
        }

        [Fact]
        public void NativeLibraryIsFoundLoadedAndRead()
        {
            // The expected library name here is libhdf5.so, and the full path ends with it.
            Assert.Equal("libhdf5.so", H5.GetHdf5DllName());
            Assert.Equal("libhdf5.so", Path.GetFileName(H5.GetHdf5DllPath()));

            IntPtr library = PInvokeUtility.LoadLibrary(H5.GetHdf5DllPath());
            Assert.NotEqual(IntPtr.Zero, library);
            IntPtr nativeInt = PInvokeUtility.GetProcAddress(library, "H5T_NATIVE_INT_g");
            // The global H5T_NATIVE_INT_g holds the same id that H5T.NATIVE_INT reports.
            Assert.Equal(H5T.NATIVE_INT.Id, Marshal.ReadInt32(nativeInt));
            // An unknown symbol gives IntPtr.Zero and leaves an error message to fetch.
            Assert.Equal(IntPtr.Zero, PInvokeUtility.GetProcAddress(library, "H5T_NO_SUCH_g"));
            Assert.NotNull(PInvokeUtility.GetLastError());
            PInvokeUtility.FreeLibrary(library);

            Assert.Equal(IntPtr.Zero, PInvokeUtility.LoadLibrary("libmelviren-missing.so"));
            Assert.Contains("libmelviren-missing.so", PInvokeUtility.GetLastError());
            // The message is handed out once and then cleared, so the next call returns null.
            Assert.Null(PInvokeUtility.GetLastError());

            // The member name is native memory, released through H5.FreeMemory.
            H5CompoundDataType compound = H5T.Compound.Create(new[] { "größe" }, new ulong[] { 0 },
                                                              new[] { H5T.NATIVE_INT }, 4);
            Assert.Equal("größe", H5T.GetMemberName(compound, 0));
            H5T.Close(compound);
        }

        [Fact]
        public void MarshalBltPacksRecordsAndReadsThemBack()
        {
            object[,] rows = { { 7, 0.5, "sieben" }, { -8, 2.0, "ocho" } };
            using (var marshaller = new MarshalBLT())
            {
                IntPtr buffer = marshaller.Alloc(rows, TestFiles.Columns);
                // Records are packed without padding: int at 0, double at 4, string pointer at 12,
                // so with 8-byte pointers each record takes 20 bytes and the second starts at 20.
                int record = 12 + IntPtr.Size;
                Assert.Equal(-8, Marshal.ReadInt32(buffer, record));
                Assert.Equal(2.0, BitConverter.Int64BitsToDouble(Marshal.ReadInt64(buffer, record + 4)));
                Assert.Equal("ocho", MarshalUtility.PtrToStringUTF8(Marshal.ReadIntPtr(buffer, record + 12)));
            }

            var read = new object[2, 3];
            IntPtr text = Marshal.StringToCoTaskMemUTF8("größe");
            using (var marshaller = new MarshalBLT())
            {
                // The true flag marks the buffer for reading, so disposing the marshaller copies
                // it back into read.
                IntPtr buffer = marshaller.Alloc(read, TestFiles.Columns, true);
                // Only the second record is filled: int at 12 + IntPtr.Size, the double 4 bytes
                // after it and the pointer 12 bytes after it.
                Marshal.WriteInt32(buffer, 12 + IntPtr.Size, 42);
                Marshal.WriteInt64(buffer, 16 + IntPtr.Size, BitConverter.DoubleToInt64Bits(1.25));
                Marshal.WriteIntPtr(buffer, 24 + IntPtr.Size, text);
            }
            // Freed only after the using block, because the copy back reads the string through
            // this pointer.
            Marshal.FreeCoTaskMem(text);
            // Empty cells were packed as the types' MaxValue, and nothing overwrote the first record.
            Assert.Equal(new object[,] { { int.MaxValue, double.MaxValue, "" }, { 42, 1.25, "größe" } }, read);
        }

        [Fact]
        public void MarshallingRulesForStringsAndElementTypes()
        {
            // Disposed explicitly further down, since the copy back into strings happens then.
            var marshaller = new MarshalBLT();
            // For null, Alloc still returns a slot whose first bytes are zero, which reads both as
            // a zero pointer and as an empty string.
            IntPtr nullSlot = marshaller.Alloc((string)null);
            Assert.Equal(IntPtr.Zero, Marshal.ReadIntPtr(nullSlot));
            Assert.Equal(string.Empty, MarshalUtility.PtrToStringUTF8(nullSlot));
            Assert.Equal("Grüße 日本", MarshalUtility.PtrToStringUTF8(marshaller.Alloc("Grüße 日本")));

            var strings = new[] { "a", null };
            // With true, the pointer array is copied back into strings on Dispose; slot 1 then
            // gets a pointer to "zwei", which replaces the null.
            IntPtr pointers = marshaller.Alloc(strings, true);
            Marshal.WriteIntPtr(pointers, IntPtr.Size, marshaller.Alloc("zwei"));
            // long arrays and float matrices are unsupported element types, and a long column is
            // not implemented for records.
            Assert.Throws<NotSupportedException>(() => marshaller.Alloc(new long[1]));
            Assert.Throws<NotSupportedException>(() => marshaller.Alloc(new float[1, 1]));
            Assert.Throws<NotImplementedException>(() => marshaller.Alloc(new object[1, 1], new[] { typeof(long) }));
            marshaller.Dispose();
            Assert.Equal(new[] { "a", "zwei" }, strings);

            // UTF-8 bytes with a trailing zero: 0x61 for a, then 0xC3 0xA4 for ä.
            Assert.Equal(new byte[] { 0x61, 0xC3, 0xA4, 0 }, BitConverterExt.GetBytes("aä"));
            // The test expects 8 bytes for an IntPtr.
            Assert.Equal(8, BitConverterExt.GetBytes(new IntPtr(1)).Length);
            IntPtr empty = Marshal.StringToCoTaskMemUTF8(string.Empty);
            Assert.Equal(string.Empty, MarshalUtility.PtrToStringUTF8(empty));
            Marshal.FreeCoTaskMem(empty);
        }
    }
}
