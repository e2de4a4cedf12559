/*
 * Drives a WPF page that installs, verifies, patches and launches a game client, and shows patch
 * notes fetched as Markdown inside a WebView2 control. What the single play button does and which
 * image it shows depend on three pieces of state: whether an install directory is known, the
 * installed flag in ConfigFileVariables, and a pending-patch flag set when ManifestManager reports
 * a patch is required. Long operations first disable the buttons through enableButtons. They
 * report progress by copying each DownloadItem into the shared DownloadHandler.ItemREF, then
 * re-enable the buttons. Because enableButtons also repaints the play button from setButtonText,
 * most state changes end with the button image refreshed.
 */
using DrataZa.data.config;
using DrataZa.data.swg;
using Microsoft.Web.WebView2.Core;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using Markdig;
using Color = System.Drawing.Color;

namespace DrataZa.pages.swg;

public partial class SWGServerPage : Page
{
    // Fields
    private SWGPageViewModel _viewModel;
    /// <summary>
    /// Set when CheckPatchRequired returns true. It makes setButtonText return "swgupdate" and
    /// makes the next play click run StartPatchUpdate, which clears it.
    /// </summary>
    private bool patchUpdatePending = false;
    // The brushes set last by setSWGPlayButton, shown by the hover handlers added once below.
    private ImageBrush? playButtonBrush, playButtonHoverBrush;

    // Configuration
    public bool SWGInstalled = ConfigFileVariables.SWGInstalled;
    /// <summary>
    /// PlayInstallUpdateClick does nothing at all while this is false, because each of its branches
    /// requires it.
    /// </summary>
    public bool SWGDirSet = false;

    // Constructor
    public SWGServerPage()
    {
        InitializeComponent();
        // The lambdas read the brush fields when the mouse event fires, so they show whatever
        // setSWGPlayButton stored last rather than brushes captured here.
        PlayInstallUpdate.MouseEnter += (s, e) => PlayInstallUpdate.Background = playButtonHoverBrush;
        PlayInstallUpdate.MouseLeave += (s, e) => PlayInstallUpdate.Background = playButtonBrush;
        // The instance is registered before anything else so that other pages can reach it through
        // PageHandler.
        PageHandler.SWGPageREF = this;
        // This runs before the view model exists. When a directory is configured, its
        // enableButtons call already repaints the play button.
        configCheckOnLoad();
        _viewModel = new SWGPageViewModel();
        DataContext = _viewModel;
        FileSizeTextBlock.Visibility = Visibility.Hidden;
        // The returned image name is discarded; the call is made for its side effect of
        // reconciling SWGInstalled with whether the executable exists.
        setButtonText();
        // Patch notes are loaded only once the page is loaded, because the WebView2 control must
        // be in the visual tree before its core can be initialised.
        Loaded += NewsPage_Loaded; 
        // The returned task is not awaited, so the constructor finishes while the server status is
        // still loading.
        _viewModel.LoadServerStatusAsync(); 
    }

    // Configuration Methods
    public void configCheckOnLoad() 
    {
        // A directory made only of whitespace counts as unset.
        if (!String.IsNullOrWhiteSpace(ConfigFileVariables.SWGInstallDirectory))
        {
            SWGDirSet = true;
            enableButtons(true);
        }
        else { SWGDirSet = false; }
    }

    // Game Management Methods
    public async void VerifyFiles()
    {
        // Runs the full file check and then the patch check. Unlike VerifyFiles_Click, it does not
        // prompt for a directory and it paints the update image itself.
        enableButtons(false);
        // A Progress created on the UI thread posts its callbacks back to that thread, so writing
        // to the shared ItemREF here happens on the UI thread.
        var progress = new Progress<DownloadItem>(item =>
        {
            DownloadHandler.ItemREF.FileName = item.FileName;
            DownloadHandler.ItemREF.FileSize = item.FileSize;
            DownloadHandler.ItemREF.BytesRemaining = item.BytesRemaining;
        });

        await ManifestManager.CheckAndUpdateFiles(progress, DownloadHandler.ItemREF);

        bool patchRequired = await ManifestManager.CheckPatchRequired(progress);

        // A required patch is only recorded when the game is marked installed; otherwise the
        // button falls back to whatever setButtonText decides.
        if (patchRequired && ConfigFileVariables.SWGInstalled)
        {
            patchUpdatePending = true;
            // This paints the grey update image while the button is still disabled. The
            // enableButtons call below repaints it in colour, because setButtonText now returns
            // "swgupdate" when the executable exists.
            setSWGPlayButton("swgupdate");
            enableButtons(true);
        }
        else
        {
            enableButtons(true);
            setSWGPlayButton(setButtonText());
        }
    }

