/*
 * Shows a repository's commit history as a news list and opens a commit in the default browser
 * when the user clicks it. Each time the page loads, it fetches the commit list through the shared
 * HTTP client and deserializes it into the nested GitHubCommit classes. It then turns each usable
 * commit into a NewsItem whose title is the first line of the message. The results fill NewsItems,
 * which the XAML reaches because the page is its own DataContext. Three click handlers, for a
 * hyperlink, a button and a list row, all hand a URL to the shell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Navigation;

namespace DrataZa.pages.launcher
{
    public class NewsItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string Date { get; set; }
        public string CommitUrl { get; set; }
    }

    public partial class HomePage : Page
    {
        /// <summary>
        /// The collection is created once and only cleared and refilled after that, so bindings
        /// made in the constructor stay valid.
        /// </summary>
        public ObservableCollection<NewsItem> NewsItems { get; set; } = new ObservableCollection<NewsItem>();

        /// <summary>
        /// The lowercase names match the JSON keys exactly, because System.Text.Json compares
        /// property names case-sensitively by default; any other JSON fields are ignored.
        /// </summary>
        public class GitHubCommit
        {
            public string sha { get; set; }
            public CommitDetail commit { get; set; }
        }

        public class CommitDetail
        {
            public CommitAuthor author { get; set; }
            public string message { get; set; }
        }

        public class CommitAuthor
        {
            public string name { get; set; }
            public string date { get; set; }
        }

        public HomePage()
        {
            InitializeComponent();


            // Register this page with the page handler.
            PageHandler.HomePageREF = this;

            // Bind the page to itself so the news list can be shown.
            this.DataContext = this;

            // Loaded can fire again when the page re-enters the visual tree, for example after
            // navigating back, so the news is fetched again each time.
            this.Loaded += HomePage_Loaded;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and every failure has to be caught
        /// inside.
        /// </summary>
        public async void LoadNewsAsync()
        {
            string url = $"https://api.github.com/repos/sample-owner/sample-project/commits?sha=live";

            try
            {

                var request = new HttpRequestMessage(HttpMethod.Get, url);
                // The GitHub API rejects requests that carry no User-Agent header.
                request.Headers.Add("User-Agent", "ElvanixLauncher");

                var response = await PageHandler.httpClient.SendAsync(request);
                // A non-success status throws here, which jumps to the catch block and leaves the
                // current list as it was.
                response.EnsureSuccessStatusCode();

                string json = await response.Content.ReadAsStringAsync();
                var commits = JsonSerializer.Deserialize<List<GitHubCommit>>(json);

                if (commits != null)
                {
                    // The list is cleared only after the download and parse have succeeded, so a
                    // failed refresh keeps the old news.
                    NewsItems.Clear();

                    foreach (var commit in commits)
                    {
                        // Commits with no commit detail or no author are skipped rather than shown
                        // half-filled.
                        if (commit == null || commit.commit == null || commit.commit.author == null)
                            continue;

                        string message = commit.commit.message ?? "No message.";
                        // For a message such as "Fix crash\n\nDetails", the title is "Fix crash"
                        // and the description keeps the whole text.
                        string title = message.Split('\n').FirstOrDefault() ?? "No Title";
                        string author = commit.commit.author.name ?? "Unknown Author";

                        string dateStr = "Unknown Date";
                        // A timestamp ending in Z is parsed and converted to local time, and "g"
                        // then formats it as a short date and time in the current culture.
                        if (DateTime.TryParse(commit.commit.author.date, out var parsedDate))
                        {
                            dateStr = parsedDate.ToString("g");
                        }

                        // A missing sha still produces a link, with "unknown" in place of the
                        // hash.
                        string commitUrl = $"https://github.com/sample-owner/sample-project/commit/{commit.sha ?? "unknown"}";

                        NewsItems.Add(new NewsItem
                        {
                            Title = title,
                            Description = message,
                            Author = author,
                            Date = dateStr,
                            CommitUrl = commitUrl
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                // Any network, status or JSON error reaches the user as a single message box.
                MessageBox.Show("Failed to load news: " + ex.Message);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The shell opens the URI in the default handler, and setting Handled stops the
            // hosting frame from navigating to it itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
        private void CommitItem_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the sender is a Button whose CommandParameter is a string.
            if (sender is System.Windows.Controls.Button btn && btn.CommandParameter is string url)
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to open link: " + ex.Message);
                }
            }
        }
        private void ListViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each row's DataContext is the NewsItem it displays, and rows with an empty link are
            // ignored.
            if (sender is ListViewItem listViewItem && listViewItem.DataContext is NewsItem newsItem)
            {
                if (!string.IsNullOrEmpty(newsItem.CommitUrl))
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = newsItem.CommitUrl,
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Failed to open link: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The result is not awaited here, so loading finishes in the background after Loaded
        /// returns.
        /// </summary>
        private void HomePage_Loaded(object sender, RoutedEventArgs e)
        {
            LoadNewsAsync();
        }
    }
}
