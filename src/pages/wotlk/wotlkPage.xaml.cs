using DrataZa.data.config;
using DrataZa.data.swg;
using DrataZa.data.wotlk;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DownloadHandler = DrataZa.data.wotlk.DownloadHandler;
using DownloadItem = DrataZa.data.wotlk.DownloadItem;

namespace DrataZa.pages.wotlk;

public partial class wotlkPage : Page
{
    private static readonly string ManifestUrl = "http://wowpatch.example/manifest.json";

    // Fields
    private WotlkPageViewModel _viewModel;
    // The brushes set last by setPlayButton, shown by the hover handlers added once below.
    private ImageBrush? playButtonBrush, playButtonHoverBrush;

    // Configuration
    public bool WoWDirSet = false;

    // Constructor
    public wotlkPage()
    {
        InitializeComponent();
        PlayButton.MouseEnter += (s, e) => PlayButton.Background = playButtonHoverBrush;
        PlayButton.MouseLeave += (s, e) => PlayButton.Background = playButtonBrush;
        // Registers this instance so the settings page and the main window can call back into it.
        PageHandler.WotLKPageREF = this;
        WoWDirSet = !String.IsNullOrWhiteSpace(ConfigFileVariables.WoWInstallDirectory);
        _viewModel = new WotlkPageViewModel();
        DataContext = _viewModel;
        setPlayButton(setButtonText());
        // This is not awaited; the page finishes construction while the server status loads.
        _ = _viewModel.LoadServerStatusAsync();
    }

    // Game Management Methods
    public async void VerifyFiles()
    {
        await DownloadFiles();
    }

    /// <summary>
    /// Downloads the WoW files that are missing or differ from the manifest, with the buttons
    /// disabled meanwhile. The Progress callback is the only writer of DownloadHandler.ItemREF.
    /// </summary>
    private async Task DownloadFiles()
    {
        enableButtons(false);
        var progress = new Progress<DownloadItem>(item =>
        {
            DownloadHandler.ItemREF.FileName = item.FileName;
            DownloadHandler.ItemREF.FileSize = item.FileSize;
            DownloadHandler.ItemREF.BytesRemaining = item.BytesRemaining;
        });

        await ManifestManager.UpdateFiles(ManifestUrl, ConfigFileVariables.WoWInstallDirectory, progress);

        // Also refreshes the play button from the files now on disk.
        enableButtons(true);
    }

    /// <summary>
    /// Returns the play button's image name and brings ConfigFileVariables.WoWInstalled in line
    /// with whether Wow.exe is in the install directory.
    /// </summary>
    public string setButtonText()
    {
        ConfigFileVariables.WoWInstalled = File.Exists(Path.Combine(ConfigFileVariables.WoWInstallDirectory, "Wow.exe"));
        return ConfigFileVariables.WoWInstalled ? "wowplay" : "wowinstall";
    }

    public async void PlayButton_Click(object sender, RoutedEventArgs e)
    {
        if (ConfigFileVariables.WoWInstalled)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(ConfigFileVariables.WoWInstallDirectory, "Wow.exe"),
                    UseShellExecute = true,
                    WorkingDirectory = ConfigFileVariables.WoWInstallDirectory
                },
                EnableRaisingEvents = true
            };

            // Exited is raised on a worker thread, so the buttons are enabled on the UI thread.
            process.Exited += (s, x) =>
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => enableButtons(true));
            };

            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Failed to launch game.\n\n{ex.Message}", "Launch Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        else
        {
            await DownloadFiles();
            ConfigManager.SaveConfig();
        }
    }

    public void SettingsPage_Click(object sender, RoutedEventArgs e)
    {
        if (PageHandler.mainREF != null)
            PageHandler.mainREF.ServerFrame.Navigate(PageHandler.WoWSettingsPageREF);
        PageHandler.SetCurrentPage(PageHandler.WoWSettingsPageREF);
    }

    // UI Management Methods
    public void enableButtons(bool enable)
    {
        // IsEnabled is set first because setPlayButton picks the grey image from it.
        PlayButton.IsEnabled = enable;
        setPlayButton(setButtonText());

        // The settings page is created after this page, so its buttons are only touched once it
        // has been registered.
        if (PageHandler.WoWSettingsPageREF != null)
        {
            PageHandler.WoWSettingsPageREF.VerifyFilesButton.IsEnabled = enable;
            PageHandler.WoWSettingsPageREF.ChangeDirectoryButton.IsEnabled = enable;

            PageHandler.WoWSettingsPageREF.setVerifyFilesButton("wowverify", "wowverify-hover");
            PageHandler.WoWSettingsPageREF.setChangeDirectoryButton("wowdirectory", "wowdirectory-hover");
        }
    }

    /// <summary>
    /// An enabled button shows data/img/wotlk/{imageOne}.png and {imageOne}-hover.png on hover; a
    /// disabled one shows {imageOne}-grey.png in both states.
    /// </summary>
    public void setPlayButton(string imageOne)
    {
        try
        {
            ImageBrush brush = createButtonBrush(PlayButton.IsEnabled ? imageOne : imageOne + "-grey");
            ImageBrush hoverBrush = createButtonBrush(PlayButton.IsEnabled ? imageOne + "-hover" : imageOne + "-grey");

            PlayButton.Background = brush;
            playButtonHoverBrush = hoverBrush;
            playButtonBrush = brush;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"Error setting WoW play button image: {ex.Message}");
        }
    }

    private static ImageBrush createButtonBrush(string imageName)
    {
        return new ImageBrush(new BitmapImage(new Uri($"pack://application:,,,/data/img/wotlk/{imageName}.png", UriKind.Absolute)))
        {
            Stretch = Stretch.Fill,
            AlignmentX = AlignmentX.Center,
            AlignmentY = AlignmentY.Center
        };
    }
}
