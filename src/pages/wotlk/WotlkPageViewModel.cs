/*
 * Exposes download, news and server-status data taken from DownloadHandler to the WoW page, and
 * keeps the status current by polling the server every 30 seconds. The constructor must run first
 * so that WoWStatus is set before the polling loop writes into it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using DrataZa.data.wotlk;
using System.Windows;

namespace DrataZa.pages.wotlk
{
    public class WotlkPageViewModel
    {
        public DownloadItem Download { get; set; }
        public ObservableCollection<WoWNewsItem> WoWNewsItems { get; set; }
        public WoWStatus WoWStatus { get; set; }

        public WotlkPageViewModel()
        {
            Download = DownloadHandler.ItemREF;
            WoWNewsItems = DownloadHandler.WoWNewsItems;
            WoWStatus = DownloadHandler.Status;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Never completes: each pass awaits the server status, copies Item1 into status and Item2
        /// into players, then waits 30 seconds, so callers should not await it to finish.
        /// </summary>
        public async Task LoadServerStatusAsync()
        {
            while (true)
            {
                try
                {
                    var status = await Status.GetServerStatusAsync();
                    WoWStatus.status = status.Item1;
                    WoWStatus.players = status.Item2;
                    await Task.Delay(TimeSpan.FromSeconds(30));
                }
                catch (Exception ex)
                {
                    // A failed query is only logged; the same 30-second wait keeps the loop from
                    // retrying in a tight spin.
                    System.Diagnostics.Debug.WriteLine($"Error getting server status: {ex.Message}");
                    await Task.Delay(TimeSpan.FromSeconds(30));
                }
            }
        }


    }
}
