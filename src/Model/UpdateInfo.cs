/*
 * Holds one version config entry as text; Size carries its unit inside the string, while
 * DownloadFileUnit names the unit used for progress.
 */
namespace CytaRa.Model
{
    using System;

    public class UpdateInfo
    {
        public string AutoUpdateToolUrl { get; set; }

        public string DownLoadUrl { get; set; }

        public string DownloadFileUnit { get; set; }

        public string Size { get; set; }

        public string SoftName { get; set; }

        public string Time { get; set; }

        public string ToolVersion { get; set; }

        public string UpdateContent { get; set; }

        public string Version { get; set; }

        public string VersionXml { get; set; }
    }
}
