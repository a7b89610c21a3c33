/*
 * Static network and file helpers for the updater: they fetch and parse the remote version config,
 * download the archive to temp.zip, measure its size, and extract it to a temp folder whose
 * contents are copied over the target directory. The public methods report failure by returning
 * false, null or 0 rather than throwing. Only CopyDirectory lets exceptions out, and UnZip catches
 * them.
 */
namespace CytaRa.Class
{
    using CL.IO.Zip;
    using System;
    using System.IO;
    using System.Net;
    using System.Windows.Controls;
    using CytaRa.Model;

    public class DownloadHelper
    {
        /// <summary>
        /// Item1 is true only when the stream opened and parsed; ReadVersionConfig throws when a
        /// required element is missing, and that ends in the catch as (false, null).
        /// </summary>
        public static Tuple<bool, UpdateInfo> GetConfigInfo(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    return new Tuple<bool, UpdateInfo>(false, null);
                }
                using (Stream stream = new WebClient().OpenRead(new Uri(url)))
                {
                    UpdateInfo info = XmlHelper.Instance.ReadVersionConfig(stream);
                    stream.Close();
                    return new Tuple<bool, UpdateInfo>(true, info);
                }
            }
            catch (Exception)
            {
                return new Tuple<bool, UpdateInfo>(false, null);
            }
        }

        /// <summary>
        /// Extracts to targetPath\temp. If the archive has a top-level SeriesApp folder, that
        /// folder's contents are copied rather than the folder itself, so files land directly in
        /// sourcePath. Init calls this from a worker thread, so bar updates go through the bar's
        /// dispatcher. The archive and temp folder are deleted only after the copy succeeds.
        /// </summary>
        public static bool UnZip(string sourcePath, string targetPath, ProgressBar pBar)
        {
            try
            {
                ZipHandler instance = ZipHandler.GetInstance();
                string zipFile = Path.Combine(sourcePath, "temp.zip");
                string path = Path.Combine(targetPath, "temp");
                instance.UnpackAll(zipFile, path, delegate (double percent) {
                    pBar.Dispatcher.Invoke(new Action(delegate {
                        pBar.Value = percent;
                    }));
                });
                if (Directory.Exists(Path.Combine(path, "SeriesApp")))
                {
                    path = Path.Combine(path, "SeriesApp");
                }
                CopyDirectory(path, sourcePath);
                File.Delete(zipFile);
                Directory.Delete(Path.Combine(targetPath, "temp"), true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false without downloading when the target folder does not exist; the fixed name
        /// temp.zip is what UnZip and the UI timer expect.
        /// </summary>
        public static bool DownloadZip(string zipUrl, string targetDirPath)
        {
            string zipFile = Path.Combine(targetDirPath, "temp.zip");
            if (!Directory.Exists(targetDirPath))
            {
                return false;
            }
            try
            {
                new WebClient().DownloadFile(new Uri(zipUrl), zipFile);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool DownLoadXMLConfig(string url, string targetPath)
        {
            try
            {
                string fileName = Path.Combine(targetPath, "VersionConfig.xml");
                new WebClient().DownloadFile(new Uri(url), fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Finds the size by downloading the whole archive into memory and taking its length in
        /// bytes; returns 0 on any failure, which callers treat as unknown.
        /// </summary>
        public static double GetZipTotalSize(string zipUrl)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.DownloadData(new Uri(zipUrl)).Length;
                }
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Recursive copy that creates missing folders and overwrites existing files, building
        /// paths with a backslash; any failure goes to the caller.
        /// </summary>
        private static void CopyDirectory(string sourcePath, string targetPath)
        {
            try
            {
                if (!Directory.Exists(targetPath))
                {
                    Directory.CreateDirectory(targetPath);
                }
                foreach (string file in Directory.GetFiles(sourcePath))
                {
                    try
                    {
                        string destFileName = targetPath + @"\" + Path.GetFileName(file);
                        File.Copy(file, destFileName, true);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                foreach (string directory in Directory.GetDirectories(sourcePath))
                {
                    CopyDirectory(directory, targetPath + @"\" + Path.GetFileName(directory));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
