/*
 * Checks a remote JSON version list for a newer launcher release and, if one is found, downloads a
 * zip, extracts it into an "update" folder under the application base directory, and copies the
 * extracted files onto the directory two levels above that base. CheckForUpdate drives the flow.
 * It compares the list's last entry with the version stored in config, then calls
 * DownloadAndApplyUpdate, which retries and hands off to ApplyUpdate. The new version is written
 * to config only after that chain succeeds. DownloadUpdate runs the same download, extract and
 * apply steps once, with no retry and no result. Failures surface as message boxes in
 * CheckForUpdate and as debug output elsewhere.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace DrataZa.data.config
{
    public static class LauncherUpdater
    {
        /// <summary>
        /// Source of the version list; CheckForUpdate expects its JSON to hold a Launcher array of
        /// entries with Version and UpdateUrl.
        /// </summary>
        private static readonly string VersionFileUrl = "http://updates.example/VALRALIN-Version.json";

        /// <summary>
        /// Downloads and parses the version file. If a newer version is found, performs the update.
        /// </summary>
        public static async Task<UpdateEntry> CheckForUpdate()
        {
            using HttpClient client = new HttpClient();

            try
            {
                string json = await client.GetStringAsync(VersionFileUrl);
                UpdateFile? updateFile = JsonConvert.DeserializeObject<UpdateFile>(json);

                // A null deserialization result, a missing Launcher list or an empty list all
                // return null before config is touched.
                List<UpdateEntry>? updates = updateFile?.Launcher;
                if (updates == null || updates.Count == 0) return null;

                // The last entry in the list is taken as the newest, so list order decides, not
                // the highest version number.
                UpdateEntry latest = updates.Last();

                // Config is loaded so that launcherVersion holds the saved value; a malformed
                // version string makes the Version constructor throw, which the catch below
                // reports.
                ConfigManager.LoadConfig();
                Version currentVersion = new Version(ConfigFileVariables.launcherVersion);
                Version latestVersion = new Version(latest.Version);

                // Version compares component by component, so "1.10.0" is newer than "1.9.0",
                // where a plain string comparison would say otherwise.
                if (latestVersion > currentVersion)
                {
                    bool success = await DownloadAndApplyUpdate(latest.UpdateUrl);

                    if (success)
                    {
                        // The version is recorded only after the files are copied, so a failed
                        // update keeps the old version and the next check tries again.
                        ConfigFileVariables.launcherVersion = latest.Version;
                        ConfigManager.SaveConfig();
                        return latest; // success
                    }
                    else
                    {
                        MessageBox.Show("Update failed after retry. Starting current version.",
                                        "Update Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Update check failed: " + ex.Message,
                                "Update Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reached when there is nothing newer, when the update failed, or after an exception,
            // so null means "keep running the current version".
            return null;
        }

        public static string GetAncestorDirectory(string startPath, int levelsUp)
        {
            string current = startPath;

            // Each pass climbs one parent; levelsUp of 0 returns startPath unchanged, and hitting
            // the root early throws.
            for (int i = 0; i < levelsUp; i++)
            {
                DirectoryInfo? parent = Directory.GetParent(current);
                if (parent == null)
                {
                    throw new InvalidOperationException("Cannot move up beyond root directory.");
                }
                current = parent.FullName;
            }

            return current;
        }

        public static async Task<bool> DownloadAndApplyUpdate(string updateUrl)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string extractPath = Path.Combine(baseDir, "update");
            string tempZipPath = Path.Combine(Path.GetTempPath(), "Launcher_Update.zip");
            // The download is written to one temp file and extraction reads a separate copy; both
            // fixed names are overwritten on every attempt.
            string zipCopy = Path.Combine(Path.GetTempPath(), "launcher_update_copy.zip");

            int attempt = 1;
            const int maxAttempts = 2;

            // With maxAttempts at 2, a first failure pauses 1.5 seconds and repeats the whole
            // download; a second failure pauses again and then returns false.
            while (attempt <= maxAttempts)
            {
                try
                {
                    Debug.WriteLine($"Attempt {attempt}: Downloading update from {updateUrl}");

                    HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = true };
                    using HttpClient client = new HttpClient(handler);
                    using Stream stream = await client.GetStreamAsync(updateUrl);
                    using FileStream file = new FileStream(tempZipPath, FileMode.Create);
                    await stream.CopyToAsync(file);
                    file.Close(); // written out and released before the copy below reads it

                    File.Copy(tempZipPath, zipCopy, true);
                    // The old extract folder is removed first because ExtractToDirectory throws
                    // when a target file already exists.
                    if (Directory.Exists(extractPath)) Directory.Delete(extractPath, true);
                    ZipFile.ExtractToDirectory(zipCopy, extractPath);

                    // An exception from ApplyUpdate lands in the catch below, so a failed copy
                    // also triggers a fresh download.
                    await ApplyUpdate(extractPath);
                    return true; // success
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"Update attempt {attempt} failed: {ex.Message}");
                    await Task.Delay(1500); // brief pause before retry
                }

                attempt++;
            }

            return false; // failed after retries
        }

        /// <summary>
        /// Same pipeline as DownloadAndApplyUpdate but run once; any exception propagates to the
        /// caller.
        /// </summary>
        public static async Task DownloadUpdate(string updateUrl)
        {
            MessageBox.Show("Downloading Update: " + updateUrl);
            string tempPath = Path.Combine(Path.GetTempPath(), "Launcher_Update.zip");

            await Task.Delay(1000);

            HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = true };
            using HttpClient client = new HttpClient(handler);
            using Stream stream = await client.GetStreamAsync(updateUrl);
            using FileStream file = new FileStream(tempPath, FileMode.Create);
            await stream.CopyToAsync(file);
            file.Close(); // written out and released before the copy below reads it

            string zipCopy = Path.Combine(Path.GetTempPath(), "launcher_update_copy.zip");
            File.Copy(tempPath, zipCopy, true);
            string extractPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update");
            if (Directory.Exists(extractPath)) Directory.Delete(extractPath, true);
            ZipFile.ExtractToDirectory(zipCopy, extractPath);

            await ApplyUpdate(extractPath);
        }

        public static async Task ApplyUpdate(string updateDir)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // Files are installed two directory levels above the base directory, keeping their
            // paths relative to the update folder.
            string launchPadDir = GetAncestorDirectory(baseDir, 2);

            Debug.WriteLine("Applying update from: " + updateDir);
            await Task.Delay(1000);

            // A missing update folder returns quietly, so the caller still counts the update as a
            // success.
            if (!Directory.Exists(updateDir))
            {
                Debug.WriteLine("Update directory not found.");
                return;
            }

            // Recursive enumeration keeps the subfolder layout, and each copy overwrites any
            // existing file at the target.
            foreach (string file in Directory.GetFiles(updateDir, "*", SearchOption.AllDirectories))
            {
                string relativePath = Path.GetRelativePath(updateDir, file);
                string targetPath = Path.Combine(launchPadDir, relativePath);

                string? targetDir = Path.GetDirectoryName(targetPath);
                if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);

                File.Copy(file, targetPath, true);
                Debug.WriteLine("Updated: " + relativePath);
            }

            Debug.WriteLine("Update applied successfully.");

            // A cleanup failure is only logged; the update still counts as applied.
            try
            {
                Directory.Delete(updateDir, true);
                Debug.WriteLine("Update directory cleaned up.");
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Cleanup failed: " + ex.Message);
            }
        }
    }
}
