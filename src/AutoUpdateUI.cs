/*
 * Runs a self-update from a window: it fetches a remote version config, downloads the update
 * archive to temp.zip in the current directory, ends running copies of the configured program,
 * extracts the archive over the install folder, then starts the program and shuts down. Init runs
 * these steps in order on the UI thread and pushes the blocking download and extraction onto
 * Task.Run. While the download runs, a DispatcherTimer checks the size of the growing temp.zip
 * every 100 ms and compares it with a total measured beforehand in the same unit to drive proBar.
 * Any failed step shows a message box and ends the application.
 */
namespace CytaRa
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using CytaRa.Class;
    using CytaRa.Model;

    public partial class AutoUpdate : Window
    {
        /// <summary>
        /// Ticks on the UI thread, so dt_Tick can write proBar directly; StartTimer starts it, and
        /// dt_Tick stops it once DownloadIsComplete is set.
        /// </summary>
        private DispatcherTimer dt = new DispatcherTimer();
        /// <summary>
        /// Set only after the download task reports success; it tells dt_Tick to reset the bar and
        /// stop polling.
        /// </summary>
        private bool DownloadIsComplete;
        /// <summary>
        /// Folder the program's exe is started from after the update; this is the assembly base
        /// directory, which can differ from the current directory used for download and extraction.
        /// </summary>
        private string localPath = AppDomain.CurrentDomain.BaseDirectory;
        private string remotepath = @"https://updates.example/update/g79/VersionConfig.xml";
        private string sourceUrl = "https://updates.example/update/g79/update.zip";
        private string softName = "苍之录";
        /// <summary>
        /// Downloaded size so far, in zipUnit and rounded to two decimals; dividing it by
        /// zipTotalSize gives the progress ratio.
        /// </summary>
        private double zipCompleteSize;
        /// <summary>
        /// Must match the path DownloadHelper.DownloadZip writes (temp.zip under the current
        /// directory), or the timer never finds the file and the bar does not move.
        /// </summary>
        private string zipFile = Path.Combine(Directory.GetCurrentDirectory(), "temp.zip");
        /// <summary>
        /// Unit used for both size fields; Init replaces it with the config's DownloadFileUnit, and
        /// both GetZipFileTotalSize and dt_Tick branch on its value.
        /// </summary>
        private string zipUnit = "KB";
        private double zipTotalSize;

        public AutoUpdate()
        {
            this.InitializeComponent();
        }

        private async void Init()
        {
            try
            {
                // A false Item1 covers an empty url, a network failure or unreadable XML, because
                // GetConfigInfo catches every exception.
                Tuple<bool, UpdateInfo> versionInfo = this.GetVersionInfo(this.remotepath);
                if (versionInfo.Item1)
                {
                    this.sourceUrl = versionInfo.Item2.DownLoadUrl;
                    this.softName = versionInfo.Item2.SoftName;
                    this.zipUnit = versionInfo.Item2.DownloadFileUnit;
                }
                else
                {
                    MessageBox.Show("更新失败", "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
                // The total is measured before the timer starts so ticks have a divisor; a total
                // of 0 (failed measurement) makes every tick skip the bar update.
                this.GetZipFileTotalSize();
                string targetPath = Directory.GetCurrentDirectory();
                this.StartTimer();
                // The blocking download runs off the UI thread so the dispatcher keeps firing
                // timer ticks; any exception inside becomes false.
                bool isDownloaded = await Task.Run<bool>(() =>
                {
                    try
                    {
                        return DownloadHelper.DownloadZip(this.sourceUrl, targetPath);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                });
                if (isDownloaded)
                {
                    this.DownloadIsComplete = isDownloaded;
                }
                else
                {
                    MessageBox.Show("更新失败", "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
                // Running copies of the program are ended before extraction so CopyDirectory can
                // overwrite their files.
                this.KillProcess(this.softName);
                if (await Task.Run<bool>(() =>
                {
                    try
                    {
                        // proBar is passed in so UnZip can report extraction percent through the
                        // bar's dispatcher, on the bar the timer has just reset to zero.
                        return DownloadHelper.UnZip(targetPath, targetPath, this.proBar);
                    }
                    catch
                    {
                        return false;
                    }
                }))
                {
                    // If softName is empty or the start fails, the application keeps running and
                    // no message is shown.
                    if (!string.IsNullOrEmpty(this.softName))
                    {
                        string path = Path.Combine(this.localPath, this.softName + ".exe");
                        if (this.StartMainProcess(path))
                        {
                            System.Windows.Application.Current.Shutdown();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("更新失败,请关闭杀毒软件后，再使用管理员权限打开", "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception exception)
            {
                // Only the stack trace is shown, without the exception message.
                MessageBox.Show(exception.StackTrace);
            }
        }

        /// <summary>
        /// Matches by process name without the .exe extension, which is why Init passes softName
        /// bare here but adds .exe when starting it.
        /// </summary>
        private void KillProcess(string name)
        {
            foreach (Process process in Process.GetProcessesByName(name))
            {
                process.Kill();
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the file is missing or cannot be started.
        /// </summary>
        private bool StartMainProcess(string path)
        {
            try
            {
                Process.Start(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts either the full config URL or a base URL; for a base, the file name is appended
        /// as is, so the base is expected to end with a slash.
        /// </summary>
        private Tuple<bool, UpdateInfo> GetVersionInfo(string path)
        {
            string url = string.Empty;
            if (path.Contains("VersionConfig.xml"))
            {
                url = path;
            }
            else
            {
                url = path + "VersionConfig.xml";
            }
            return DownloadHelper.GetConfigInfo(url);
        }

        /// <summary>
        /// Converts the byte count into zipUnit. For example, 2,097,152 bytes with MB gives 2097152
        /// / 1024 / 1024 = 2.00. KB divides once, while Byte, any other unit or null leaves the
        /// byte count unchanged.
        /// </summary>
        private void GetZipFileTotalSize()
        {
            this.zipTotalSize = DownloadHelper.GetZipTotalSize(this.sourceUrl);
            if (this.zipUnit != null)
            {
                if (this.zipUnit != "KB")
                {
                    if (this.zipUnit == "MB")
                    {
                        this.zipTotalSize = ((this.zipTotalSize / 1024.0) / 1024.0);
                    }
                    else if (this.zipUnit == "GB")
                    {
                        this.zipTotalSize = (((this.zipTotalSize / 1024.0) / 1024.0) / 1024.0);
                    }
                }
                else
                {
                    this.zipTotalSize /= 1024.0;
                }
            }
            this.zipTotalSize = Math.Round(this.zipTotalSize, 2);
        }

        private void StartTimer()
        {
            this.dt.Interval = TimeSpan.FromMilliseconds(100.0);
            this.dt.Tick += new EventHandler(this.dt_Tick);
            this.dt.Start();
        }

        /// <summary>
        /// Each tick reads the length of temp.zip on disk, converts it with the same divisors as
        /// GetZipFileTotalSize and sets the bar to complete / total * 100; 512 KB of a 2048 KB
        /// total gives 25. Nothing happens until the file exists and the total is nonzero, which
        /// also prevents division by zero.
        /// </summary>
        private void dt_Tick(object sender, EventArgs e)
        {
            if (File.Exists(this.zipFile))
            {
                if (this.zipTotalSize != 0.0)
                {
                    if (this.zipUnit != null)
                    {
                        if (this.zipUnit == "Byte")
                        {
                            this.zipCompleteSize = Math.Round((double) new FileInfo(this.zipFile).Length, 2);
                        }
                        else if (this.zipUnit == "KB")
                        {
                            this.zipCompleteSize = Math.Round(new FileInfo(this.zipFile).Length / 1024.0, 2);
                        }
                        else if (this.zipUnit == "MB")
                        {
                            this.zipCompleteSize = Math.Round((new FileInfo(this.zipFile).Length / 1024.0) / 1024.0, 2);
                        }
                        else if (this.zipUnit == "GB")
                        {
                            this.zipCompleteSize = Math.Round(((new FileInfo(this.zipFile).Length / 1024.0) / 1024.0) / 1024.0, 2);
                        }
                    }
                    // After the download the bar goes back to zero so UnZip's extraction progress
                    // starts from empty; this is the only path that stops the timer.
                    if (this.DownloadIsComplete)
                    {
                        this.proBar.Value = 0.0;
                        this.dt.Stop();
                    }
                    else
                    {
                        this.proBar.Value = Math.Round((this.zipCompleteSize / this.zipTotalSize) * 100.0, 2);
                    }
                }
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Writes VersionConfig.xml to the base directory from the current sourceUrl and fixed
        /// values, in the layout ReadVersionConfig reads; the size comes from downloading the whole
        /// archive.
        /// </summary>
        private void btn_Xml_Click(object sender, RoutedEventArgs e)
        {
            UpdateInfo updateInfo = new UpdateInfo {
                Version = "6.0.0",
                UpdateContent = "版本提供了丰富的功能...",
                DownLoadUrl = this.sourceUrl,
                Time = DateTime.Now.ToString(),
                Size = Math.Round(DownloadHelper.GetZipTotalSize(this.sourceUrl) / 1024.0, 3).ToString() + "KB",
                DownloadFileUnit = "KB",
                SoftName = "SeriesApp",
                ToolVersion = "1.0.0",
                AutoUpdateToolUrl = "",
                VersionXml = @"E:\work\VersionConfig.xml"
            };
            XmlHelper.Instance.SaveToXml(AppDomain.CurrentDomain.BaseDirectory + "VersionConfig.xml", new List<UpdateInfo> { updateInfo });
        }

        /// <summary>
        /// Init is async void, so this handler returns at Init's first await; Init's own try/catch
        /// is the only thing that handles its errors.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Init();
        }
    }
}
