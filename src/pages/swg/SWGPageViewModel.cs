/*
 * Hands the view the SWG download item, news list and server status objects held by
 * DownloadHandler. It then polls the server every 30 seconds and writes each result into that
 * shared status object.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DrataZa.pages.swg
{
    class SWGPageViewModel
    {
        public data.swg.DownloadItem Download { get; set; }
        public ObservableCollection<data.swg.SWGNewsItem> SWGNewsItems { get; set; }
        public data.swg.SWGStatus SWGStatus { get; set; }

        public SWGPageViewModel()
        {
            Download = data.swg.DownloadHandler.ItemREF;
            SWGNewsItems = data.swg.DownloadHandler.SWGNewsItems;
            SWGStatus = data.swg.DownloadHandler.SWGStatus;
        }
        /// <summary>
        /// Runs forever, so the returned task never completes. Each pass waits 30 seconds, after a
        /// success or a failure alike.
        /// </summary>
        public async Task LoadServerStatusAsync()
        {
            while (true)
            {
                try
                {
                    var (status, players) = await Status.GetServerStatusAsync();
                    SWGStatus.status = status;
                    SWGStatus.totalPlayerCount = players;
                    await Task.Delay(TimeSpan.FromSeconds(30));
                }
                catch (Exception ex)
                {
                    // Status.GetServerStatusAsync turns its own failures into status words, so
                    // only errors raised in this method reach here.
                    Debug.WriteLine("Error getting server status: " + ex.Message);
                    await Task.Delay(TimeSpan.FromSeconds(30));
                }
            }

        }

    }

}
