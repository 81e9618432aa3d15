using System;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// The colour tags follow a folder that is renamed or moved, and go with it when it is deleted,
    /// through the calls FileOperationsShell makes. Only the in-memory map is used: the tags file
    /// is written only after DatabaseSingleton.LoadAsync, which these tests never call. The paths
    /// are plain strings, fresh for each test, since the store is one per process.
    /// </summary>
    public class StoresTests
    {
        private static string NewRoot()
        {
            return @"C:\StoresTest-" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void TagsFollowAFolderThatIsMoved()
        {
            string root = NewRoot();
            var tags = DatabaseSingleton.Instance.Tags;
            tags[root + @"\Old"] = 1;
            tags[root + @"\Old\a.txt"] = 2;
            tags[root + @"\Old\Sub\b.txt"] = 3;
            tags[root + @"\Older\c.txt"] = 4;

            DatabaseSingleton.UpdateTagIfAvailable(root + @"\Old", root + @"\New");
            DatabaseSingleton.UpdateTagsOfAllChildren(root + @"\Old", root + @"\New");

            Assert.Equal(1, tags[root + @"\New"]);
            Assert.Equal(2, tags[root + @"\New\a.txt"]);
            Assert.Equal(3, tags[root + @"\new\sub\B.TXT"]);
            Assert.False(tags.ContainsKey(root + @"\Old"));
            Assert.False(tags.ContainsKey(root + @"\Old\a.txt"));
            // A sibling whose name only starts with the folder's name stays where it is.
            Assert.Equal(4, tags[root + @"\Older\c.txt"]);
        }

        [Fact]
        public void TagsGoWithAFolderThatIsDeleted()
        {
            string root = NewRoot();
            var tags = DatabaseSingleton.Instance.Tags;
            tags[root + @"\Gone"] = 1;
            tags[root + @"\Gone\a.txt"] = 2;
            tags[root + @"\Gone\Sub\b.txt"] = 3;
            tags[root + @"\Gone2"] = 4;

            DatabaseSingleton.DeleteTagsOfThisAndAllChildren(root + @"\GONE");

            Assert.False(tags.ContainsKey(root + @"\Gone"));
            Assert.False(tags.ContainsKey(root + @"\Gone\a.txt"));
            Assert.False(tags.ContainsKey(root + @"\Gone\Sub\b.txt"));
            Assert.Equal(4, tags[root + @"\Gone2"]);
        }
    }
}
