/*
 * Checks package unpacking against a bundled LZH sample and against a plain text file given the
 * package extension. Each test works in a freshly named temporary folder and deletes it
 * afterwards.
 */
using System.IO;
using Xunit;

namespace ThinkBoard.Decode.Tests
{
    /// <summary>
    /// パッケージ展開 (ReadPackage が呼ぶ PackageDLLCheck と PackageDecomp) のテスト
    /// </summary>
    public class ThinkBoardPackageTests
    {
        // data/page.MWB: a.txt ("alpha\n") と sub/b.txt ("beta\n") を持つ LZH (-lh0-, level 2)
        private static readonly string Package = Path.Combine(System.AppContext.BaseDirectory, "data", "page.MWB");

        [Theory]
        [InlineData("dest")]
        [InlineData("dest dir")]
        public void PackageDecomp_UnpacksIntoFolderNamedAfterPackage(string destName)
        {
            // The random middle folder keeps runs apart, and the "dest dir" case checks that a
            // destination containing a space still works.
            string dest = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), destName);
            Directory.CreateDirectory(dest);
            try
            {
                ThinkBoardPackage package = new ThinkBoardPackage();

                Assert.True(package.PackageDLLCheck());
                Assert.True(package.PackageDecomp(Package, dest));
                // Contents land in a folder named after the package file without its extension,
                // and the archive's subfolders are kept.
                Assert.Equal("alpha\n", File.ReadAllText(Path.Combine(dest, "page", "a.txt")));
                Assert.Equal("beta\n", File.ReadAllText(Path.Combine(dest, "page", "sub", "b.txt")));
            }
            finally
            {
                // Deleting the parent removes the random folder as well as dest.
                Directory.Delete(Path.GetDirectoryName(dest), true);
            }
        }

        [Fact]
        public void PackageDecomp_FailsForFileThatIsNotLzh()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string notPackage = Path.Combine(dir, "text.MWB");
            Directory.CreateDirectory(dir);
            // The .MWB extension matches, but the bytes are not LZH, so the expected failure must
            // come from the content.
            File.WriteAllText(notPackage, "this is not an LZH archive");
            try
            {
                Assert.False(new ThinkBoardPackage().PackageDecomp(notPackage, dir));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
