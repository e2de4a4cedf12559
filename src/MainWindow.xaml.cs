/*
 * Main launcher window: it loads config, shows the news page, checks for a launcher update and
 * keeps running in the system tray when it is closed or minimized. Closing, minimizing and the
 * close button all hide the window to the tray. Only the tray's Exit item sets isExit, which lets
 * OnClosing really close the window and dispose the icon. The size is locked two ways: by
 * MaxWidth/MaxHeight, and by a Win32 WM_GETMINMAXINFO hook with the resize frame and maximize box
 * removed. Navigation buttons swap the frame's page, background and red highlight, and record the
 * active page in the static PageHandler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DrataZa.data.config;
using DrataZa.data.wotlk;
using DrataZa.pages.launcher;
using DrataZa.pages.swg;
using DrataZa.pages.wotlk;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using RichTextBox = System.Windows.Controls.RichTextBox;
using Window = System.Windows.Window;

namespace DrataZa
{
    public partial class MainWindow : Window
    {

        public MainWindow()
        {
            InitializeComponent();
            // Runs before PageHandler's first use below creates the pages, which read
            // ConfigFileVariables, and before the version text and the install directories.
            ConfigManager.InitializeConfig();
            // Stored first among PageHandler's uses so the static PageHandler holds this window
            // for the rest of the run.
            PageHandler.mainREF = this;
            VersionTextBlock.Text = ConfigFileVariables.launcherVersion;
            setLauncherTheme();
            // Replaces the WotLK page that PageHandler's CurrentPage initializer starts with, so
            // status messages go to the news page until a server button is clicked.
            ServerFrame.Navigate(PageHandler.NewsPageREF);
            PageHandler.CurrentPage = PageHandler.NewsPageREF;
            // OnAppStartOrLoad is async void, so the constructor only runs it up to its first
            // await and then carries on with the size and tray setup below; the update check and
            // folder creation finish later.
            OnAppStartOrLoad();

            // Caps the window at its designed size. originalBounds records the starting size and
            // position that Window_MouseDown snaps back to.
            this.MaxHeight = this.Height;
            this.MaxWidth = this.Width;
            originalBounds = new Rect(this.Left, this.Top, this.Width, this.Height);

            trayIcon = new NotifyIcon();

            // The pack URI points at the icon compiled into the application's resources; a null
            // result falls to the else branch and the stock application icon.
            Uri iconUri = new Uri("pack://application:,,,/data/img/main/valralin.ico", UriKind.Absolute);
            var resourceStream = Application.GetResourceStream(iconUri);

            if (resourceStream != null)
            {
                using (Stream stream = resourceStream.Stream)
                {
                    trayIcon.Icon = new System.Drawing.Icon(stream);
                    trayIcon.Visible = true;
                }
            }
            else
            {
                trayIcon.Icon = System.Drawing.SystemIcons.Application; // fallback
                trayIcon.Visible = true;
                MessageBox.Show("Could not load tray icon from resources.");
            }

            trayIcon.Visible = true;
            trayIcon.Text = "VALRALIN-LaunchPad";
            // Double-click and the Open item both restore the window through ShowMainWindow; Exit
            // is the only route to ExitApp and a real close.
            trayIcon.DoubleClick += (s, args) => ShowMainWindow();

            trayIcon.ContextMenuStrip = new ContextMenuStrip();
            trayIcon.ContextMenuStrip.Items.Add("Open", null, (s, e) => ShowMainWindow());
            trayIcon.ContextMenuStrip.Items.Add("Exit", null, (s, e) => ExitApp());
        }

        /// <summary>
        /// A new Random per call picks an index from 0 to Count-1; with the ten messages, Next(10)
        /// yields 0 to 9. The list must stay non-empty, since an empty one would index 0 and throw.
        /// </summary>
        private string GetRandomTrayMessage()
        {
            var rand = new Random();
            var index = rand.Next(trayMessages.Count);
            return trayMessages[index];
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // isExit is false for every close request not started by ExitApp, so the system close
            // command and similar requests are cancelled and the app keeps running in the tray.
            if (!isExit)
            {
                e.Cancel = true; // Prevent actual closing
                this.Hide(); // Hide window instead

                trayIcon.BalloonTipTitle = "VALRALIN-LaunchPad";
                trayIcon.BalloonTipText = GetRandomTrayMessage();
                trayIcon.ShowBalloonTip(1500);
            }
            else
            {
                trayIcon.Dispose(); // Dispose tray icon when actually exiting
            }

            // base.OnClosing runs in both branches so Closing event handlers see the final Cancel
            // value.
            base.OnClosing(e);
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);

            // Hiding takes the window off the taskbar as well, so while minimized it can only be
            // brought back through the tray icon.
            if (WindowState == WindowState.Minimized)
            {
                this.Hide();
                trayIcon.BalloonTipTitle = "VALRALIN-LaunchPad";
                trayIcon.BalloonTipText = GetRandomTrayMessage();
                trayIcon.ShowBalloonTip(1500);
            }
        }

        private void ShowMainWindow()
        {
            // Show alone would bring back a window still marked Minimized, so the state is reset
            // to Normal before Activate brings it to the front.
            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();
        }

        private void ExitApp()
        {
            isExit = true;
            this.Close(); // Triggers OnClosing
        }

#region Aspect Modulation
        /// <summary>
        /// The HWND exists only from this point, so the hook and style change cannot be made in the
        /// constructor. The style is read, masked and written back, so bits other than
        /// WS_THICKFRAME (resize border) and WS_MAXIMIZEBOX are kept.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var hwnd = new WindowInteropHelper(this).Handle;
            var hwndSource = HwndSource.FromHwnd(hwnd);
            hwndSource?.AddHook(WindowProc);

            int style = GetWindowLong(hwnd, GWL_STYLE);
            style &= ~(WS_THICKFRAME | WS_MAXIMIZEBOX);
            SetWindowLong(hwnd, GWL_STYLE, style);
        }

        /// <summary>
        /// Answers WM_GETMINMAXINFO by setting both minimum and maximum tracking size to the
        /// current Width and Height, so every resize gets exactly the current size. Values are
        /// truncated: a Width of 900.6 becomes 900. handled = true stops WPF's own handler from
        /// overwriting the structure.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                MINMAXINFO mmi = Marshal.PtrToStructure<MINMAXINFO>(lParam);

                int width = (int)this.Width; // Lock in current size
                int height = (int)this.Height;

                mmi.ptMinTrackSize.x = width;
                mmi.ptMinTrackSize.y = height;
                mmi.ptMaxTrackSize.x = width;
                mmi.ptMaxTrackSize.y = height;

                // PtrToStructure made a copy, so the edits take effect only once written back into
                // lParam.
                Marshal.StructureToPtr(mmi, lParam, true);
                handled = true;
            }

            return IntPtr.Zero;
        }
#endregion

#region WindowControls
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Created in the constructor and disposed in OnClosing only on a real exit.
        /// </summary>
        private NotifyIcon trayIcon;
        /// <summary>
        /// Set on the first SWG page visit so the patch check is not repeated.
        /// </summary>
        private bool updateCheck = false;
        private Rect originalBounds;
        /// <summary>
        /// Set and cleared within a single Window_MouseDown call.
        /// </summary>
        private bool needsRestore = false;
        private bool isExit = false;
        private readonly List<string> trayMessages = new()
        {
            "Still here... like that one sock you can never find.",
            "I’m not sleeping, just resting my eyes.",
            "Running in the background like a ninja on caffeine.",
            "Just chilling here, waiting for you to come back.",
            "I’m not ignoring you, I’m multitasking.",
            "Still alive and kicking — don’t worry, I’m not a zombie.",
            "Working hard or hardly working? You decide.",
            "I’m in stealth mode — you can’t see me, but I’m here.",
            "Quietly plotting world domination... or maybe just updates.",
            "I’m like a superhero — here when you need me, invisible when you don’t."
        };

        /// <summary>
        /// Sequential layout keeps the Win32 field order that PtrToStructure reads; the fields of
        /// POINT and MINMAXINFO must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        /// <summary>
        /// Win32 values for the message and style bits used in OnSourceInitialized and WindowProc;
        /// GWL_STYLE selects the style word for GetWindowLong/SetWindowLong.
        /// </summary>
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x00010000;
        private const int WS_THICKFRAME = 0x00040000;
        /// <summary>
        /// A double-click is marked handled so later handlers that skip handled events ignore it;
        /// DragMove is called only while the left button is down, since it throws otherwise.
        /// </summary>
        private void DragWindowArea(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                e.Handled = true;
                return;
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Same as DragWindowArea but without the button check, relying on this being a left-button
        /// handler.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                e.Handled = true;
                return;
            }
            else
            {
                DragMove();
            }
        }

        /// <summary>
        /// Restores when the window sits at or past the screen's top-left corner while not
        /// maximized, e.g. a drag leaving Left = -4 and Top = 0. The window then jumps back to
        /// originalBounds, and needsRestore is cleared so the condition must hold again for the
        /// next restore.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Top <= 0 && Left <= 0 && !WindowState.Equals(WindowState.Maximized))
            {
                needsRestore = true;
            }

            if (needsRestore)
            {
                // Restore the window after mouse down
                Width = originalBounds.Width;
                Height = originalBounds.Height;
                Left = originalBounds.Left;
                Top = originalBounds.Top;
                needsRestore = false;
            }
        }
#endregion

#region Launcher Updates
        public async void OnAppStartOrLoad()
        {
            bool needsUpdate = false;
            var updateInfo = await LauncherUpdater.CheckForUpdate();
            if (updateInfo != null)
            {
                // Version compares component by component as numbers, so remote 1.2.10 is newer
                // than local 1.2.9; a string that is not a valid version makes the constructor
                // throw. With updateInfo null, nothing is compared or downloaded.
                Version remoteVersion = new(updateInfo.Version);
                Version localVersion = new(ConfigFileVariables.launcherVersion);

                needsUpdate = remoteVersion > localVersion;
            }

            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // The executable is looked for two levels above the base directory, as
            // LauncherUpdater.GetAncestorDirectory computes it.
            var launchLauncherDir = LauncherUpdater.GetAncestorDirectory(baseDir, 2);
            var exePath = Path.Combine(launchLauncherDir, "Malevolent MultiLauncher.exe");

            // When that executable exists, the update is downloaded only if the remote version is
            // newer; when it is missing, any available update is downloaded whatever its version.
            if (File.Exists(exePath))
            {
                if (updateInfo != null && needsUpdate)
                {
                    await LauncherUpdater.DownloadUpdate(updateInfo.UpdateUrl);
                    needsUpdate = false;
                }
            }
            else if (!File.Exists(exePath) && updateInfo != null)
            {
                await LauncherUpdater.DownloadUpdate(updateInfo.UpdateUrl);
                needsUpdate = false;
            }

            // Ensure install folders exist
            if (!Directory.Exists(ConfigFileVariables.WoWInstallDirectory))
            {
                // Reached only after any awaited download has completed; the paths come from the
                // config loaded by InitializeConfig.
                Directory.CreateDirectory(ConfigFileVariables.WoWInstallDirectory);
            }

            if (!Directory.Exists(ConfigFileVariables.SWGInstallDirectory))
            {
                Directory.CreateDirectory(ConfigFileVariables.SWGInstallDirectory);
            }
        }
#endregion

#region UI Navigation
        /// <summary>
        /// Resets only the frame, current page and background; the button highlights and window
        /// DataContext keep whatever the last server page set.
        /// </summary>
        private void NewsPage_Click(object sender, RoutedEventArgs e)
        {
            ServerFrame.Navigate(PageHandler.NewsPageREF);
            PageHandler.SetCurrentPage(PageHandler.NewsPageREF);
            setLauncherTheme();
        }
        private void WotLKServerPage_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a new ImageBrush and BitmapImage from the embedded background
            // instead of reusing one.
            var launcherBg = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("pack://application:,,,/data/img/wotlk/WoWBG.png")),
                Stretch = Stretch.Fill
            };

            MainBorder.Background = launcherBg;

            ServerFrame.Navigate(PageHandler.WotLKPageREF);
            PageHandler.SetCurrentPage(PageHandler.WotLKPageREF);
            // setButtonText's return value goes straight to setPlayButton, so the play button is
            // refreshed every time the page is shown.
            PageHandler.WotLKPageREF.setPlayButton(PageHandler.WotLKPageREF.setButtonText());
            // The window's own bindings switch to the WotLK page's data; the SWG handler leaves
            // DataContext alone, so it stays on the WotLK data after switching.
            DataContext = PageHandler.WotLKPageREF.DataContext;
            // Red marks the active server button and black the other; SWGServerPage_Click sets the
            // reverse pair.
            WoWButton.BorderBrush     = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
            SWGButton.BorderBrush     = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
        }

        private void SWGServerPage_Click(object sender, RoutedEventArgs e)
        {
            var launcherBg = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("pack://application:,,,/data/img/swg/SWGBG.png")),
                Stretch = Stretch.Fill
            };

            MainBorder.Background = launcherBg;

            ServerFrame.Navigate(PageHandler.SWGPageREF);
            PageHandler.SetCurrentPage(PageHandler.SWGPageREF);
            PageHandler.SWGPageREF.setButtonText();
            // The patch check runs once, the first time the SWG page is opened.
            if (!updateCheck)
            {
                updateCheck = true;
                PageHandler.SWGPageREF.updateCheck();
            }
            SWGButton.BorderBrush     = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
            WoWButton.BorderBrush     = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
        }

#endregion

#region Clicks
        private void OpenDiscord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute hands the link to the shell's default handler rather than
                // starting it as a program file; any failure is shown in a message box instead of
                // propagating.
                var psi = new ProcessStartInfo
                {
                    FileName = LauncherClientVariables.discord, // a link
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to open link: " + ex.Message);
            }
        }

        private void OpenWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = LauncherClientVariables.website, // a link
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to open link: " + ex.Message);
            }
        }

        // Handler for Minimize button
        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            // Goes through OnStateChanged, which hides the window to the tray.
            this.WindowState = WindowState.Minimized;
        }

        // Handler for Maximize button
        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
        }

        // Handler for Close button
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Saves config first, then hides without closing, so the app keeps running in the
            // tray.
            ConfigManager.SaveConfig();
            this.Hide(); // Hides the window
            trayIcon.BalloonTipTitle = "VALRALIN LaunchPad";
            trayIcon.BalloonTipText = GetRandomTrayMessage();
            trayIcon.ShowBalloonTip(1500);
        }
        #endregion

        /// <summary>
        /// Called at startup and from NewsPage_Click; the server page handlers replace this brush
        /// with their own background.
        /// </summary>
        public void setLauncherTheme()
        {
            var launcherBg = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("pack://application:,,,/data/img/main/malevolentBG.png")),
                Stretch = Stretch.Fill
            };

            MainBorder.Background = launcherBg;
        }
    }

    /// <summary>
    /// Static properties initialize in textual order on first access, so each page is built once.
    /// CurrentPage can start as WotLKPageREF because that property is already set above it.
    /// Handlers reuse these instances, so page state survives navigation.
    /// </summary>
    public static class PageHandler
    {
        public static MainWindow mainREF { get; set; }
        public static HomePage HomePageREF { get; set; } = new HomePage();
        public static wotlkPage WotLKPageREF { get; set; } = new wotlkPage();
        public static SWGServerPage SWGPageREF { get; set; } = new SWGServerPage();
        public static Page CurrentPage { get; set; } = WotLKPageREF;
        public static WoWSettingsPage WoWSettingsPageREF { get; set; } = new WoWSettingsPage();
        public static SWGSettingsPage SWGSettingsPageREF { get; set; } = new SWGSettingsPage();
        public static NewsPage NewsPageREF { get; set; } = new NewsPage();
        /// <summary>
        /// A single HttpClient held for the whole run and open to any caller.
        /// </summary>
        public static readonly HttpClient httpClient = new HttpClient();

        public static void SetCurrentPage(Page page)
        {
            CurrentPage = page;
        }

        /// <summary>
        /// Update the status text on a specific page, if the page’s UI has a TextBlock named "PageStatusTextBlock".
        /// </summary>
        public static void UpdateStatusOnPage(Page page, string message)
        {
            // A null or empty message is ignored, so this cannot blank the status text.
            if (page == null || string.IsNullOrEmpty(message)) return;

            // Try to find a TextBlock named "PageStatusTextBlock" in the Page's visual tree
            var statusTextBlock = page.FindName("PageStatusTextBlock") as TextBlock;
            if (statusTextBlock != null)
            {
                statusTextBlock.Text = message;                
            }
        }

        /// <summary>
        /// Update the status text on the currently displayed page.
        /// </summary>
        public static void UpdateStatusOnCurrent(string message)
        {
            // Goes to the page last recorded by SetCurrentPage or the constructor.
            UpdateStatusOnPage(CurrentPage, message);
        }
    }
}
