/*
 * Checks dataspace and datatype helpers without opening a file: simple and record dataspaces,
 * sizes and character sets of predefined types, copies and resizes of types, and compound types
 * built by hand or from the TestFiles column layout. Each test closes what it creates and also
 * asserts the exceptions for closed ids, bad sizes and unsupported members.
 */
using System;
using Melviren.HDF5.Interop;
using Xunit;

namespace Melviren.HDF5.Interop.Tests
{
    /// <summary>Dataspaces and datatypes.</summary>
    public class DataspaceDatatypeTests
    {
        [Fact]
        public void SimpleDataspacesGiveTheirDimsAndPointsBack()
        {
            // With no maximum dimensions given, maxDims comes back equal to the current dims.
            H5DataSpaceId fixedSpace = H5S.create_simple(2, new ulong[] { 3, 4 });
            Assert.Equal(2, H5S.GetSimpleExtentDims(fixedSpace, out ulong[] dims, out ulong[] maxDims));
            Assert.Equal(new ulong[] { 3, 4 }, dims);
            Assert.Equal(new ulong[] { 3, 4 }, maxDims);
            // The point count is the product of the dims: 3 times 4 gives 12.
            Assert.Equal(12UL, H5S.GetSimpleExtentNPoints(fixedSpace));
            H5S.Close(fixedSpace);
            // A closed dataspace id can be neither closed again nor queried.
            Assert.Throws<HDF5Exception>(() => H5S.Close(fixedSpace));
            Assert.Throws<HDF5Exception>(() => H5S.GetSimpleExtentNPoints(fixedSpace));

            H5DataSpaceId growing = H5S.create_simple(2, new ulong[] { 2, 5 }, new ulong[] { 10, H5S.UNLIMITED });
            H5S.GetSimpleExtentDims(growing, out dims, out maxDims);
            Assert.Equal(new ulong[] { 2, 5 }, dims);
            Assert.Equal(new ulong[] { 10, H5S.UNLIMITED }, maxDims);
            // Counted from the current dims, 2 times 5, not from the maximums.
            Assert.Equal(10UL, H5S.GetSimpleExtentNPoints(growing));
            H5S.Close(growing);
            // A maximum of 4 below the current size of 5 is rejected.
            Assert.Throws<HDF5Exception>(() => H5S.create_simple(1, new ulong[] { 5 }, new ulong[] { 4 }));

            H5DataSpaceId records = H5S.CompoundDataSpace(7);
            // CompoundDataSpace(n) is one-dimensional with n elements.
            Assert.Equal(1, H5S.GetSimpleExtentDims(records, out dims, out maxDims));
            Assert.Equal(new ulong[] { 7 }, dims);
            Assert.Equal(7UL, H5S.GetSimpleExtentNPoints(records));
            H5S.Close(records);
        }

        [Fact]
        public void PredefinedTypesHaveTheirSizesAndCharacterSets()
        {
            Assert.Equal(4UL, H5T.GetSize(H5T.NATIVE_INT));
            Assert.Equal(8UL, H5T.GetSize(H5T.NATIVE_DOUBLE));
            Assert.Equal(1UL, H5T.GetSize(H5T.C_S1));
            Assert.Equal(1UL, H5T.GetSize(H5T.UTF8_S1));
            // A variable-length string takes the size of one pointer.
            Assert.Equal((ulong)IntPtr.Size, H5T.GetSize(H5T.UTF8_SV));
            Assert.Equal(H5T.CSET.ASCII, H5T.GetCSET(H5T.C_S1));
            Assert.Equal(H5T.CSET.UTF8, H5T.GetCSET(H5T.UTF8_S1));
            Assert.Equal(H5T.CSET.UTF8, H5T.GetCSET(H5T.UTF8_SV));
            // The very same instance is returned, not merely an equal type.
            Assert.Same(H5T.UTF8_SV, H5T.GetExtendedType(H5T.H5ExtType.UTF8_VS));
            // A character set belongs only to string types, so asking an integer type throws.
            Assert.Throws<HDF5Exception>(() => H5T.GetCSET(H5T.NATIVE_INT));

            H5DataTypeId copy = H5T.Copy(H5T.NativeDataType.NATIVE_INT);
            Assert.True(H5T.AreEqual(H5T.NATIVE_INT, copy));
            Assert.False(H5T.AreEqual(H5T.NATIVE_DOUBLE, copy));
            H5T.Close(copy);
            Assert.Throws<HDF5Exception>(() => H5T.Close(copy));
            H5DataTypeId utf8 = H5T.Copy(H5T.H5ExtType.UTF8_VS);
            Assert.True(H5T.AreEqual(H5T.UTF8_SV, utf8));
            H5T.Close(utf8);
            H5DataTypeId text = H5T.Copy(H5T.C_S1);
            H5T.SetSize(text, 16);
            Assert.Equal(16UL, H5T.GetSize(text));
            // Resizing the copy to 16 bytes makes it differ from the one-byte original.
            Assert.False(H5T.AreEqual(H5T.C_S1, text));
            H5T.Close(text);
            Assert.Throws<NotImplementedException>(() => H5T.GetNativeDataType(H5T.NativeDataType.STD_I8BE));
        }

        [Fact]
        public void CompoundTypesAreBuiltAndReadBack()
        {
            // An empty compound keeps its given size and has no members; a size of 0 is rejected.
            H5DataTypeId empty = H5T.Create(H5T.Class.H5T_COMPOUND, 16);
            Assert.Equal(16UL, H5T.GetSize(empty));
            Assert.Equal(0, H5T.GetMemberCount(empty));
            H5T.Close(empty);
            Assert.Throws<HDF5Exception>(() => H5T.Create(H5T.Class.H5T_COMPOUND, 0));

            H5TB.GetFieldInfo(TestFiles.Columns, out ulong[] sizes, out ulong[] offsets, out H5DataTypeId[] types,
                              out ulong recordSize);
            H5CompoundDataType compound = H5T.Compound.Create(TestFiles.FieldNames, offsets, types, recordSize);
            // RecordStructure gives back the column types the compound was built from.
            Assert.Equal(TestFiles.Columns, compound.RecordStructure);
            Assert.Equal(3, H5T.GetMemberCount(compound));
            Assert.Equal(recordSize, H5T.GetSize(compound));
            for (int k = 0; k < 3; k++)
            {
                Assert.Equal(TestFiles.FieldNames[k], H5T.GetMemberName(compound, (ulong)k));
                Assert.Equal(offsets[k], H5T.GetMemberOffset(compound, (ulong)k));
                H5DataTypeId member = H5T.GetMemberType(compound, (ulong)k);
                Assert.True(H5T.AreEqual(types[k], member));
                H5T.Close(member);
            }
            // Member indexes run from 0 to 2, so 3 throws.
            Assert.Throws<HDF5Exception>(() => H5T.GetMemberType(compound, 3));
            H5T.Close(compound);

            // A fixed-length C string member is refused with NotSupportedException, not
            // HDF5Exception.
            Assert.Throws<NotSupportedException>(() => H5T.Compound.Create(new[] { "c" }, new ulong[] { 0 },
                                                                           new[] { H5T.C_S1 }, 1));
            // An 8-byte double at offset 4 would end at byte 12, past the compound's size of 8.
            Assert.Throws<HDF5Exception>(() => H5T.Compound.Create(new[] { "v" }, new ulong[] { 4 },
                                                                   new[] { H5T.NATIVE_DOUBLE }, 8));
        }
    }
}
