using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DrataZa.data.swg
{
    // SWGNewsItem: Represents a news item for the SWG game.
    public class SWGNewsItem
    {
    }

    // SWGStatus: Holds the SWG server status, player count and the time the server last reported.
    public class SWGStatus : INotifyPropertyChanged
    {
        private string? _status;
        private int _totalPlayerCount;
        private long _lastUpdated;

        public string? status
        {
            get => _status;
            set => SetField(ref _status, value, nameof(status));
        }

        public int totalPlayerCount
        {
            get => _totalPlayerCount;
            set => SetField(ref _totalPlayerCount, value, nameof(totalPlayerCount));
        }

        // Unix seconds.
        public long lastUpdated
        {
            get => _lastUpdated;
            set => SetField(ref _lastUpdated, value, nameof(lastUpdated));
        }

        // The change event fires only when the value actually differs.
        private void SetField<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    // DownloadItem: The state of the current download, the same as the WotLK one.
    public class DownloadItem : wotlk.DownloadItem
    {
    }

    // DownloadHandler: The shared state that holds the SWG download, news and server status.
    class DownloadHandler
    {
        public static DownloadItem ItemREF { get; set; } = new DownloadItem();
        public static ObservableCollection<SWGNewsItem> SWGNewsItems { get; set; } = new ObservableCollection<SWGNewsItem>();
        public static SWGStatus SWGStatus { get; set; } = new SWGStatus();
    }
}
