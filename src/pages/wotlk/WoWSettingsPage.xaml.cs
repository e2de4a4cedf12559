/*
 * Code-behind for the WotLK settings page: it shows the saved install directory, lets the user
 * pick a new one, starts file verification on the WotLK page and opens add-on resources. It
 * registers itself in PageHandler and drives the WotLK page through PageHandler.WotLKPageREF,
 * which the click handlers use without a null check. Button images come in pairs, a normal brush
 * and a hover brush, which the two image methods store in fields. The hover handlers wired once in
 * the constructor read those fields, so images can be swapped any number of times without adding
 * handlers. Directory changes are written back through ConfigManager.SaveConfig.
 */
using Microsoft.Win32;
using DrataZa.data.config;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Path = System.IO.Path;
using Shapes = System.Windows.Shapes;
using File = System.IO.File;

namespace DrataZa.pages.wotlk
{
    public partial class WoWSettingsPage : Page
    {
        /// <summary>
        /// Set as the page DataContext in onLoad.
        /// </summary>
        private WotlkPageViewModel _viewModel;
        // The brushes set last on each button, shown by the hover handlers added once below; a
        // button whose images were never set keeps its background.
        private ImageBrush? verifyFilesBrush, verifyFilesHoverBrush, changeDirectoryBrush, changeDirectoryHoverBrush;

        public WoWSettingsPage()
        {
            InitializeComponent();
            // Each handler reads its field when the event fires, not when it is registered, so
            // later calls to the image methods take effect without rewiring.
            VerifyFilesButton.MouseEnter += (s, e) => VerifyFilesButton.Background = verifyFilesHoverBrush ?? VerifyFilesButton.Background;
            VerifyFilesButton.MouseLeave += (s, e) => VerifyFilesButton.Background = verifyFilesBrush ?? VerifyFilesButton.Background;
            ChangeDirectoryButton.MouseEnter += (s, e) => ChangeDirectoryButton.Background = changeDirectoryHoverBrush ?? ChangeDirectoryButton.Background;
            ChangeDirectoryButton.MouseLeave += (s, e) => ChangeDirectoryButton.Background = changeDirectoryBrush ?? ChangeDirectoryButton.Background;

            // Makes this instance reachable through PageHandler. The view model is created before
            // onLoad because onLoad binds it.
            PageHandler.WoWSettingsPageREF = this;
            _viewModel = new WotlkPageViewModel();
            onLoad();
        }
        /// <summary>
        /// Public, so it can be called again to rebind and reread
        /// ConfigFileVariables.WoWInstallDirectory into the text box.
        /// </summary>
        public void onLoad()
        {
            DataContext = _viewModel;
            directoryText.Text = ConfigFileVariables.WoWInstallDirectory;
        }

