/*
 * Unpacks a zip archive with DotNetZip, either into a given folder or into a randomly named folder
 * under the system temp path that ExtractToTempDirectory picks and passes to ExtractTo.
 */
using System.IO;
using Ionic.Zip;

namespace Archiver
{
    public static class Extractor
    {
        public static void ExtractTo(FileInfo sourceFile, DirectoryInfo destinationDirectory, bool FlattenFolders)
        {
            using (var zip = new ZipFile(sourceFile.FullName))
            {
                zip.FlattenFoldersOnExtract = FlattenFolders;
                // Files already in the destination are replaced without prompting.
                zip.ExtractAll(destinationDirectory.FullName, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        public static DirectoryInfo ExtractToTempDirectory(FileInfo sourceFile, bool FlattenFolders)
        {
            string tempPath;
            // Retries random names until one not yet used by a directory turns up.
            do
            {
                tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            } while (Directory.Exists(tempPath));

            var tempDirectory = new DirectoryInfo(tempPath);
            ExtractTo(sourceFile, tempDirectory, FlattenFolders);
            return tempDirectory;
        }
    }
}
