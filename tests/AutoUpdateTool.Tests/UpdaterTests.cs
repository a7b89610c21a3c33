/*
 * Runs DownloadHelper and XmlHelper end to end against a LocalServer on loopback. A version config
 * is written with XmlHelper and served, then read back through GetConfigInfo, and the zip URL it
 * holds drives the size and download checks. Failing requests are checked to come back as false,
 * null or 0 instead of exceptions. Every test works in its own temp folder, made in the
 * constructor and deleted in Dispose.
 */
namespace CytaRa.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using CytaRa.Class;
    using CytaRa.Model;
    using Xunit;

    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh GUID-named folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// These bytes are only served and compared, never unpacked here; their length of 12 is
        /// what GetZipTotalSize must report.
        /// </summary>
        private readonly byte[] zip = { 0x50, 0x4B, 0x05, 0x06, 1, 2, 3, 4, 5, 6, 7, 8 };

        public UpdaterTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        // Job 2 writes the config that job 1 reads from the server.
        private byte[] WriteVersionConfig(string zipUrl)
        {
            // Written into the per-test folder; the bytes are returned so a server can send them
            // unchanged.
            string path = Path.Combine(this.folder, "written.xml");
            XmlHelper.Instance.SaveToXml(path, new List<UpdateInfo> { new UpdateInfo {
                // Only DownLoadUrl varies between callers; the other fields are fixed so the round
                // trip can be checked field by field.
                Version = "6.0.0", UpdateContent = "内容", DownLoadUrl = zipUrl, Time = "2026-12-15",
                Size = "0.012KB", DownloadFileUnit = "KB", SoftName = "SeriesApp", ToolVersion = "1.0.0",
                AutoUpdateToolUrl = "tool", VersionXml = @"E:\work\VersionConfig.xml" } });
            return File.ReadAllBytes(path);
        }

        [Fact]
        public void UpdateOnStartReadsTheWrittenConfigAndDownloadsItsZip()
        {
            // The dictionary is shared with the server, so the config can be added once server.Url
            // is known, because its DownLoadUrl has to contain that URL.
            var files = new Dictionary<string, byte[]> { { "update.zip", this.zip } };
            using (var server = new LocalServer(files))
            {
                files["VersionConfig.xml"] = this.WriteVersionConfig(server.Url + "update.zip");

                Tuple<bool, UpdateInfo> config = DownloadHelper.GetConfigInfo(server.Url + "VersionConfig.xml");
                Assert.True(config.Item1);
                UpdateInfo info = config.Item2;
                // Arrays compare element by element, so one assert checks all ten fields in order.
                Assert.Equal(
                    new[] { "6.0.0", "内容", server.Url + "update.zip", "2026-12-15", "0.012KB", "KB", "SeriesApp", "1.0.0", "tool", @"E:\work\VersionConfig.xml" },
                    new[] { info.Version, info.UpdateContent, info.DownLoadUrl, info.Time, info.Size, info.DownloadFileUnit, info.SoftName, info.ToolVersion, info.AutoUpdateToolUrl, info.VersionXml });
                Assert.Equal(this.zip.Length, DownloadHelper.GetZipTotalSize(info.DownLoadUrl));
                // DownloadZip stores the download as temp.zip in the given folder, which the next
                // assert reads back.
                Assert.True(DownloadHelper.DownloadZip(info.DownLoadUrl, this.folder));
                Assert.Equal(this.zip, File.ReadAllBytes(Path.Combine(this.folder, "temp.zip")));
                // A target folder that does not exist gives false instead of an exception.
                Assert.False(DownloadHelper.DownloadZip(info.DownLoadUrl, Path.Combine(this.folder, "missing")));
            }

            // A locked file in the app folder fails UnZip's copy instead of being skipped.
            string unpacked = Directory.CreateDirectory(Path.Combine(this.folder, "temp")).FullName;
            File.WriteAllText(Path.Combine(unpacked, "SeriesApp.exe"), "new");
            string app = Directory.CreateDirectory(Path.Combine(this.folder, "app")).FullName;
            // CopyDirectory is private and static, so it is called by reflection; any exception it
            // throws arrives wrapped in TargetInvocationException.
            MethodInfo copy = typeof(DownloadHelper).GetMethod("CopyDirectory", BindingFlags.NonPublic | BindingFlags.Static);
            // FileShare.None keeps the destination file locked until the using block ends, so the
            // copy cannot overwrite it.
            using (File.Open(app + @"\SeriesApp.exe", FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Assert.Throws<TargetInvocationException>(() => copy.Invoke(null, new object[] { unpacked, app }));
            }
        }

        [Fact]
        public void DownloadFailuresAreReportedNotThrown()
        {
            using (var server = new LocalServer(new Dictionary<string, byte[]>()))
            {
                // An empty URL and a path the server answers with 404 both give (false, null);
                // Tuple equality compares the items.
                Assert.Equal(new Tuple<bool, UpdateInfo>(false, null), DownloadHelper.GetConfigInfo(""));
                Assert.Equal(new Tuple<bool, UpdateInfo>(false, null), DownloadHelper.GetConfigInfo(server.Url + "VersionConfig.xml"));
                // A 404 for the zip gives a size of 0.0.
                Assert.Equal(0.0, DownloadHelper.GetZipTotalSize(server.Url + "update.zip"));
                Assert.False(DownloadHelper.DownloadZip(server.Url + "update.zip", this.folder));
            }
        }

        [Fact]
        public void DownLoadXMLConfigWritesTheServedConfigIntoTheFolder()
        {
            byte[] config = this.WriteVersionConfig("unused");
            using (var server = new LocalServer(new Dictionary<string, byte[]> { { "VersionConfig.xml", config } }))
            {
                // The served config is saved in the folder under the name VersionConfig.xml, byte
                // for byte.
                Assert.True(DownloadHelper.DownLoadXMLConfig(server.Url + "VersionConfig.xml", this.folder));
                Assert.Equal(config, File.ReadAllBytes(Path.Combine(this.folder, "VersionConfig.xml")));
            }
        }

        [Fact]
        public void KeyValueConfigIsReadBackAsWritten()
        {
            string path = Path.Combine(this.folder, "AutoConfig.xml");
            var written = new Dictionary<string, string> { { "Server", "127.0.0.1" }, { "Interval", "30" } };
            XmlHelper.Instance.SaveToXml(path, written);

            // Reading gives back the pairs that were saved, and a file that does not exist gives
            // null instead of throwing.
            Assert.Equal(written, XmlHelper.Instance.ReadConfigOfManuscript(path));
            Assert.Null(XmlHelper.Instance.ReadConfigOfManuscript(Path.Combine(this.folder, "missing.xml")));
        }
    }
}
