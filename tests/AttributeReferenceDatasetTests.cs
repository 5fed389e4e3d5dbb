/*
 * Exercises attribute, object-reference and dataset calls against fresh HDF5 files, asserting both
 * the results and the exceptions expected on bad input. Each test makes its own file through
 * TestFiles, builds groups or tables, checks them and closes the ids it opened. String attributes
 * are checked on a group and on a table dataset alike, compound attributes reuse the Records rows,
 * and references are stored in attributes and opened again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melviren.HDF5.Interop;
using Xunit;

namespace Melviren.HDF5.Interop.Tests
{
    /// <summary>Attributes, object references, datasets.</summary>
    public class AttributeReferenceDatasetTests
    {
        /// <summary>
        /// Three rows of int, double and string cells, used both as table contents and as compound
        /// attribute values.
        /// </summary>
        private static readonly object[,] Records = { { 1, 1.5, "one" }, { 2, 2.5, "zwei" }, { 3, -3.25, "trois" } };

        [Fact]
        public void StringAttributesAreWrittenReadListedAndDeleted()
        {
            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            H5GroupId group = H5G.Create(file, "group");
            TestFiles.MakeTable(group, "table", Records);
            H5DatasetId dataset = H5D.Open(group, "table");
            string[] values = { "ascii", "Grüße", "日本語", "" };

            // Runs the same checks on a group and on a dataset, since both can own attributes.
            foreach (H5PrimaryDataObject owner in new H5PrimaryDataObject[] { group, dataset })
            {
                // Created out of alphabetical order, so the listing below shows that names come
                // back sorted.
                foreach (string name in new[] { "b", "c", "a" })
                {
                    H5AttributeId created = H5A.Create(owner, name, H5T.UTF8_SV, H5S.CompoundDataSpace(4));
                    H5A.UTF8.Write(created, values);
                    H5A.Close(created);
                }

                H5AttributeId attribute = H5A.Open(owner, "c");
                Assert.Equal(4UL, H5S.GetSimpleExtentNPoints(H5A.GetSpace(attribute)));
                H5DataTypeId type = H5A.GetDataType(attribute);
                Assert.True(H5T.AreEqual(H5T.UTF8_SV, type));
                Assert.Equal(H5T.CSET.UTF8, H5T.GetCSET(type));
                H5T.Close(type);
                // One slot larger than the four-element attribute; the test expects the extra slot
                // to come back as an empty string.
                var read = new string[5];
                H5A.UTF8.Read(attribute, ref read);
                Assert.Equal(new[] { "ascii", "Grüße", "日本語", "", "" }, read);
                // Five values do not fit the four-element dataspace, so the write throws.
                Assert.Throws<ArgumentOutOfRangeException>(() => H5A.UTF8.Write(attribute, new string[5]));
                // Writing fewer values than the dataspace holds is accepted; the read below shows
                // the remaining elements as empty strings.
                H5A.UTF8.Write(attribute, new[] { "only" });
                H5A.UTF8.Read(attribute, ref read);
                Assert.Equal(new[] { "only", "", "", "", "" }, read);
                var shortBuffer = new string[3];
                // A buffer shorter than the attribute throws instead of being filled partly.
                Assert.Throws<ArgumentOutOfRangeException>(() => H5A.UTF8.Read(attribute, ref shortBuffer));
                H5A.Close(attribute);
                Assert.Throws<HDF5Exception>(() => H5A.Open(owner, "missing"));
                // A name that already exists on the owner cannot be created again.
                Assert.Throws<HDF5Exception>(() => H5A.Create(owner, "a", H5T.UTF8_SV, H5S.CompoundDataSpace(1)));

                Assert.True(H5A.Exists(owner, "a"));
                Assert.False(H5A.Exists(owner, "missing"));
                var names = new List<string>();
                H5A.GetAttributeNames(owner, names);
                // A table also carries the attributes that H5TB writes (CLASS, TITLE, ...).
                Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), names);
                // Keeping only one-letter names filters those extra attributes out.
                Assert.Equal(new[] { "a", "b", "c" }, names.FindAll(n => n.Length == 1));
                H5A.Delete(owner, "b");
                Assert.False(H5A.Exists(owner, "b"));
                // Deleting a name that is already gone throws.
                Assert.Throws<HDF5Exception>(() => H5A.Delete(owner, "b"));
                names.Clear();
                H5A.GetAttributeNames(owner, names);
                Assert.Equal(new[] { "a", "c" }, names.FindAll(n => n.Length == 1));
            }

            H5D.Close(dataset);
            H5G.Close(group);
            // After the group id is closed, Exists answers false instead of throwing.
            Assert.False(H5A.Exists(group, "a"));
            H5F.Close(file);
        }

        [Fact]
        public void CompoundAttributesCarryRecordsAndSingleFields()
        {
            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            H5GroupId group = H5G.Create(file, "group");
            H5CompoundDataType recordType = TestFiles.RecordType();

            // A compound attribute with three elements, one per row of Records.
            H5AttributeId attribute = H5A.Create(group, "records", recordType, H5S.CompoundDataSpace(3));
            H5A.Write(attribute, recordType, Records);
            var read = new object[3, 3];
            H5A.Read(attribute, recordType, ref read);
            Assert.Equal(Records, read);
            H5A.Close(attribute);

            // Used as the read type, this one-member compound of size 8 takes only the double
            // column out of each stored record, as the expected 1.5, 2.5 and -3.25 show.
            H5CompoundDataType doubleType = H5T.Compound.Create(new[] { "value" }, new ulong[] { 0 },
                                                                new[] { H5T.NATIVE_DOUBLE }, 8);
            attribute = H5A.Open(group, "records");
            var values = new double[3];
            H5A.Read(attribute, doubleType, ref values);
            Assert.Equal(new[] { 1.5, 2.5, -3.25 }, values);

            // Its size is IntPtr.Size because a variable-length string member is held in memory as
            // a pointer.
            H5CompoundDataType stringType = H5T.Compound.Create(new[] { "name" }, new ulong[] { 0 },
                                                                new[] { H5T.UTF8_SV }, (ulong)IntPtr.Size);
            var names = new string[3];
            H5A.Read(attribute, stringType, ref names);
            Assert.Equal(new[] { "one", "zwei", "trois" }, names);
            H5A.Close(attribute);

            H5T.Close(recordType);
            H5T.Close(doubleType);
            H5T.Close(stringType);
            H5G.Close(group);
            H5F.Close(file);
        }

        [Fact]
        public void ObjectReferencesAreStoredReadAndOpened()
        {
            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            H5GroupId root = H5G.Open(file, "/");
            // The group only has to exist as a reference target, so its id is closed at once.
            H5G.Close(H5G.Create(root, "group"));
            TestFiles.MakeTable(root, "table", Records);

            foreach (string name in new[] { "group", "table" })
            {
                // A reference built from the object's name relative to root, stored below in its
                // own one-element attribute of the object-reference type.
                H5R.Reference created = H5R.Create(root, name);
                H5AttributeId attribute = H5A.Create(root, name + "-ref", H5T.STD_REF_OBJ, H5S.CompoundDataSpace(1));
                H5A.Reference.Write(attribute, created);
                H5A.Close(attribute);
            }

            H5AttributeId groupAttribute = H5A.Open(root, "group-ref");
            H5R.Reference groupReference = H5A.Reference.Read(groupAttribute);
            H5A.Close(groupAttribute);
            Assert.Equal(H5O.Type.H5O_TYPE_GROUP, H5R.GetObjectType(root, groupReference));
            // Open returns the base type; the runtime type follows the referenced object,
            // H5GroupId here and H5DatasetId for the table.
            H5PrimaryDataObject group = H5R.Open(root, groupReference);
            Assert.IsType<H5GroupId>(group);
            Assert.Equal("/group", H5I.UTF8.GetName(group));
            H5G.Close((H5GroupId)group);

            H5AttributeId tableAttribute = H5A.Open(root, "table-ref");
            H5R.Reference tableReference = H5A.Reference.Read(tableAttribute);
            H5A.Close(tableAttribute);
            Assert.Equal(H5O.Type.H5O_TYPE_DATASET, H5R.GetObjectType(root, tableReference));
            H5PrimaryDataObject table = H5R.Open(root, tableReference);
            Assert.IsType<H5DatasetId>(table);
            Assert.Equal("/table", H5I.UTF8.GetName(table));
            H5D.Close((H5DatasetId)table);

            H5DataSpaceId space = H5S.CompoundDataSpace(1);
            // A region reference to the table with a one-element selection; it still reports and
            // opens as a dataset.
            H5R.Reference region = H5R.Create(root, "table", H5R.Type.H5R_DATASET_REGION, space);
            Assert.Equal(H5O.Type.H5O_TYPE_DATASET, H5R.GetObjectType(root, region));
            H5D.Close((H5DatasetId)H5R.Open(root, region));
            // Asking for a plain object reference while passing a dataspace, with the group as
            // target, is expected to throw.
            Assert.Throws<HDF5Exception>(() => H5R.Create(root, "group", H5R.Type.H5R_OBJECT, space));
            Assert.Throws<HDF5Exception>(() => H5R.Create(root, "missing"));
            H5S.Close(space);
            H5G.Close(root);
            H5F.Close(file);
        }

        [Fact]
        public void DatasetsOpenWithOrWithoutAnAccessListAndGiveTheirType()
        {
            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            H5GroupId group = H5G.Create(file, "group");
            TestFiles.MakeTable(group, "table", Records);
            H5CompoundDataType recordType = TestFiles.RecordType();

            var access = new H5PropertyListId(H5P.GetHDF5TypeId(H5P.DATASET.ACCESS_DEFAULT));
            // Opens once with a null access list and once with the default dataset access list;
            // both must give the same type.
            foreach (H5PropertyListId list in new[] { null, access })
            {
                H5DatasetId dataset = H5D.Open(group, "table", list);
                H5DataTypeId type = H5D.GetDataType(dataset);
                // The stored type equals the compound from TestFiles.RecordType, and its third
                // member is called name.
                Assert.True(H5T.AreEqual(recordType, type));
                Assert.Equal("name", H5T.GetMemberName(type, 2));
                H5T.Close(type);
                H5D.Close(dataset);
                // A second close of the same id throws.
                Assert.Throws<HDF5Exception>(() => H5D.Close(dataset));
            }
            Assert.Throws<HDF5Exception>(() => H5D.Open(group, "missing"));
            // Wrapping a group's raw id as a dataset id makes the dataset call fail with
            // HDF5Exception.
            Assert.Throws<HDF5Exception>(() => H5D.GetDataType(new H5DatasetId(group.Id)));

            H5T.Close(recordType);
            H5G.Close(group);
            H5F.Close(file);
        }
    }
}
