using DrataZa.data.config;
using DrataZa.data.wotlk;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace DrataZa.data.swg
{
    /// <summary>
    /// Keeps a game folder in line with its server's manifest: a listed file that is missing, or
    /// whose SHA-256 differs from the listed hash, is downloaded again. The SWG methods work on
    /// ConfigFileVariables.SWGInstallDirectory; the WoW page calls UpdateFiles with its own
    /// manifest and folder.
    /// </summary>
    public static class ManifestManager
    {
        private static readonly string ManifestUrl = "http://swgpatch.example/manifest.json";

        public static Task CheckAndUpdateFiles(IProgress<DownloadItem> progress, DownloadItem item)
        {
            return UpdateFiles(ManifestUrl, ConfigFileVariables.SWGInstallDirectory, progress);
        }

        /// <summary>
        /// True when any listed file is missing or differs; nothing is downloaded.
        /// </summary>
        public static async Task<bool> CheckPatchRequired(IProgress<DownloadItem> progress)
        {
            List<ManifestFile> changed = await GetChangedFiles(ManifestUrl, ConfigFileVariables.SWGInstallDirectory);
            return changed.Count > 0;
        }

        // A patch downloads the same files that a check and update does.
        public static Task RunPatchUpdate(IProgress<DownloadItem> progress, DownloadItem item)
        {
            return CheckAndUpdateFiles(progress, item);
        }

        /// <summary>
        /// Downloads every file that GetChangedFiles finds. A file that fails is left as it is, so
        /// a later patch check still finds it.
        /// </summary>
        public static async Task UpdateFiles<T>(string manifestUrl, string installDirectory, IProgress<T> progress)
            where T : wotlk.DownloadItem, new()
        {
            using var httpClient = new HttpClient();
            foreach (ManifestFile file in await GetChangedFiles(manifestUrl, installDirectory))
            {
                try
                {
                    await DownloadFile(httpClient, file, Path.Combine(installDirectory, file.Path), progress);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"Download of {file.Name} failed: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// A manifest that cannot be read gives an empty list.
        /// </summary>
        public static async Task<List<ManifestFile>> GetChangedFiles(string manifestUrl, string installDirectory)
        {
            List<ManifestFile> changed = new List<ManifestFile>();
            try
            {
                using var httpClient = new HttpClient();
                string json = await httpClient.GetStringAsync(manifestUrl);
                ManifestData? manifest = JsonConvert.DeserializeObject<ManifestData>(json);

                foreach (ManifestFile file in manifest?.Manifest ?? new List<ManifestFile>())
                {
                    string localPath = Path.Combine(installDirectory, file.Path);
                    if (!File.Exists(localPath) || !string.Equals(HashFile(localPath), file.Hash, StringComparison.OrdinalIgnoreCase))
                        changed.Add(file);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Manifest check failed: " + ex.Message);
            }
            return changed;
        }

        private static string HashFile(string path)
        {
            using FileStream stream = File.OpenRead(path);
            return Convert.ToHexString(SHA256.HashData(stream));
        }

        /// <summary>
        /// Reports the file's name, size and the bytes still to come before the first chunk and
        /// after each one, so the last report of a file is 100%.
        /// </summary>
        private static async Task DownloadFile<T>(HttpClient httpClient, ManifestFile file, string localPath, IProgress<T> progress)
            where T : wotlk.DownloadItem, new()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);
            using HttpResponseMessage response = await httpClient.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            using Stream source = await response.Content.ReadAsStreamAsync();
            using FileStream target = File.Create(localPath);
            byte[] buffer = new byte[81920];
            long remaining = file.Size;
            int read;

            progress.Report(new T { FileName = file.Name, FileSize = file.Size, BytesRemaining = remaining });
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read));
                remaining -= read;
                progress.Report(new T { FileName = file.Name, FileSize = file.Size, BytesRemaining = remaining });
            }
        }
    }
}