        /// <summary>
        /// Chooses images by the button's IsEnabled at call time; a later IsEnabled change does not
        /// update them by itself. When enabled, imageOne "a" and imageTwo "b" load a.png and b.png
        /// from data/img/wotlk as the normal and hover looks. When disabled, both brushes use
        /// "a-grey.png" and imageTwo is ignored, so hovering shows no change.
        /// </summary>
        public void setVerifyFilesButton(string imageOne, string imageTwo)
        {
            try
            {
                // Set main background (primary state)
                if (VerifyFilesButton.IsEnabled)
                {
                    // UniformToFill covers the whole button while keeping the image's aspect
                    // ratio, cropping any overflow evenly around the center.
                    ImageBrush brush = new ImageBrush
                    {
                        ImageSource = new BitmapImage(new Uri($"pack://application:,,,/data/img/wotlk/{imageOne}.png", UriKind.Absolute)),
                        Stretch = Stretch.UniformToFill,
                        AlignmentX = AlignmentX.Center,
                        AlignmentY = AlignmentY.Center
                    };
                    // The normal brush is shown at once, but the fields are set only after both
                    // brushes are built. If building the hover brush throws, the previous field
                    // brushes are used again on the next hover or leave.
                    VerifyFilesButton.Background = brush;

                    // Hover button image
                    ImageBrush hoverBrush = new ImageBrush
                    {
                        ImageSource = new BitmapImage(new Uri($"pack://application:,,,/data/img/wotlk/{imageTwo}.png", UriKind.Absolute)),
                        Stretch = Stretch.UniformToFill,
                        AlignmentX = AlignmentX.Center,
                        AlignmentY = AlignmentY.Center
                    };

                    // Brushes for the hover events added once in the constructor
                    verifyFilesHoverBrush = hoverBrush;
                    verifyFilesBrush = brush;
                }
                else
                {
                    // Set main background (primary state)
                    ImageBrush brush = new ImageBrush
                    {
                        ImageSource = new BitmapImage(new Uri($"pack://application:,,,/data/img/wotlk/{imageOne}-grey.png", UriKind.Absolute)),
                        Stretch = Stretch.UniformToFill,
                        AlignmentX = AlignmentX.Center,
                        AlignmentY = AlignmentY.Center
                    };
                    // Applied immediately, so a disabled button turns grey before the pointer
                    // moves.
                    VerifyFilesButton.Background = brush;

                    // Hover button image
                    ImageBrush hoverBrush = new ImageBrush
                    {
                        ImageSource = new BitmapImage(new Uri($"pack://application:,,,/data/img/wotlk/{imageOne}-grey.png", UriKind.Absolute)),
                        Stretch = Stretch.UniformToFill,
                        AlignmentX = AlignmentX.Center,
                        AlignmentY = AlignmentY.Center
                    };

                    // Brushes for the hover events added once in the constructor
                    verifyFilesHoverBrush = hoverBrush;
                    verifyFilesBrush = brush;
                }
            }
            catch (Exception ex)
            {
                // Any failure is only written to debug output. The button keeps whatever
                // background it had reached.
                Debug.WriteLine("Error setting WoW VerifyFiles button image: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same scheme as setVerifyFilesButton, applied to ChangeDirectoryButton and its
        /// own pair of brush fields.
        /// </summary>
        public void setChangeDirectoryButton(string imageOne, string imageTwo)
        {
            try
            {
                // Set main background (primary state)
                if (ChangeDirectoryButton.IsEnabled)
                {
                    ImageBrush brush = new ImageBrush
                    {
                        ImageSource = new BitmapImage(new Uri($"pack://application:,,,/data/img/wotlk/{imageOne}.png", UriKind.Absolute)),
                        Stretch = Stretch.UniformToFill,
                        AlignmentX = AlignmentX.Center,
                        AlignmentY = AlignmentY.Center
                    };
                    ChangeDirectoryButton.Background = brush;

                    // Hover button image
                    ImageBrush hoverBrush = new ImageBrush
                    {
                        ImageSource = new BitmapImage(new Uri($"pack://application:,,,/data/img/wotlk/{imageTwo}.png", UriKind.Absolute)),
                        Stretch = Stretch.UniformToFill,
                        AlignmentX = AlignmentX.Center,
                        AlignmentY = AlignmentY.Center
                    };

                    // Brushes for the hover events added once in the constructor
                    changeDirectoryHoverBrush = hoverBrush;
                    changeDirectoryBrush = brush;
                }
                else
                {
                    // Set main background (primary state)
                    ImageBrush brush = new ImageBrush
                    {
                        ImageSource = new BitmapImage(new Uri($"pack://application:,,,/data/img/wotlk/{imageOne}-grey.png", UriKind.Absolute)),
                        Stretch = Stretch.UniformToFill,
                        AlignmentX = AlignmentX.Center,
                        AlignmentY = AlignmentY.Center
                    };
                    ChangeDirectoryButton.Background = brush;

                    // Hover button image
                    ImageBrush hoverBrush = new ImageBrush
                    {
                        ImageSource = new BitmapImage(new Uri($"pack://application:,,,/data/img/wotlk/{imageOne}-grey.png", UriKind.Absolute)),
                        Stretch = Stretch.UniformToFill,
                        AlignmentX = AlignmentX.Center,
                        AlignmentY = AlignmentY.Center
                    };

                    // Brushes for the hover events added once in the constructor
                    changeDirectoryHoverBrush = hoverBrush;
                    changeDirectoryBrush = brush;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged the same way and leave the button as it was.
                Debug.WriteLine("Error setting WoW VerifyFiles button image: " + ex.Message);
            }
        }
        /// <summary>
        /// Disables the WotLK page's buttons, then switches the main frame to that page and records
        /// it as current. It then refreshes the page's play-button text and starts verification
        /// there. It returns before navigating when the main window reference is null.
        /// </summary>
        public void VerifyFiles_Click(object sender, RoutedEventArgs e)
        {
            PageHandler.WotLKPageREF.enableButtons(false);

            if (PageHandler.mainREF == null) return;

            // Navigate to WotLK page
            PageHandler.mainREF.ServerFrame.Navigate(PageHandler.WotLKPageREF);
            PageHandler.SetCurrentPage(PageHandler.WotLKPageREF);
            PageHandler.WotLKPageREF.setPlayButton(PageHandler.WotLKPageREF.setButtonText());
            PageHandler.WotLKPageREF.VerifyFiles();
        }
        /// <summary>
        /// Asks for the install directory with the Windows Forms folder picker, which the using
        /// block disposes. On OK the chosen path is stored; on Cancel or close the app base
        /// directory plus "WotLK" is stored. Either way the WotLK page's directory is marked as
        /// set, the config is saved, directoryText is updated and the WotLK play button is
        /// refreshed.
        /// </summary>
        public void changeDirectoryClick(object sender, RoutedEventArgs e)
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialog.Description = "Select your World of Warcraft installation directory";
                // Lets the user create the target folder from within the dialog.
                folderBrowserDialog.ShowNewFolderButton = true;

                var result = folderBrowserDialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // Stored before the message box, so the confirmation shows the new value.
                    ConfigFileVariables.WoWInstallDirectory = folderBrowserDialog.SelectedPath;
                    System.Windows.MessageBox.Show($"WoW install directory set to:\n{ConfigFileVariables.WoWInstallDirectory}",
                                     "Directory Saved", MessageBoxButton.OK, MessageBoxImage.Information);
                    PageHandler.WotLKPageREF.WoWDirSet = true;
                    ConfigManager.SaveConfig();
                    directoryText.Text = ConfigFileVariables.WoWInstallDirectory;
                    PageHandler.WotLKPageREF.setPlayButton(PageHandler.WotLKPageREF.setButtonText());
                }
                else
                {
                    System.Windows.MessageBox.Show("No directory selected. Defaulting to local folder.",
                                     "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

                    PageHandler.WotLKPageREF.WoWDirSet = true;
                    // With the app running from directory D, the fallback becomes D\WotLK.
                    // Path.Combine adds a separator only when D lacks one.
                    ConfigFileVariables.WoWInstallDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WotLK");
                    ConfigManager.SaveConfig();
                    directoryText.Text = ConfigFileVariables.WoWInstallDirectory;
                    PageHandler.WotLKPageREF.setPlayButton(PageHandler.WotLKPageREF.setButtonText());
                }
            }
            // Runs after either branch, once the dialog has been disposed.
            PageHandler.WotLKPageREF.setPlayButton(PageHandler.WotLKPageREF.setButtonText());
            ConfigManager.SaveConfig();
        }
        /// <summary>
        /// Returns the main frame to the WotLK page, marks it current and refreshes its play-button
        /// text. Unlike VerifyFiles_Click, it neither disables buttons nor starts verification.
        /// </summary>
        private void NewsPage_Click(object sender, RoutedEventArgs e)
        {
            if (PageHandler.mainREF == null) return;

            // Navigate to news page
            PageHandler.mainREF.ServerFrame.Navigate(PageHandler.WotLKPageREF);
            PageHandler.SetCurrentPage(PageHandler.WotLKPageREF);
            PageHandler.WotLKPageREF.setPlayButton(PageHandler.WotLKPageREF.setButtonText());

        }
        /// <summary>
        /// Opens a fixed add-on web page through the shell, which passes it to the default browser.
        /// It then opens the AddOns folder of the saved install directory: install directory W
        /// gives W\Interface\AddOns. The web page opens even when the folder is missing, and only
        /// the folder step reports an error.
        /// </summary>
        private void OpenAddons_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute must be true for a URL or folder to open in its associated program.
            // Otherwise Process.Start tries to run the path as an executable.
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://felbite.com/wow-3-3-5-addons/",
                UseShellExecute = true
            });

            string folderPath = Path.Combine(ConfigFileVariables.WoWInstallDirectory, "Interface", "AddOns");

            string folderPath2 = folderPath;

            // Checked first, so a missing folder produces a message box instead of a failed shell
            // launch.
            if (Directory.Exists(folderPath2))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = folderPath2,
                    UseShellExecute = true
                });
            }
            else
            {
                MessageBox.Show("The folder path could not be found.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
    }
}
