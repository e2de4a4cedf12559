using DrataZa.data.config;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DrataZa.pages.swg
{
    /// <summary>
    /// Interaction logic for SWGSettingsPage.xaml
    /// </summary>
    public partial class SWGSettingsPage : Page
    {
        // The normal and hover brushes set last on each button by applyButtonImages.
        private static readonly Dictionary<Button, (ImageBrush Normal, ImageBrush Hover)> buttonBrushes = new();

        /// <summary>
        /// Calling onLoad here makes the configured directory visible as soon as the page is
        /// created.
        /// </summary>
        public SWGSettingsPage()
        {
            InitializeComponent();

            onLoad();
        }

        //
        //  Executed on load, shows the configured install directory
        //
        public void onLoad()
        {
            this.directoryText.Text = ConfigFileVariables.SWGInstallDirectory;
        }

        //
        //  Sets the images of the verify files button, greyed out while the button is disabled
        //
        public void setVerifyFilesButton(string imageOne)
        {
            // Image errors are only written to debug output, so the button keeps whatever
            // background it had before.
            try
            {
                applyButtonImages(VerifyFilesButton, imageOne);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error setting SWG VerifyFiles button image: " + ex.Message);
            }
        }

        //
        //  Sets the images of the change directory button, greyed out while the button is disabled
        //
        public void setChangeDirectoryButton(string imageOne)
        {
            try
            {
                applyButtonImages(ChangeDirectoryButton, imageOne);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error setting SWG ChangeDirectory button image: " + ex.Message);
            }
        }

        //
        //  Applies the normal and hover images to a button
        //
        private static void applyButtonImages(Button button, string imageOne)
        {
            // The grey image is used for both states while the button is disabled, so hovering a
            // disabled button shows no change. For example, "verify" gives verify.png and
            // verify-hover.png when enabled, and verify-grey.png for both when disabled. IsEnabled
            // is read only at call time, so the images must be set again after the button's
            // enabled state changes.
            string normalImage = button.IsEnabled ? imageOne : imageOne + "-grey";
            string hoverImage = button.IsEnabled ? imageOne + "-hover" : imageOne + "-grey";

            // The hover handlers are added once per button and show the brushes set last, so
            // MouseLeave restores exactly the normal brush set here.
            ImageBrush brush = createButtonBrush(normalImage);
            button.Background = brush;

            ImageBrush hoverBrush = createButtonBrush(hoverImage);
            if (!buttonBrushes.ContainsKey(button))
            {
                button.MouseEnter += (s, e) => button.Background = buttonBrushes[button].Hover;
                button.MouseLeave += (s, e) => button.Background = buttonBrushes[button].Normal;
            }
            buttonBrushes[button] = (brush, hoverBrush);
        }

        //
        //  Builds a centred, filling brush from an image in the SWG image folder
        //
        private static ImageBrush createButtonBrush(string imageName)
        {
            // The pack URI loads an image compiled into the application under data/img/swg. The
            // name is given without the ".png" extension.
            return new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("pack://application:,,,/data/img/swg/" + imageName + ".png", UriKind.Absolute)),
                Stretch = Stretch.UniformToFill,
                AlignmentX = AlignmentX.Center,
                AlignmentY = AlignmentY.Center
            };
        }

        //
        //  Begins the verification check process
        //
        public void VerifyFiles_Click(object sender, RoutedEventArgs e)
        {
            PageHandler.SWGPageREF.enableButtons(false);
            if (PageHandler.mainREF == null)
                return;
            // Switches back to the main SWG page before verification starts, so the verification
            // runs with that page shown.
            PageHandler.mainREF.ServerFrame.Navigate(PageHandler.SWGPageREF);
            PageHandler.SetCurrentPage(PageHandler.SWGPageREF);
            PageHandler.SWGPageREF.setSWGPlayButton(PageHandler.SWGPageREF.setButtonText());
           
            PageHandler.SWGPageREF.VerifyFiles();
        }

        //
        //  Called when the user clicks the change directory button, Allows the user to change where they client is installed and store the new
        //  Directory in the config for the future
        //
        public void changeDirectoryClick(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = "Select your SWG: Ancient Empire installation directory";
                dialog.ShowNewFolderButton = true;

                // Only OK counts as a selection. Cancel or closing the dialog falls into the
                // default-folder branch.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // User selected a folder
                    ConfigFileVariables.SWGInstallDirectory = dialog.SelectedPath;
                   
                    MessageBox.Show("SWG install directory set to:\n" + ConfigFileVariables.SWGInstallDirectory,
                                    "Directory Saved",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                    // The directory flag is set in both branches, so the SWG page treats the
                    // install directory as chosen whichever way the dialog closes.
                    PageHandler.SWGPageREF.SWGDirSet = true;


                    // Save to config
                    ConfigManager.SaveConfig();
                    directoryText.Text = ConfigFileVariables.SWGInstallDirectory;
                    PageHandler.SWGPageREF.setSWGPlayButton(PageHandler.SWGPageREF.setButtonText());
                }
                else
                {
                    MessageBox.Show("No directory selected. Defaulting to local folder.",
                    "Warning",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                    PageHandler.SWGPageREF.SWGDirSet = true;
                    // Cancelling the dialog still stores a directory: a "SWG-AncientEmpire" folder
                    // beside the launcher executable. This replaces any directory saved earlier.
                    ConfigFileVariables.SWGInstallDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SWG-AncientEmpire");
                    ConfigManager.SaveConfig();
                    directoryText.Text = ConfigFileVariables.SWGInstallDirectory;
                    PageHandler.SWGPageREF.setSWGPlayButton(PageHandler.SWGPageREF.setButtonText());
                }
            }
            PageHandler.SWGPageREF.setSWGPlayButton(PageHandler.SWGPageREF.setButtonText());
            ConfigManager.SaveConfig();
        }
        //
        //  Executed when the user navigates away from this page, allows us to redirect back
        //
        private void NewsPage_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until the main window has registered itself with the page handler.
            if (PageHandler.mainREF == null)
                return;
            PageHandler.mainREF.ServerFrame.Navigate(PageHandler.SWGPageREF);
            PageHandler.SetCurrentPage(PageHandler.SWGPageREF);
            PageHandler.SWGPageREF.setSWGPlayButton(PageHandler.SWGPageREF.setButtonText());
        }


        //
        //  Executed when the user clicks the client settings button
        //  User opens the client settings before they start the game to adjust any settings they want, e.g. Video, Mouse Settings, exc.
        //  Opens the SwgClientSetup_r.exe explicitly setting the working directory correctly
        //
        private void OpenClientSettings_Click(object sender, RoutedEventArgs e)
        {
            // Build the full path to the EXE
            string exePath = Path.Combine(ConfigFileVariables.SWGInstallDirectory, "SwgClientSetup_r.exe");
            // Nothing is started unless the setup executable exists in the configured install
            // directory.
            if (File.Exists(exePath))
            {
                // Create the process
                using var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = exePath,                        // EXE to run
                        UseShellExecute = true,                    // Runs like a normal double-click
                        WorkingDirectory = Path.GetDirectoryName(exePath) // Run in the EXE's folder
                    },
                    EnableRaisingEvents = true
                };

                // Start failures are shown in a message box so the page keeps running.
                try
                {
                    // Start the process
                    process.Start();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to launch Client Settings.\n\n" + ex.Message,
                                    "Launch Error",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("App executable not found!",
                                "Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

    }
}
