/*
 * Tests files, groups, links, objects and identifiers, each test on a new file. Files are opened
 * in read-only and read-write modes and compared against a plain text file, and the open-object
 * count is tracked as ids open and close. Groups are reached by relative and absolute paths, links
 * are listed, filtered by type, moved, copied and deleted, objects are opened, copied and
 * described, and identifiers report their type and path, also after closing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melviren.HDF5.Interop;
using Xunit;

namespace Melviren.HDF5.Interop.Tests
{
    /// <summary>Files, open-object count, groups, links, objects, identifiers.</summary>
    public class FileGroupLinkObjectTests
    {
        /// <summary>
        /// Builds a fresh array on each call, so no test can change the rows another one uses.
        /// </summary>
        private static object[,] Records()
        {
            return new object[,] { { 1, 1.5, "one" }, { 2, 2.5, "two" } };
        }

        [Fact]
        public void FileIsCreatedClosedAndOpenedAgainInBothModes()
        {
            string path = TestFiles.NewPath();
            // A text file for IsHdf5 and Open to reject.
            string text = TestFiles.NewPath(".txt");
            File.WriteAllText(text, "not an HDF5 file");

            // Creates the file and closes it at once, so the opens that follow start from an empty
            // file.
            H5F.Close(H5F.Create(path, H5F.OpenMode.ACC_TRUNC));
            H5FileId readOnly = H5F.Open(path, H5F.OpenMode.ACC_RDONLY);
            // A file opened read-only refuses new groups.
            Assert.Throws<HDF5Exception>(() => H5G.Create(readOnly, "g"));
            H5F.Close(readOnly);
            H5FileId readWrite = H5F.Open(path, H5F.OpenMode.ACC_RDWR);
            H5G.Close(H5G.Create(readWrite, "g"));
            H5F.Close(readWrite);

            Assert.True(H5F.IsHdf5(path));
            Assert.False(H5F.IsHdf5(text));
            // A path that does not exist gives false rather than an exception.
            Assert.False(H5F.IsHdf5(TestFiles.NewPath()));
            Assert.Throws<HDF5Exception>(() => H5F.Open(text, H5F.OpenMode.ACC_RDONLY));
        }

        [Fact]
        public void ObjectCountFollowsTheIdsLeftOpen()
        {
            string path = TestFiles.NewPath();
            H5FileId file = H5F.Create(path, H5F.OpenMode.ACC_TRUNC);
            // Only the file id itself is open, which still counts as all identifiers closed.
            Assert.Equal(1UL, H5F.GetObjectCount(file, H5F.AllObjectTypes));
            Assert.True(H5F.AllIdentifiersClosed(file));

            H5GroupId group = H5G.Create(file, "g");
            H5AttributeId attribute = H5A.Create(group, "a", H5T.UTF8_SV, H5S.CompoundDataSpace(1));
            // File, group and attribute make three open ids, one of them an attribute.
            Assert.Equal(3UL, H5F.GetObjectCount(file, H5F.AllObjectTypes));
            Assert.Equal(1UL, H5F.GetObjectCount(file, H5F.ObjectType.ATTR));
            Assert.False(H5F.AllIdentifiersClosed(file));

            H5A.Close(attribute);
            // Still false while the group stays open.
            Assert.False(H5F.AllIdentifiersClosed(file));
            H5G.Close(group);
            Assert.True(H5F.AllIdentifiersClosed(file));

            H5FileId second = H5F.Open(path, H5F.OpenMode.ACC_RDWR);
            // A second open of the same path counts as an open identifier on the first file id.
            Assert.False(H5F.AllIdentifiersClosed(file));
            H5F.Close(second);
            Assert.True(H5F.AllIdentifiersClosed(file));
            H5F.Close(file);
        }

        [Fact]
        public void GroupsNestByRelativeAndAbsolutePath()
        {
            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            H5GroupId a = H5G.Create(file, "/a");
            H5GroupId b = H5G.Create(a, "b");
            // The absolute path from the file creates c inside the b made just above.
            H5G.Close(H5G.Create(file, "/a/b/c"));

            H5GroupId c = H5G.Open(b, "c");
            Assert.Equal("/a/b/c", H5I.UTF8.GetName(c));
            // An absolute path resolves from the root, whatever group is given as location.
            H5GroupId absolute = H5G.Open(a, "/a/b");
            Assert.Equal("/a/b", H5I.UTF8.GetName(absolute));
            Assert.Throws<HDF5Exception>(() => H5G.Open(a, "missing"));
            // An existing name cannot be created again.
            Assert.Throws<HDF5Exception>(() => H5G.Create(a, "b"));

            foreach (H5GroupId group in new[] { c, absolute, b, a })
            {
                H5G.Close(group);
            }
            // Closing an already closed group throws.
            Assert.Throws<HDF5Exception>(() => H5G.Close(a));
            H5F.Close(file);
        }

        [Fact]
        public void LinksAreListedTestedMovedCopiedAndDeleted()
        {
            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            H5GroupId root = H5G.Open(file, "/");
            H5G.Close(H5G.Create(root, "zeta"));
            H5G.Close(H5G.Create(root, "alpha"));
            TestFiles.MakeTable(root, "table", Records());
            TestFiles.MakeTable(root, "books", Records());

            var all = new List<string>();
            H5L.GetLinkNames(root, all);
            // Names come back in alphabetical order, not creation order, since zeta was made
            // first.
            Assert.Equal(new[] { "alpha", "books", "table", "zeta" }, all);
            var groups = new List<string>();
            // Keeps only links to objects of the given type.
            H5L.GetLinkNamesByType(root, groups, H5I.ObjectType.GROUP);
            Assert.Equal(new[] { "alpha", "zeta" }, groups);
            var datasets = new List<string>();
            H5L.GetLinkNamesByType(root, datasets, H5I.ObjectType.DATASET);
            Assert.Equal(new[] { "books", "table" }, datasets);

            Assert.True(H5L.Exists(root, "alpha"));
            Assert.True(H5L.Exists(root, "table"));
            Assert.False(H5L.Exists(root, "missing"));
            Assert.True(H5L.GroupExists(root, "alpha"));
            Assert.False(H5L.GroupExists(root, "table"));
            Assert.False(H5L.GroupExists(root, "missing"));
            Assert.True(H5L.DatasetExists(root, "table"));
            Assert.False(H5L.DatasetExists(root, "alpha"));
            Assert.False(H5L.DatasetExists(root, "missing"));
            // A path through a missing group is an error in HDF5, and no link.
            Assert.False(H5L.Exists(root, "missing/child"));
            // The typed checks follow Exists and also answer false here.
            Assert.False(H5L.GroupExists(root, "missing/child"));
            Assert.False(H5L.DatasetExists(root, "missing/child"));

            H5GroupId alpha = H5G.Open(root, "alpha");
            // Moves the table into alpha under the new name moved.
            H5L.Move(root, "table", alpha, "moved");
            // Copying a link leaves books in place and adds books2.
            H5L.Copy(root, "books", root, "books2");
            H5L.Delete(root, "zeta");
            Assert.Throws<HDF5Exception>(() => H5L.Move(root, "missing", root, "other"));
            Assert.Throws<HDF5Exception>(() => H5L.Copy(root, "missing", root, "other"));
            // zeta is already deleted.
            Assert.Throws<HDF5Exception>(() => H5L.Delete(root, "zeta"));

            all.Clear();
            H5L.GetLinkNames(root, all);
            Assert.Equal(new[] { "alpha", "books", "books2" }, all);
            var moved = new List<string>();
            H5L.GetLinkNames(alpha, moved);
            Assert.Equal(new[] { "moved" }, moved);
            Assert.True(H5L.DatasetExists(alpha, "moved"));

            H5G.Close(alpha);
            H5G.Close(root);
            H5F.Close(file);
        }

        [Fact]
        public void ObjectsOpenCopyAndDescribeThemselves()
        {
            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            H5GroupId root = H5G.Open(file, "/");
            H5GroupId group = H5G.Create(root, "group");
            foreach (string name in new[] { "x", "y" })
            {
                H5A.Close(H5A.Create(group, name, H5T.UTF8_SV, H5S.CompoundDataSpace(1)));
            }
            TestFiles.MakeTable(root, "table", Records());

            // H5O.Open returns a plain H5Id; what kind of object it is comes from H5I.GetType.
            H5Id groupObject = H5O.Open(root, "group");
            H5Id tableObject = H5O.Open(root, "table");
            Assert.Equal(H5I.ObjectType.GROUP, H5I.GetType(groupObject));
            Assert.Equal(H5I.ObjectType.DATASET, H5I.GetType(tableObject));
            H5O.Close(groupObject);
            H5O.Close(tableObject);
            Assert.Throws<HDF5Exception>(() => H5O.Open(root, "missing"));
            // The closed id cannot be closed again.
            Assert.Throws<HDF5Exception>(() => H5O.Close(tableObject));

            // The copy's rows must equal the source rows when read back through
            // TestFiles.ReadTable.
            H5O.Copy(root, "table", group, "copy");
            Assert.Equal(Records(), TestFiles.ReadTable(group, "copy"));
            Assert.Throws<HDF5Exception>(() => H5O.Copy(root, "missing", group, "other"));

            H5O.GetInfoByName(root, "group", out H5O.Information info);
            Assert.Equal(H5O.Type.H5O_TYPE_GROUP, info.type);
            // The two attributes x and y made above.
            Assert.Equal(2UL, info.num_attrs);
            H5O.GetInfoByName(group, "copy", out info);
            Assert.Equal(H5O.Type.H5O_TYPE_DATASET, info.type);
            Assert.Throws<HDF5Exception>(() => H5O.GetInfoByName(root, "missing", out info));

            H5G.Close(group);
            H5G.Close(root);
            H5F.Close(file);
        }

        [Fact]
        public void IdentifiersKnowTheirTypeAndPath()
        {
            H5FileId file = H5F.Create(TestFiles.NewPath(), H5F.OpenMode.ACC_TRUNC);
            H5GroupId a = H5G.Create(file, "a");
            H5GroupId b = H5G.Create(a, "b");
            TestFiles.MakeTable(b, "t", Records());
            H5DatasetId table = H5D.Open(b, "t");

            Assert.Equal(H5I.ObjectType.FILE, H5I.GetType(file));
            Assert.Equal(H5I.ObjectType.GROUP, H5I.GetType(b));
            Assert.Equal(H5I.ObjectType.DATASET, H5I.GetType(table));
            Assert.Equal("/a/b", H5I.UTF8.GetName(b));
            Assert.Equal("/a/b/t", H5I.UTF8.GetName(table));

            H5D.Close(table);
            // A closed id reports BADID instead of throwing.
            Assert.Equal(H5I.ObjectType.BADID, H5I.GetType(table));
            H5G.Close(b);
            H5G.Close(a);
            H5F.Close(file);
        }
    }
}