    public void CheckSWGInstallDirectory()
    {
        // The warning dialog and the folder dialog are both modal, so the directory is set by the
        // time this method returns.
        if (String.IsNullOrWhiteSpace(ConfigFileVariables.SWGInstallDirectory))
        {
            System.Windows.MessageBox.Show("SWG install directory is not set. Please select the directory.", "Configuration Required", MessageBoxButton.OK, MessageBoxImage.Warning);
            SelectSWGDirectory();
        }
        else
        {
            SWGDirSet = true;
        }
    }

    private void SelectSWGDirectory()
    {
        // Both outcomes leave a directory set and saved. A cancel falls back to a
        // "SWG-AncientEmpire" folder under the application's base directory.
        using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
        {
            folderDialog.Description = "Select your Star Wars: Galaxies installation directory";
            folderDialog.ShowNewFolderButton = true;

            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                ConfigFileVariables.SWGInstallDirectory = folderDialog.SelectedPath;
                System.Windows.MessageBox.Show($"SWG install directory set to:\n{ConfigFileVariables.SWGInstallDirectory}", "Directory Saved", MessageBoxButton.OK, MessageBoxImage.Information);
                SWGDirSet = true;
                ConfigManager.SaveConfig(); 
                setButtonText();
            }
            else
            {
                System.Windows.MessageBox.Show("No directory selected. Defaulting to local folder.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                SWGDirSet = true;
                ConfigFileVariables.SWGInstallDirectory = Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory,
                    "SWG-AncientEmpire");
                ConfigManager.SaveConfig();
                setButtonText();
            }
        }
        // Repaints the button with the new directory, so the executable check in setButtonText
        // runs against the chosen folder.
        setSWGPlayButton(setButtonText());
        ConfigManager.SaveConfig();
    }

    /// <summary>
    /// Returns the base image name for the play button and also corrects SWGInstalled along the
    /// way. Flag false with the executable present sets the flag and returns "swgplay", even if a
    /// patch is pending. Flag true with the executable missing clears the flag and returns
    /// "swginstall". Flag true with the executable present returns "swgupdate" or "swgplay",
    /// depending on patchUpdatePending.
    /// </summary>
    public string setButtonText() 
    {
        // An empty directory makes Path.Combine return just the file name, which is then checked
        // relative to the current working directory.
        string swgEXEPath = Path.Combine(ConfigFileVariables.SWGInstallDirectory, "Swg-Ancient-Empire.exe");
        if (!ConfigFileVariables.SWGInstalled)
        {
            if (File.Exists(swgEXEPath))
            {
                ConfigFileVariables.SWGInstalled = true;
                return "swgplay";
            }
            else
            {
                ConfigFileVariables.SWGInstalled = false;
                return "swginstall";
            }
        }
        else
        {
            if (ConfigFileVariables.SWGInstalled && !File.Exists(swgEXEPath))
            {             
                ConfigFileVariables.SWGInstalled = false;
                return "swginstall";
            }
            else if (ConfigFileVariables.SWGInstalled && File.Exists(swgEXEPath) && patchUpdatePending)
            {
                return "swgupdate";
            }
            else if (ConfigFileVariables.SWGInstalled && File.Exists(swgEXEPath) && !patchUpdatePending)
            {
                return "swgplay";
            }
        }
        return "swginstall";
    }

    /// <summary>
    /// Handler for the verify button. It asks for a directory first, then repaints only through
    /// enableButtons instead of setting the update image directly.
    /// </summary>
    public async void VerifyFiles_Click(object sender, RoutedEventArgs e)
    {
        CheckSWGInstallDirectory();
        enableButtons(false);
        var progress = new Progress<DownloadItem>(item =>
        {
            DownloadHandler.ItemREF.FileName = item.FileName;
            DownloadHandler.ItemREF.FileSize = item.FileSize;
            DownloadHandler.ItemREF.BytesRemaining = item.BytesRemaining;
        });

        await ManifestManager.CheckAndUpdateFiles(progress, DownloadHandler.ItemREF);

        bool patchRequired = await ManifestManager.CheckPatchRequired(progress);

        if (patchRequired && ConfigFileVariables.SWGInstalled)
        {
            patchUpdatePending = true;
            enableButtons(true);
        }
        else
        {
            enableButtons(true);
            setButtonText();
        }
    }

    /// <summary>
    /// Only checks for a patch: the buttons are not disabled, and nothing changes when no patch is
    /// required. When a patch is found, enableButtons repaints the button to the update image.
    /// </summary>
    public async void updateCheck()
    {
        var progress = new Progress<DownloadItem>(item =>
        {
            DownloadHandler.ItemREF.FileName = item.FileName;
            DownloadHandler.ItemREF.FileSize = item.FileSize;
            DownloadHandler.ItemREF.BytesRemaining = item.BytesRemaining;
        });
        bool patchRequired = await ManifestManager.CheckPatchRequired(progress);
        if (patchRequired && ConfigFileVariables.SWGInstalled)
        {
            patchUpdatePending = true;
            enableButtons(true);
        }
    }

    public async void StartDownload()
    {
        enableButtons(false); 

        var progress = new Progress<DownloadItem>(item =>
        {
            DownloadHandler.ItemREF.FileName = item.FileName;
            DownloadHandler.ItemREF.FileSize = item.FileSize;
            DownloadHandler.ItemREF.BytesRemaining = item.BytesRemaining;
        });

        await ManifestManager.CheckAndUpdateFiles(progress, DownloadHandler.ItemREF);

        bool patchRequired = await ManifestManager.CheckPatchRequired(progress);

        // Unlike the verify paths, this records a pending patch even while SWGInstalled is false.
        // PlayInstallUpdateClick acts on that flag only once the installed flag is true.
        if (patchRequired)
        {
            patchUpdatePending = true;
            enableButtons(true); 
        }
        else
        {
            enableButtons(true); 
            setButtonText();
        }
    }

    public void PlayInstallUpdateClick(object sender, RoutedEventArgs e)
    {
        // Three cases: a pending patch is applied, an installed game is launched, and a known
        // directory without an installed game starts a download.
        if (patchUpdatePending && SWGDirSet && ConfigFileVariables.SWGInstalled)
        {
            // The flag is cleared before patching, so the setButtonText call at the end of
            // StartPatchUpdate falls back to "swgplay".
            patchUpdatePending = false;
            StartPatchUpdate();
        }
        else if (SWGDirSet && ConfigFileVariables.SWGInstalled)
        {
            string exePath = Path.Combine(ConfigFileVariables.SWGInstallDirectory, "SWG-Ancient-Empire.exe");

            if (File.Exists(exePath))
            {
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = exePath,
                        UseShellExecute = true,
                        WorkingDirectory = Path.GetDirectoryName(exePath)
                    },
                    EnableRaisingEvents = true
                };

                process.Exited += (s, x) =>
                {
                    // Exited fires on a background thread, so re-enabling the buttons is
                    // marshalled to the UI thread through the dispatcher.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        enableButtons(true);  
                    });
                };

                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    // A failed launch only shows the message; the button state is left as it was.
                    System.Windows.MessageBox.Show($"Failed to launch game.\n\n{ex.Message}", "Launch Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Game executable not found!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Clearing the flag makes setButtonText return "swginstall", so the next click
                // takes the download branch.
                ConfigFileVariables.SWGInstalled = false;
                setSWGPlayButton(setButtonText());
            }
        }
        else if(SWGDirSet && !ConfigFileVariables.SWGInstalled)
        {
            CheckSWGInstallDirectory();
            // StartDownload is async void, so the following setButtonText runs as soon as
            // StartDownload reaches its first await, before any download finishes.
            StartDownload();
            setButtonText();
        }
    }

    public void changeDirectoryClick(object sender, RoutedEventArgs e)
    {
        SelectSWGDirectory();
    }

    public async void StartPatchUpdate()
    {
        enableButtons(false);

        var patchProgress = new Progress<DownloadItem>(item =>
        {
            DownloadHandler.ItemREF.FileName = item.FileName;
            DownloadHandler.ItemREF.FileSize = item.FileSize;
            DownloadHandler.ItemREF.BytesRemaining = item.BytesRemaining;
        });

        // Once RunPatchUpdate completes, the game is marked installed and the config is saved. The
        // buttons are re-enabled first, so that repaint still uses the previous flag value.
        await ManifestManager.RunPatchUpdate(patchProgress, DownloadHandler.ItemREF);

        enableButtons(true);
        ConfigFileVariables.SWGInstalled = true;
        ConfigManager.SaveConfig();
        setButtonText();
    }

    // UI Management Methods
    public void enableButtons(bool enable) 
    {  
        // IsEnabled must be set before the repaint, because setSWGPlayButton chooses between
        // colour and grey images from it.
        PlayInstallUpdate.IsEnabled = enable;
        setSWGPlayButton(setButtonText());

        // The settings page may not have been created yet, so its buttons are only touched when
        // the reference exists.
        if (PageHandler.SWGSettingsPageREF != null)
        {
            PageHandler.SWGSettingsPageREF.VerifyFilesButton.IsEnabled = enable;
            PageHandler.SWGSettingsPageREF.ChangeDirectoryButton.IsEnabled = enable;

            PageHandler.SWGSettingsPageREF.setVerifyFilesButton("swgverify");
            PageHandler.SWGSettingsPageREF.setChangeDirectoryButton("swgdirectory");
        }
    }

    /// <summary>
    /// Builds brushes from pack resources named after the given image. Enabled "swgplay" loads
    /// swgplay.png and swgplay-hover.png; disabled "swgplay" loads swgplay-grey.png for both, so
    /// hovering a disabled button shows no change.
    /// </summary>
    public void setSWGPlayButton(string imageOne)
    {
        try
        {

            if (PlayInstallUpdate.IsEnabled)
            {
                string imagePath = $"pack://application:,,,/data/img/swg/{imageOne}.png";
                var imageBrush = new ImageBrush(new BitmapImage(new Uri(imagePath, UriKind.Absolute)))
                {
                    Stretch = Stretch.Fill,
                    AlignmentX = AlignmentX.Center,
                    AlignmentY = AlignmentY.Center
                };

                // The background is set directly because the hover handlers only swap brushes on
                // mouse enter and leave.
                PlayInstallUpdate.Background = imageBrush;

                string hoverImagePath = $"pack://application:,,,/data/img/swg/{imageOne}-hover.png";
                var hoverBrush = new ImageBrush(new BitmapImage(new Uri(hoverImagePath, UriKind.Absolute)))
                {
                    Stretch = Stretch.Fill,
                    AlignmentX = AlignmentX.Center,
                    AlignmentY = AlignmentY.Center
                };

                playButtonHoverBrush = hoverBrush;
                playButtonBrush = imageBrush;
            }
            else
            {
                string imagePath = $"pack://application:,,,/data/img/swg/{imageOne}-grey.png";
                var imageBrush = new ImageBrush(new BitmapImage(new Uri(imagePath, UriKind.Absolute)))
                {
                    Stretch = Stretch.Fill,
                    AlignmentX = AlignmentX.Center,
                    AlignmentY = AlignmentY.Center
                };

                PlayInstallUpdate.Background = imageBrush;

                string hoverImagePath = $"pack://application:,,,/data/img/swg/{imageOne}-grey.png";
                var hoverBrush = new ImageBrush(new BitmapImage(new Uri(hoverImagePath, UriKind.Absolute)))
                {
                    Stretch = Stretch.Fill,
                    AlignmentX = AlignmentX.Center,
                    AlignmentY = AlignmentY.Center
                };

                playButtonHoverBrush = hoverBrush;
                playButtonBrush = imageBrush;
            }
        }
        catch (Exception ex)
        {
            // Any failure while loading an image is only logged. Brush fields not yet assigned
            // keep their earlier values, and the button keeps its earlier background if the first
            // image failed.
            System.Diagnostics.Debug.WriteLine($"Error setting SWG play button image: {ex.Message}");
        }
    }

    public void SettingsPage_Click(object sender, RoutedEventArgs e)
    {
        // Navigation happens only when the main window reference exists, but the current page is
        // recorded either way.
        if (PageHandler.mainREF != null)
            PageHandler.mainREF.ServerFrame.Navigate(PageHandler.SWGSettingsPageREF); 
        PageHandler.SetCurrentPage(PageHandler.SWGSettingsPageREF);
    }

    // Markdown Processing Methods
    private async void NewsPage_Loaded(object sender, RoutedEventArgs e)
    {
        // CoreWebView2 is null until this initialisation completes, so every call below depends on
        // this await.
        await webView.EnsureCoreWebView2Async();
        // A transparent default background lets the WPF page show through, matching the
        // transparent body in the generated CSS.
        webView.DefaultBackgroundColor = Color.Transparent;
        // Maps the host name "app" to the working directory, so pages can load local files through
        // that host.
        webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
            hostName: "app",
            folderPath: ".",
            accessKind: CoreWebView2HostResourceAccessKind.Allow
        );

        string markdownUrl = "https://patchnotes.example/swg/README.md";

        string markdown;
        try
        {
            using var http = new HttpClient();
            markdown = await http.GetStringAsync(markdownUrl);
        }
        catch (Exception ex)
        {
            // Loaded is async void, so a failed download is shown here rather than rethrown.
            System.Windows.MessageBox.Show($"Failed to load patch notes: {ex.Message}");
            return;
        }

        // Markdig's default pipeline turns the Markdown into an HTML fragment, which is then
        // wrapped in a styled page.
        string htmlBody = Markdown.ToHtml(markdown);

        // The CSS braces are doubled because this is an interpolated verbatim string; only
        // {htmlBody} is substituted.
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

        webView.NavigateToString(fullHtml);
    }
}
