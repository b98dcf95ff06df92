/*
 * Checks a round trip through the Archiver library: a folder with one file at its top and one in a
 * subfolder is compressed into a .zic file, extracted to a temporary folder, and both texts must
 * come back.
 */
using System.IO;
using Archiver;
using Xunit;

namespace LanreTor.Tests
{
    public class ArchiverTests
    {
        [Fact]
        public void CompressedFolderExtractsToTheSameFiles()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.cfg"), "config");
            File.WriteAllText(Path.Combine(source, "sub", "b.dat"), "data");
            string zip = Path.Combine(root, "record.zic");

            Compressor.CompressDirectoryTo(new FileInfo(zip), new DirectoryInfo(source));
            DirectoryInfo extracted = Extractor.ExtractToTempDirectory(new FileInfo(zip), true);

            Assert.Equal("config", File.ReadAllText(Path.Combine(extracted.FullName, "a.cfg")));
            // The file written as sub/b.dat is read from the top of the extracted folder, not from
            // a sub folder inside it.
            Assert.Equal("data", File.ReadAllText(Path.Combine(extracted.FullName, "b.dat")));
            extracted.Delete(true);
            Directory.Delete(root, true);
        }
    }
}
