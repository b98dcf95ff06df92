/*
 * Builds a zip archive at the target path from either a whole directory tree or a list of files,
 * using DotNetZip's ZipFile at default compression; each call creates, saves and disposes its own
 * archive, so no state is shared between calls.
 */
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Ionic.Zlib;

namespace Archiver
{
    public class Compressor
    {
        public static void CompressDirectoryTo(FileInfo targetFile, DirectoryInfo sourceDirectory)
        {
            using (var zipFile = new ZipFile())
            {
                zipFile.CompressionLevel = CompressionLevel.Default;
                zipFile.AddDirectory(sourceDirectory.FullName);
                zipFile.Save(targetFile.FullName);
            }
        }

        public static void CompressFilesTo(FileInfo targetFile, FileInfo[] files)
        {
            // AddFiles takes path strings, so each FileInfo is reduced to its full path first.
            var fileNames = new List<string>();
            for (var i = 0; i < files.Length; i++)
            {
                fileNames.Add(files[i].FullName);
            }

            using (var zipFile = new ZipFile())
            {
                zipFile.CompressionLevel = CompressionLevel.Default;
                zipFile.AddFiles(fileNames);
                zipFile.Save(targetFile.FullName);
            }
        }
    }
}
