/*
 * Checks cHelperFiles' static path helpers on literal strings alone, so no file or share has to
 * exist. Each fact feeds inputs at the edge of a rule: trailing backslashes, roots, UNC computer
 * and share paths, and names whose only dot leads.
 */
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// The path rules that navigation and the file lists rest on, worked out on the string alone.
    /// </summary>
    public class CHelperFilesTests
    {
        [Fact]
        public void GoingUpStopsAtADriveRootAndLeadsFromAComputerToThisPC()
        {
            // A trailing backslash is dropped before the last part is cut, so C:\a\b\ gives C:\a,
            // and a drive root is its own parent.
            Assert.Equal(@"C:\a", cHelperFiles.GetParent(@"C:\a\b\"));
            Assert.Equal(@"C:\", cHelperFiles.GetParent(@"C:\a"));
            Assert.Equal(@"C:\", cHelperFiles.GetParent(@"C:\"));
            Assert.Equal(@"\\server", cHelperFiles.GetParent(@"\\server\share"));
            // A bare computer name goes up to \, which in turn stays where it is.
            Assert.Equal(@"\", cHelperFiles.GetParent(@"\\server"));
            Assert.Equal(@"\", cHelperFiles.GetParent(@"\"));
        }

        [Fact]
        public void NamesAndExtensionsComeFromTheLastPartOnly()
        {
            Assert.Equal("jpg", cHelperFiles.GetExtensionLowerNoDot(@"C:\photos.v2\Beach.JPG"));
            Assert.Equal("", cHelperFiles.GetExtensionLowerNoDot(@"C:\photos.v2\README"));
            // Only the last dot counts, and a name whose one dot comes first keeps its whole name.
            Assert.Equal("archive.tar", cHelperFiles.GetFileNameWithoutExtensionFromName("archive.tar.gz"));
            Assert.Equal(".gitignore", cHelperFiles.GetFileNameWithoutExtensionFromName(@"C:\repo\.gitignore"));
        }

        [Fact]
        public void NetworkPathsAreToldApart()
        {
            Assert.True(cHelperFiles.IsComputerName(@"\\server\"));
            Assert.False(cHelperFiles.IsComputerName(@"\\server\share"));
            Assert.False(cHelperFiles.IsComputerName(@"\\wsl$"));
            Assert.True(cHelperFiles.IsNetworkShare(@"\\server\share\docs"));
            Assert.False(cHelperFiles.IsNetworkShare(@"\\?\C:\docs"));
        }

        [Fact]
        public void AChangeBelongsToAListOnlyWhenItLiesDirectlyInTheFolder()
        {
            // Case and a trailing backslash on the folder do not matter, while a file one folder
            // deeper does not belong.
            Assert.True(cHelperFiles.ContainsPath(@"C:\a\b.txt", @"C:\A\"));
            Assert.False(cHelperFiles.ContainsPath(@"C:\a\sub\b.txt", @"C:\a"));
        }
    }
}
