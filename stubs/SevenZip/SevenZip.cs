// Stand-in for SevenZipSharp (not served here): SevenZipExtractor unpacks a .7z archive through
// SharpCompress, which needs no native 7z.dll, so SetLibraryPath ignores the path it is given.
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;

namespace SevenZip
{
    public static class SevenZipCompressor
    {
        public static void SetLibraryPath(string libraryPath) { }
    }

    public class SevenZipExtractor
    {
        private readonly string archivePath;

        public SevenZipExtractor(string archiveFullName) { archivePath = archiveFullName; }

        /// <summary>Writes every file of the archive below directory, keeping its folders.</summary>
        public void ExtractArchive(string directory)
        {
            using var archive = SevenZipArchive.Open(archivePath);
            foreach (var entry in archive.Entries)
            {
                if (!entry.IsDirectory)
                    entry.WriteToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
            }
        }
    }
}
