/*
 * Renders release notes inside a WebView2 control on this page. When the page loads, it first
 * initializes the browser core, then downloads a markdown document. It converts the markdown to
 * HTML with Markdig, wraps that HTML in a dark stylesheet and displays the result with
 * NavigateToString. The page also registers itself in PageHandler so other code can reach it.
 */
using System;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DrataZa.pages.launcher
{
    /// <summary>
    /// Interaction logic for NewsPage.xaml
    /// </summary>
    public partial class NewsPage : Page
    {
        

        public NewsPage()
        {
            InitializeComponent();
            // Registering in the constructor makes the page reachable through PageHandler before
            // it has loaded.
            PageHandler.NewsPageREF = this;

            this.Loaded += NewsPage_Loaded;
        }
        /// <summary>
        /// The steps must run in this order, because CoreWebView2 is null until
        /// EnsureCoreWebView2Async has completed.
        /// </summary>
        private async void NewsPage_Loaded(object sender, RoutedEventArgs e)
        {
            await PatchWebView.EnsureCoreWebView2Async(null);

            // Set the WebView background to transparent
            PatchWebView.DefaultBackgroundColor = System.Drawing.Color.Transparent;

            // This maps the virtual host name "app" to the folder given as ".", so shown content
            // can request local files through that host.
            PatchWebView.CoreWebView2.SetVirtualHostNameToFolderMapping(
        "app", ".", Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
            string markdownUrl = "https://raw.githubusercontent.com/sample-org/release-notes/refs/heads/main/README.md";
            string markdown;
            try
            {
                using System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();

                // This uses its own HttpClient rather than the shared one, and the using
                // declaration disposes it when the try block ends.
                markdown = await httpClient.GetStringAsync(markdownUrl);
            }
            catch (Exception ex)
            {
                // Loaded is async void, so a failed download is shown here rather than rethrown.
                MessageBox.Show("Failed to load news: " + ex.Message);
                return;
            }
            // This is reached only after a successful download, so a failure never leaves a
            // half-built page.
            string htmlBody = Markdig.Markdown.ToHtml(markdown);

            // The doubled braces produce literal CSS braces in the interpolated string, and only
            // {htmlBody} is substituted; the transparent body works together with the WebView's
            // transparent default background.
            string fullHtml = $@"
                            <html>
                            <head>
                                <style>
                                    body {{
                                        font-family: Arial, sans-serif;
                                        padding: 20px;
                                        color: #eee;
                                        background-color: transparent;
                                    }}
                                    h1, h2, h3 {{
                                        color: #ffc107;
                                    }}
                                    code {{
                                        background-color: #333;
                                        padding: 2px 4px;
                                        border-radius: 4px;
                                        font-family: Consolas, monospace;
                                    }}
                                    pre {{
                                        background-color: #222;
                                        padding: 10px;
                                        border-radius: 5px;
                                        overflow-x: auto;
                                    }}
                                    a {{
                                        color: #80d4ff;
                                    }}
                                </style>
                            </head>
                            <body>
                                {htmlBody}
                            </body>
                            </html>";

            // The page is loaded from a string rather than a URL, so the markdown is downloaded
            // again on every load.
            PatchWebView.NavigateToString(fullHtml);
        }

    }
}
