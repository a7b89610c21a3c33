// Stand-in for the third-party CL.IO.Zip library, which no package registry serves.
// It holds only the members that DownloadHelper.UnZip calls and unpacks with System.IO.Compression.
namespace CL.IO.Zip
{
    using System;
    using System.IO;
    using System.IO.Compression;

    public class ZipHandler
    {
        private static readonly ZipHandler instance = new ZipHandler();

        public static ZipHandler GetInstance()
        {
            return instance;
        }

        public void UnpackAll(string zipFile, string targetFolder, Action<double> progress)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                int done = 0;
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(targetFolder, entry.FullName);
                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(path);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                    done++;
                    progress(done * 100.0 / archive.Entries.Count);
                }
            }
        }
    }
}
