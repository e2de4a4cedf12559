/*
 * Holds the shared data models for the game pages: news entries, server status, download progress,
 * and file-manifest entries. WoWStatus and DownloadItem raise PropertyChanged only when a value
 * actually changes, so bound controls refresh without redundant updates. DownloadItem derives its
 * percentage from the size and the remaining bytes whenever either one changes. DownloadHandler
 * keeps one static instance of the status, the news collection and the download item, so every
 * page reads and writes the same objects for as long as the app runs.
 */
using DrataZa.pages.wotlk;
using Microsoft.Web.WebView2.Core.Raw;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks.Sources;
using System.Windows;
using System.Windows.Automation.Text;
using System.Windows.Controls;

namespace DrataZa.data.wotlk
{
    // WoWNewsItem: Represents a news item for the WOTLK game.
    public class WoWNewsItem
    {
        /// <summary>
        /// This class has no change notification, so editing an item already in a collection does
        /// not refresh bound views; the collection only reports items being added or removed.
        /// </summary>
        public string Title { get; set; }
        public string Date { get; set; }
        public string Content { get; set; }
    }


    // WoWStatus: Holds the server status and online player count, notifying the UI when they change.
    public class WoWStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// These are the backing fields for the notifying properties below, and they are written
        /// only through those setters.
        /// </summary>
        private string _serverStatus;
        private int _onlineCount;

        public string status
        {
            get => _serverStatus;
            set
            {
                // The equality check means that assigning the current value again raises no event.
                if (_serverStatus != value)
                {
                    _serverStatus = value;
                    OnPropertyChanged(nameof(status));
                }
            }
        }

        public int players
        {
            get => _onlineCount;
            set
            {
                if (_onlineCount != value)
                {
                    _onlineCount = value;
                    OnPropertyChanged(nameof(players));
                }
            }
        }

        /// <summary>
        /// Bindings subscribe here; the null-conditional invoke makes raising the event a no-op
        /// while nobody is listening.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    // DownloadItem: Represents the state of the current download.
    public class DownloadItem : INotifyPropertyChanged
    {
        private string _fileName;
        private long _fileSize;
        private long _bytesRemaining;
        private double _progressPercentage;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FileName
        {
            get => _fileName;
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    OnPropertyChanged(nameof(FileName));
                }
            }
        }

        public long FileSize
        {
            get => _fileSize;
            set
            {
                if (_fileSize != value)
                {
                    _fileSize = value;
                    OnPropertyChanged(nameof(FileSize));

                    // Progress depends on both the size and the remaining bytes, so changing
                    // either one recomputes it straight away.
                    UpdateProgress();
                }
            }
        }

        public long BytesRemaining
        {
            get => _bytesRemaining;
            set
            {
                if (_bytesRemaining != value)
                {
                    _bytesRemaining = value;
                    OnPropertyChanged(nameof(BytesRemaining));

                    UpdateProgress();
                }
            }
        }

        public double ProgressPercentage
        {
            get => _progressPercentage;
            // The setter is private, so only UpdateProgress changes the percentage, and callers
            // cannot set it out of step with the byte counts.
            private set
            {
                if (_progressPercentage != value)
                {
                    _progressPercentage = value;
                    OnPropertyChanged(nameof(ProgressPercentage));
                }
            }
        }

        /// <summary>
        /// Each call recomputes the percentage from the current fields; for example FileSize 200
        /// and BytesRemaining 50 give (1 - 50/200) * 100 = 75.
        /// </summary>
        private void UpdateProgress()
        {
            // When FileSize is 0 the result is 0, which avoids division by zero; a new FileSize
            // while BytesRemaining is still 0 reports 100 until BytesRemaining is set.
            ProgressPercentage = FileSize > 0
                ? (1 - (double)BytesRemaining / FileSize) * 100
                : 0;

            // This writes to the console on every recompute, which means twice when both values
            // change.
            Console.WriteLine($"Progress: {ProgressPercentage}%");
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }


    // DownloadHandler: The shared state that holds the download, news and server status.
    class DownloadHandler
    {
        // The static property that every page can use to access the download state.
        public static DownloadItem ItemREF { get; set; } = new DownloadItem();
        /// <summary>
        /// The news collection is an ObservableCollection, so adding or clearing entries shows up
        /// in any list bound to it.
        /// </summary>
        public static ObservableCollection<WoWNewsItem> WoWNewsItems { get; set; } = new ObservableCollection<WoWNewsItem>();
        public static WoWStatus Status { get; set; } = new WoWStatus(); 
    }
    /// <summary>
    /// One entry of a file manifest, giving the file's name, path, download URL, hash and size in
    /// bytes.
    /// </summary>
    public class ManifestFile
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Url { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }
    }

    public class ManifestData
    {
        /// <summary>
        /// This is null unless it is set or filled by deserialization, because the property has no
        /// initializer.
        /// </summary>
        public List<ManifestFile> Manifest { get; set; }
    }



}
