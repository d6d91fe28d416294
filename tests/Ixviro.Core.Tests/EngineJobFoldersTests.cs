using Xunit;

namespace Ixviro.Core.Tests
{
    /// <summary>
    /// The output folders of the engine's job: valid Windows folder names are read, and a relative
    /// move folder resolves against the source file's folder.
    /// </summary>
    public class EngineJobFoldersTests
    {
        [Fact]
        public void FoldersWithSpacesDotsAndShortNamesAreReadAndRelativeFoldersResolveAgainstThem()
        {
            Assert.Equal(PathTypes.Absolute, DirectoryPathInfo.GetFromPath(@"C:\Users\John Smith\Documents\Picture Tune").PathType);
            Assert.Equal("C:/Users/john.smith/a/Photos, 2020/", DirectoryPathInfo.GetFromPath(@"C:\Users\john.smith\a\Photos, 2020").GetResolvedPath(null));

            Assert.Equal("C:/Users/John Smith/Picture Tune/", DirectoryPathInfo.GetFromPath(@"..\Picture Tune").GetResolvedPath(@"C:\Users\John Smith\Pictures"));
            Assert.Equal("C:/Users/John Smith/Pictures/out/", DirectoryPathInfo.GetFromPath(@".\out").GetResolvedPath(@"C:\Users\John Smith\Pictures"));

            Assert.Null(DirectoryPathInfo.GetFromPath(@"C:\Users\a<b"));
            // A long name before a refused character is refused at once, not after every split of it.
            Assert.Null(DirectoryPathInfo.GetFromPath(new string('a', 40) + "|"));
        }
    }
}
