/*
 * Runs the main window of a desktop wallpaper tool. It keeps a tray icon and shows the newest .jpg
 * files from the configured pictures folder as thumbnails. Two timers drive the work: one starts
 * downloads and the other rotates the desktop background through the listed images. On Loaded, Ini
 * reads the settings, fills the option combo boxes, starts LoadThumbnail on a worker thread and
 * starts a FileSystemWatcher whose events re-run LoadThumbnail on fresh threads. LoadThumbnail
 * routes every UI change through the Dispatcher and rebuilds WallpaperImageListCollection, which
 * SwitchTimer_Tick reads. The shared isBeginDownload flag makes watcher events, update ticks,
 * window closing and the empty-folder prompt stand down while a download runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ThrumbsViewer;
using Button = System.Windows.Controls.Button;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DialogResult = System.Windows.Forms.DialogResult;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Windows.Forms.Timer;
using Window = System.Windows.Window;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace TalraTro
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Holds the single active watcher; Watcher disposes the previous one before replacing it,
        /// so after a folder change the old folder no longer raises events.
        /// </summary>
        private FileSystemWatcher watcher;
        /// <summary>
        /// Each watcher event kind has its own thread slot, so a new event aborts only the reload
        /// started by the same kind; a delete reload and a rename reload can run side by side.
        /// </summary>
        private Thread LoadThumbnailDeleT = null;
        private Thread LoadThumbnailChangedT = null;
        private Thread LoadThumbnailRenameT = null;
        /// <summary>
        /// Assigned at the end of the constructor, so it stays null until the window, its
        /// components and the tray icon have been built.
        /// </summary>
        public static MainWindow Instance = null;

        /// <summary>
        /// Newest-first list of at most MaxItem images with display name, path and tooltip; rebuilt
        /// by LoadThumbnail and read by SwitchTimer_Tick; null until a load has found at least one
        /// file.
        /// </summary>
        private List<WallpaperImageList> WallpaperImageListCollection;
        public NotifyIcon notifyIcon = null;
        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so UpdateTimer_Tick and SwitchTimer_Tick can
        /// touch controls directly without invoking.
        /// </summary>
        DispatcherTimer UpdateTimer = new DispatcherTimer();
        DispatcherTimer SwitchTimer = new DispatcherTimer();
        /// <summary>
        /// Bound as the list view's ItemsSource; worker threads change it only through
        /// Dispatcher.Invoke, and UI handlers change it directly.
        /// </summary>
        public ThrumbViewModelCollection mThrumbs = new ThrumbViewModelCollection();
        Thread downloadThread;
        /// <summary>
        /// Set to true by downloadWallpaper; while true, file events are ignored, update ticks
        /// start nothing and closing the window is refused.
        /// </summary>
        bool isBeginDownload = false;

        /// <summary>
        /// Builds the window and tray icon, then looks for a "minimize" argument; the autostart
        /// entry written in AutoStartupCheckBox_Click appends exactly that word, so a launch at
        /// logon starts hidden in the tray.
        /// </summary>
        public MainWindow(string[] args)
        {
            InitializeComponent();
            InitialTray();

            // The comparison lowercases each argument, so "Minimize" or "MINIMIZE" also hide the
            // window; other arguments are ignored.
            foreach (string arg in args)
                if (arg.ToLower() == "minimize")
                {
                    this.WindowState = WindowState.Minimized;
                    this.Visibility = Visibility.Hidden;
                }

            Instance = this;
        }

        /// <summary>
        /// Creates the tray icon with the executable's own icon, a left-click handler that toggles
        /// the window, and a context menu with a show item and an exit item.
        /// </summary>
        private void InitialTray()
        {
            notifyIcon = new NotifyIcon();
            notifyIcon.Text = "BrilaRixWallPaper";
            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            //图标显示在托盘区
            notifyIcon.Visible = true;
            notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseClick);

            //托盘菜单
            var Menu_Show = new System.Windows.Forms.MenuItem("显示");
            Menu_Show.Click += menu_Click;

            var Menu_Exit = new System.Windows.Forms.MenuItem("退出");
            Menu_Exit.Click += exit_Click;
            var Menu_List = new System.Windows.Forms.MenuItem[] { Menu_Show, Menu_Exit };
            notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(Menu_List);

            // Hooking StateChanged here makes minimizing hide the window completely, leaving only
            // the tray icon to bring it back.
            this.StateChanged += new EventHandler(SysTray_StateChanged);

        }

        /// <summary>
        /// Restores the window from the tray: it makes the window visible first, then sets the
        /// normal state and brings it to the foreground.
        /// </summary>
        private void menu_Click(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Normal;
            this.Activate();

        }
        /// <summary>
        /// Only the Minimized state is handled; maximizing or restoring leaves visibility
        /// unchanged.
        /// </summary>
        private void SysTray_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.Visibility = Visibility.Hidden;

            }
        }
        private void exit_Click(object sender, EventArgs e)
        {
            // No is passed as the default result, so the dialog's preselected answer keeps the
            // program running.
            if (MessageBox.Show("确定要关闭[BrilaRixWallPaper]吗?", "退出", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) ==
                MessageBoxResult.Yes)
            {
                // The tray icon is disposed before the process ends so it is removed from the
                // notification area at once.
                notifyIcon.Dispose();
                Environment.Exit(0);
                Application.Current.Shutdown();
            }
        }
        /// <summary>
        /// Left clicks toggle the window: a visible window is hidden, and a hidden one fades in and
        /// is shown. Right clicks are left to the WinForms context menu.
        /// </summary>
        private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (this.Visibility == Visibility.Visible)
                {
                    this.Visibility = Visibility.Hidden;
                }
                else
                {
                    FadeIn();
                    // The window is shown maximized, and a short-lived thread then queues a switch
                    // back to Normal on the dispatcher; the queued switch only runs once this
                    // handler has returned.
                    this.WindowState = WindowState.Maximized;
                    this.Visibility = Visibility.Visible;
                    //显示窗口
                    Thread t = new Thread(new ThreadStart(() =>
                    {
                        this.Dispatcher.Invoke(new Action(() => this.WindowState = WindowState.Normal));
                    }));
                    t.Start();
                    this.Activate();

                }
            }
        }

        /// <summary>
        /// Animates Opacity from 0 to 1 over one second. Each call stores its storyboard in
        /// Resources under a fresh GUID key, so repeated calls never clash on a key, and each call
        /// adds one more entry.
        /// </summary>
        private void FadeIn()
        {
            var storyboard = new Storyboard();
            this.Resources.Add(Guid.NewGuid().ToString(), storyboard);
            var db = new DoubleAnimation();
            Storyboard.SetTarget(db, this);
            Storyboard.SetTargetProperty(db, new PropertyPath("Opacity"));
            db.From = 0.0;
            db.To = 1.0;
            storyboard.Duration = new Duration(TimeSpan.FromSeconds(1));
            storyboard.Children.Add(db);
            storyboard.Begin();
        }
        /// <summary>
        /// Points the watcher at a folder and reacts to .jpg files being created, deleted or
        /// renamed. A creation is routed to OnChanged, and each handler triggers a full thumbnail
        /// reload.
        /// </summary>
        public void Watcher(string path)
        {
            // Disposing the old watcher first stops it from raising events for the previous folder
            // after the switch.
            if (watcher != null) watcher.Dispose();
            watcher = new FileSystemWatcher();

            watcher.Path = path;

            watcher.NotifyFilter = NotifyFilters.LastAccess
                                 | NotifyFilters.LastWrite
                                 | NotifyFilters.FileName
                                 | NotifyFilters.DirectoryName
                                 | NotifyFilters.CreationTime;

            // Only names ending in .jpg pass this filter, which matches the pattern LoadThumbnail
            // uses, so other files never cause a reload.
            watcher.Filter = "*.jpg";

            // Add event handlers.
            watcher.Created += OnChanged;
            watcher.Deleted += OnDeleted;
            watcher.Renamed += OnRenamed;

            // Begin watching.
            watcher.EnableRaisingEvents = true;
        }
        /// <summary>
        /// Runs on a watcher thread. It does nothing during a download, stops a still-running
        /// delete-triggered reload, and starts a new reload of the whole folder.
        /// </summary>
        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            if (IsBeginDownload) return;
            if (LoadThumbnailDeleT != null && LoadThumbnailDeleT.IsAlive)
            {
                LoadThumbnailDeleT.Abort();
            }
            LoadThumbnailDeleT = new Thread(LoadThumbnail);
            LoadThumbnailDeleT.Start();
        }
        /// <summary>
        /// Wired to the watcher's Created event; it follows the same skip, abort and restart
        /// pattern as the delete and rename handlers.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            if (IsBeginDownload) return;

            if (LoadThumbnailChangedT != null && LoadThumbnailChangedT.IsAlive)
            {
                LoadThumbnailChangedT.Abort();
            }

            LoadThumbnailChangedT = new Thread(LoadThumbnail);
            LoadThumbnailChangedT.Start();
        }
        /// <summary>
        /// A rename also means the listed path changed, so the whole list is rebuilt rather than
        /// patched.
        /// </summary>
        private void OnRenamed(object source, RenamedEventArgs e)
        {
            if (IsBeginDownload) return;
            if (LoadThumbnailRenameT != null && LoadThumbnailRenameT.IsAlive)
            {
                LoadThumbnailRenameT.Abort();
            }
            LoadThumbnailRenameT = new Thread(LoadThumbnail);
            LoadThumbnailRenameT.Start();
        }

        /// <summary>
        /// Keeps the window on top for the given number of milliseconds: a task sleeps, then its
        /// continuation clears Topmost on the UI thread. For example, 3000 keeps it on top for
        /// about three seconds.
        /// </summary>
        private void MyTopMost(int time)
        {
            Topmost = true;
            var task = new Task(() => {
                Thread.Sleep(time);
            });
            task.Start();
            task.ContinueWith(param => {
                Dispatcher.Invoke(new Action(() => {
                    Topmost = false;
                }));
            });
        }
        
        /// <summary>
        /// Exposes the same collection object as mThrumbs, which LoadThumbnail assigns to the list
        /// view.
        /// </summary>
        public ThrumbViewModelCollection Thrumbs { get { return mThrumbs; } }

        /// <summary>
        /// Runs once from Loaded, and the settings must load first because every later step reads
        /// WallpaperDownloadSettings.settings. Each combo box gets its SelectedIndex before its
        /// SelectionChanged handler is attached, so restoring the saved choice does not fire the
        /// handler and save again.
        /// </summary>
        private void Ini()
        {
            WallpaperDownloadSettings.Load();
            AutoStartupCheckBox.IsChecked = WindowsAPI.IsAutoStartup();

            // The list stays disabled until LoadThumbnail adds its first item or finds the folder
            // empty.
            WallpaperThumbnailListView.IsEnabled = false;
            WallpaperThumbnailListView.MouseDoubleClick += WallpaperThumbnailListView_MouseDoubleClick;
            // The reload thread may start before the folder check below, but LoadThumbnail creates
            // a missing folder itself, so either order ends with the folder present.
            Thread tt = new Thread(LoadThumbnail);
            tt.Start();
            if (!Directory.Exists(WallpaperDownloadSettings.settings.PicturesFolder))
            {
                Directory.CreateDirectory(WallpaperDownloadSettings.settings.PicturesFolder);
            }
            //监控一个路径下文件的变化
            Watcher(WallpaperDownloadSettings.settings.PicturesFolder);

            HyLinkWallPaperDir.Inlines.Add(WallpaperDownloadSettings.settings.PicturesFolder);
            // A relative Uri accepts a plain Windows path unchanged; HyLinkWallPaperDir_Click
            // reads it back as that same string.
            HyLinkWallPaperDir.NavigateUri = new Uri(WallpaperDownloadSettings.settings.PicturesFolder, UriKind.Relative);
            HyLinkWallPaperDir.ToolTip = HyLinkWallPaperDir.NavigateUri;
            HyLinkWallPaperDir.Click += new RoutedEventHandler(HyLinkWallPaperDir_Click);

            SaveFolderButton.Click += new RoutedEventHandler(SaveFolderButton_Click);

            //Update Interval
            List<ListItem> liUpdateInterval = new List<ListItem>();
            liUpdateInterval.Add(new ListItem("Disabled", "0"));
            liUpdateInterval.Add(new ListItem("1 minute", "60000"));
            liUpdateInterval.Add(new ListItem("5 minutes", "300000"));
            liUpdateInterval.Add(new ListItem("10 minutes", "600000"));
            liUpdateInterval.Add(new ListItem("30 minutes", "1800000"));
            liUpdateInterval.Add(new ListItem("1 hour", "3600000"));
            liUpdateInterval.Add(new ListItem("6 hours", "21600000"));
            liUpdateInterval.Add(new ListItem("12 hours", "43200000"));
            UpdateIntervalComboBox.ItemsSource = liUpdateInterval;
            UpdateIntervalComboBox.DisplayMemberPath = "Text";
            UpdateIntervalComboBox.SelectedValuePath = "Value";
            // A stored value not in the list maps to index 3, the 10-minute entry.
            UpdateIntervalComboBox.SelectedIndex = GetSelectedTimerIndex(WallpaperDownloadSettings.settings.UpdateInterval);
            UpdateIntervalComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(UpdateIntervalComboBox_SelectedIndexChanged);

            //Switch Interval
            List<ListItem> liSwitchInterval = new List<ListItem>();
            liSwitchInterval.Add(new ListItem("Disabled", "0"));
            liSwitchInterval.Add(new ListItem("1 minute", "60000"));
            liSwitchInterval.Add(new ListItem("5 minutes", "300000"));
            liSwitchInterval.Add(new ListItem("10 minutes", "600000"));
            liSwitchInterval.Add(new ListItem("30 minutes", "1800000"));
            liSwitchInterval.Add(new ListItem("1 hour", "3600000"));
            liSwitchInterval.Add(new ListItem("6 hours", "21600000"));
            liSwitchInterval.Add(new ListItem("12 hours", "43200000"));
            SwitchIntervalComboBox.ItemsSource = liSwitchInterval;
            SwitchIntervalComboBox.DisplayMemberPath = "Text";
            SwitchIntervalComboBox.SelectedValuePath = "Value";
            // The switch list uses the same values and index mapping as the update list, so both
            // go through GetSelectedTimerIndex.
            SwitchIntervalComboBox.SelectedIndex = GetSelectedTimerIndex(WallpaperDownloadSettings.settings.SwitchInterval);
            SwitchIntervalComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(SwitchIntervalComboBox_SelectedIndexChanged);

            //Maximum Item
            List<ListItem> liMaxItem = new List<ListItem>();
            liMaxItem.Add(new ListItem("10 pictures", "10"));
            liMaxItem.Add(new ListItem("25 pictures", "25"));
            liMaxItem.Add(new ListItem("50 pictures", "50"));
            liMaxItem.Add(new ListItem("100 pictures", "100"));
            LatestImageComboBox.ItemsSource = liMaxItem;
            LatestImageComboBox.DisplayMemberPath = "Text";
            LatestImageComboBox.SelectedValuePath = "Value";
            // Values are picture counts; an unknown stored count falls back to index 1, the
            // 25-picture entry.
            LatestImageComboBox.SelectedIndex = GetSelectedMaxItemIndex(WallpaperDownloadSettings.settings.MaxItem);
            LatestImageComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(LatestImageComboBox_SelectedIndexChanged);

            HyLinkUpdateNow.Click += new RoutedEventHandler(HyLinkUpdateNow_LinkClicked);

            //Style
            List<ListItem> liStyle = new List<ListItem>();
            liStyle.Add(new ListItem("Stretched", "0"));
            liStyle.Add(new ListItem("Centered", "1"));
            liStyle.Add(new ListItem("Tiled", "2"));
            DesktopBackgroundStyleComboBox.ItemsSource = liStyle;
            DesktopBackgroundStyleComboBox.DisplayMemberPath = "Text";
            DesktopBackgroundStyleComboBox.SelectedValuePath = "Value";
            // GetSelectedStyleIndex matches the stored style against the names Stretched, Centered
            // and Tiled rather than the numeric values; any other string selects index 0.
            DesktopBackgroundStyleComboBox.SelectedIndex = GetSelectedStyleIndex(WallpaperDownloadSettings.settings.WallpaperStyle);
            DesktopBackgroundStyleComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(DesktopBackgroundStyleComboBox_SelectedIndexChanged);

            //Resolution
            List<ListItem> liReso = new List<ListItem>();
            liReso.Add(new ListItem("Hd Or Normal(More)", "Normal"));
            liReso.Add(new ListItem("Hd Only(Less)", "Hd"));
            BingWallPaperResolutionComboBox.ItemsSource = liReso;
            BingWallPaperResolutionComboBox.DisplayMemberPath = "Text";
            BingWallPaperResolutionComboBox.SelectedValuePath = "Value";
            // "Normal" selects index 0; any other stored value, including an unknown one, selects
            // index 1 (Hd only).
            BingWallPaperResolutionComboBox.SelectedIndex = GetSelectedBingWallPaperResolutionIndex(WallpaperDownloadSettings.settings.BingWallPaperResolution);
            BingWallPaperResolutionComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(BingWallPaperResolutionComboBox_SelectedIndexChanged);


            AutoStartupCheckBox.IsChecked = WindowsAPI.IsAutoStartup();
            AutoStartupCheckBox.Click += new RoutedEventHandler(AutoStartupCheckBox_Click);

            // A stored "0" leaves the timer stopped; any other value is parsed as milliseconds, so
            // "300000" fires every five minutes. A non-numeric value makes int.Parse throw.
            UpdateTimer.Tick += UpdateTimer_Tick;
            if (WallpaperDownloadSettings.settings.UpdateInterval != "0")
            {
                UpdateTimer.Interval = TimeSpan.FromMilliseconds(int.Parse(WallpaperDownloadSettings.settings.UpdateInterval));
                if (!UpdateTimer.IsEnabled) UpdateTimer.Start();
            }
            else
            {
                UpdateTimer.Stop();
            }

            // Same rule as the update timer: "0" means no rotation, otherwise the value is the
            // rotation period in milliseconds.
            SwitchTimer.Tick += SwitchTimer_Tick;
            if (WallpaperDownloadSettings.settings.SwitchInterval != "0")
            {
                int intSwitchInterval = int.Parse(WallpaperDownloadSettings.settings.SwitchInterval);
                SwitchTimer.Interval = TimeSpan.FromMilliseconds(intSwitchInterval);
                if (!SwitchTimer.IsEnabled) SwitchTimer.Start();
            }
            else
            {
                SwitchTimer.Stop();
            }

            // The three source check boxes are stored in the application's Properties.Settings, a
            // separate store from WallpaperDownloadSettings.
            ChkApplyBing.IsChecked = Properties.Settings.Default.ApplyBing;
            ChkApplyBing.Click += ChkApplyBing_Click;

            ChkApplyNatGeoUS.IsChecked = Properties.Settings.Default.ApplyNatGeoUS;
            ChkApplyNatGeoUS.Click += ChkApplyNatGeoUS_Click;

            ChkApplyNetbian.IsChecked = Properties.Settings.Default.ApplyNetbian;
            ChkApplyNetbian.Click += ChkApplyNetbian_Click;

        }

        /// <summary>
        /// IsChecked is a nullable bool, so only true enables the source; false and null both
        /// disable it. The value is saved on every click.
        /// </summary>
        private void ChkApplyNetbian_Click(object sender, RoutedEventArgs e)
        {
            if (ChkApplyNetbian.IsChecked == true)
            {
                Properties.Settings.Default.ApplyNetbian = true;
            }
            else
            {
                Properties.Settings.Default.ApplyNetbian = false;
            }
            Properties.Settings.Default.Save();
        }

        private void ChkApplyNatGeoUS_Click(object sender, RoutedEventArgs e)
        {
            if (ChkApplyNatGeoUS.IsChecked == true)
            {
                Properties.Settings.Default.ApplyNatGeoUS = true;
            }
            else
            {
                Properties.Settings.Default.ApplyNatGeoUS = false;
            }
            Properties.Settings.Default.Save();
        }

        private void ChkApplyBing_Click(object sender, RoutedEventArgs e)
        {
            if (ChkApplyBing.IsChecked == true)
            {
                Properties.Settings.Default.ApplyBing = true;
            }
            else
            {
                Properties.Settings.Default.ApplyBing = false;
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Opens the selected image with the shell's default program for its file type; a failure
        /// to start it is shown to the user rather than thrown.
        /// </summary>
        private void WallpaperThumbnailListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ThrumbViewModel doubleClickedItem = WallpaperThumbnailListView.SelectedItem as ThrumbViewModel;
            if (doubleClickedItem != null)
            {
                var name = doubleClickedItem.ImageFileName;
                try
                {
                    Process.Start(name);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Opens the folder in the shell if it exists; otherwise it offers to create it, and the
        /// folder is only created, not opened.
        /// </summary>
        private void HyLinkWallPaperDir_Click(object sender, RoutedEventArgs e)
        {
            DirectoryInfo d = new DirectoryInfo(HyLinkWallPaperDir.NavigateUri.ToString());
            if (d.Exists)
            {
                Process.Start(HyLinkWallPaperDir.NavigateUri.ToString());
            }
            else
            {
                // The WPF result is cast to the WinForms enum; Yes has the value 6 in both, so the
                // comparison on the next line holds for a Yes answer.
                DialogResult resp = (DialogResult)MessageBox.Show("Path not found. Do you want to create now?",
                    "Error - BrilaRixWallPaper", MessageBoxButton.YesNo, MessageBoxImage.Hand);
                if (resp == System.Windows.Forms.DialogResult.Yes)
                {
                    d.Create();
                }
            }
        }

        /// <summary>
        /// Wraps the same field that downloadWallpaper sets and LoadThumbnail reads.
        /// </summary>
        public bool IsBeginDownload
        {
            get { return isBeginDownload; }
            set { isBeginDownload = value; }
        }

        /// <summary>
        /// Runs on its own thread and waits 30 seconds before fetching the update list. Item 0 is
        /// the newest version, item 1 the download address, and any further items are description
        /// lines joined with newlines.
        /// </summary>
        private void CheckVersionUpdate()
        {
            Thread.Sleep(30000);
            string Description = string.Empty;
            string NewVersion = string.Empty;
            string UpdateUrl = string.Empty;
            System.Collections.ArrayList UpdateInfo = Share.GetSource("https://updates.example/UpdateInfo/TalraTro");
            // Fewer than two items means no version and address to compare, so the check ends
            // silently.
            if (UpdateInfo != null && UpdateInfo.Count >= 2)
            {//2个基本元素:最新版本号+下载地址+文件更新描述
                try
                {
                    NewVersion = UpdateInfo[0].ToString().Trim();//最新版本
                    UpdateUrl = UpdateInfo[1].ToString().Trim();//下载地址
                }
                catch (Exception)
                {
                    return;
                }
                for (int i = 2; i < UpdateInfo.Count; i++)
                {
                    Description += UpdateInfo[i] + System.Environment.NewLine;
                }
                System.Diagnostics.FileVersionInfo myVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                //得到当前软件版本
                string iniVersion = myVersionInfo.FileVersion;
                Version latestVersion;
                if (Version.TryParse(NewVersion, out latestVersion) && latestVersion > new Version(iniVersion))
                {
                    // UpdateWindow is a WPF window, so it is created and shown on the UI thread
                    // through the dispatcher.
                    this.Dispatcher.Invoke(new Share.CrossDelegate(() =>
                    {
                        UpdateWindow w = new UpdateWindow(NewVersion, UpdateUrl, Description);
                        w.Topmost = true;
                        w.Show();
                    }));
                }
            }
        }

        /// <summary>
        /// Runs Ini on the UI thread first, then starts the delayed update check and a thread that
        /// loads the saved download list.
        /// </summary>
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Ini();
            Thread t = new Thread(new ThreadStart(CheckVersionUpdate));
            t.Start();
            Thread d = new Thread(() =>
            {
                if (File.Exists(Share.DownloadListPath))
                {
                    // Each line of the download list file becomes one entry in Share.DownloadList,
                    // read with the system's default encoding; a missing file leaves the list
                    // untouched.
                    using (StreamReader sr = new StreamReader(Share.DownloadListPath, System.Text.Encoding.Default))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            Share.DownloadList.Add(line);
                        }
                    }
                }
            });
            d.Start();
        }


        /// <summary>
        /// Applies the selected image using the style named by the style combo box and records it
        /// as LastImageShown, so the next rotation tick continues from the image after it. The
        /// settings are saved even when nothing is selected.
        /// </summary>
        private void SetWallPaper_OnClick(object sender, RoutedEventArgs e)
        {
            ThrumbViewModel vm = WallpaperThumbnailListView.SelectedItem as ThrumbViewModel;
            if (vm != null)
            {
                var name = vm.ImageFileName;
                WindowsAPI.SetDesktopBackground(new System.Drawing.Bitmap(name), GetWallpaperStyle(DesktopBackgroundStyleComboBox.SelectedItem.ToString()));
                WallpaperDownloadSettings.settings.LastImageShown = name;
            }
            WallpaperDownloadSettings.settings.Save();
        }

        /// <summary>
        /// Deletes the selected file and refreshes nothing itself; the list updates only when the
        /// watcher's Deleted event triggers a reload, which is skipped during a download.
        /// </summary>
        private void DeleWallPaper_OnClick(object sender, RoutedEventArgs e)
        {
            ThrumbViewModel vm = WallpaperThumbnailListView.SelectedItem as ThrumbViewModel;
            if (vm != null)
            {
                var name = vm.ImageFileName;
                try
                {
                    File.Delete(name);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

            }
        }

        /// <summary>
        /// Rebuilds the thumbnail list from disk and runs on worker threads started by Ini, the
        /// watcher, the folder button and the picture-count box. It lists the .jpg files, orders
        /// them newest first by last write time, and keeps min(MaxItem, file count). Each kept file
        /// becomes a list view item and an entry in WallpaperImageListCollection. An empty folder
        /// instead leads to an offer to download.
        /// </summary>
        public void LoadThumbnail()
        {
            WallpaperThumbnailListView.Dispatcher.Invoke(
                new Action(() => { WallpaperThumbnailListView.ItemsSource = Thrumbs; })
            );
            ArrayList outlist = new ArrayList();
            DirectoryInfo dir = new DirectoryInfo(WallpaperDownloadSettings.settings.PicturesFolder);
            if (!dir.Exists)
            {
                dir.Create();
            }

            // Clearing through the dispatcher keeps the bound collection changing only on the UI
            // thread.
            this.Dispatcher.Invoke(new Action(() => mThrumbs.Clear()));
            string[] wallpaperCollection = Directory.GetFiles(WallpaperDownloadSettings.settings.PicturesFolder, "*.jpg");
            // The rotation list is emptied even when no files are found, so SwitchTimer_Tick then
            // has nothing to apply.
            if (WallpaperImageListCollection != null)
            {
                WallpaperImageListCollection.Clear();
            }

            if (wallpaperCollection.Length > 0)
            {
                outlist.AddRange("A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z".Split(','));
                int maxItem = int.Parse(WallpaperDownloadSettings.settings.MaxItem);
                // With MaxItem "25", a folder of 8 files shows 8 and a folder of 40 shows the 25
                // newest.
                maxItem = maxItem < wallpaperCollection.Length ? maxItem : wallpaperCollection.Length;

                StatusLabel.Dispatcher.Invoke(new Action(() => { StatusLabel.Text = "Loading " + maxItem.ToString() + " of " + wallpaperCollection.Length.ToString() + " wallpaper(s) ..."; }));

                WallpaperImageListCollection = new List<WallpaperImageList>();
                // Sorting ascending and then reversing leaves index 0 as the most recently written
                // file, which SwitchTimer_Tick uses as its starting image.
                Array.Sort(wallpaperCollection, new FileComparer(FileComparer.CompareBy.LastWriteTime));
                Array.Reverse(wallpaperCollection);
                for (int i = 0; i < maxItem; i++)
                {
                    // DirectoryInfo is built on a file path here and used only for its FullName
                    // and Name.
                    dir = new DirectoryInfo(wallpaperCollection[i]);
                    FileInfo fInfo = new FileInfo(dir.FullName);
                    string strName = string.Empty;
                    ThrumbViewModel t = new ThrumbViewModel
                    {
                        ImageFileName = dir.FullName,
                        ThrumbHeight = 100
                    };
                    // The 50 ms pause between items makes the thumbnails appear one after another
                    // instead of in one burst.
                    Thread.Sleep(50);
                    this.Dispatcher.Invoke(new Action(() => { mThrumbs.Add(t); WallpaperThumbnailListView.IsEnabled =true; }));

                    // Only the text before the first dot is kept, so "a.b.jpg" gives "a".
                    string baseName = dir.Name.Split('.')[0];
                    for (int j = 0; j < baseName.Length; j++)
                    {
                        string preStr = baseName[j].ToString();
                        // A space goes before each capital letter except the first character, so
                        // "MountainLake" becomes "Mountain Lake"; other characters are copied
                        // unchanged.
                        strName += outlist.Contains(preStr) ? (j > 0 ? " " + preStr : preStr) : preStr;
                    }
                    // The tooltip shows the file name, its last write date and its size in whole
                    // KB, using integer division, so 2,560,000 bytes shows as 2500 KB.
                    string toolT = fInfo.Name + Environment.NewLine + fInfo.LastWriteTime.ToString("yyyy-MM-dd") + Environment.NewLine + (fInfo.Length / 1024).ToString() + " KB";

                    WallpaperImageListCollection.Add(new WallpaperImageList { Name = strName, Path = dir.FullName, Tooltip = toolT });
                }
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => { WallpaperThumbnailListView.IsEnabled = true; }));
                // After the two-second wait the flag is checked again, so a download started in
                // the meantime suppresses the prompt.
                Thread.Sleep(2000);
                if (!isBeginDownload)
                {
                    // BeginInvoke queues the dialog without blocking this worker thread while the
                    // message box is open.
                    this.Dispatcher.BeginInvoke(new dialogUpdateNowDelegate(dialogUpdateNow));
                }
            }
        }
        delegate void dialogUpdateNowDelegate();

        /// <summary>
        /// Runs on the UI thread; a Yes answer starts a download directly.
        /// </summary>
        private void dialogUpdateNow()
        {
            var result = MessageBox.Show("You do not have any wallpaper. Do you want to download now?",
                "Question - BrilaRixWallPaper",
                MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                downloadWallpaper();
            }
        }

        /// <summary>
        /// Maps a stored interval in milliseconds to its combo box index. For example, "3600000"
        /// gives 5; any value not listed gives 3.
        /// </summary>
        private int GetSelectedTimerIndex(string selectedValue)
        {
            int selected = 3;
            switch (selectedValue)
            {
                case "0":
                    selected = 0;
                    break;
                case "60000":
                    selected = 1;
                    break;
                case "300000":
                    selected = 2;
                    break;
                case "600000":
                    selected = 3;
                    break;
                case "1800000":
                    selected = 4;
                    break;
                case "3600000":
                    selected = 5;
                    break;
                case "21600000":
                    selected = 6;
                    break;
                case "43200000":
                    selected = 7;
                    break;
            }

            return selected;
        }

        /// <summary>
        /// Maps a stored picture count to its index; "50" gives 2, and an unknown count gives 1.
        /// </summary>
        private int GetSelectedMaxItemIndex(string selectedValue)
        {
            int selected = 1;
            switch (selectedValue)
            {
                case "10":
                    selected = 0;
                    break;
                case "25":
                    selected = 1;
                    break;
                case "50":
                    selected = 2;
                    break;
                case "100":
                    selected = 3;
                    break;
            }

            return selected;
        }

        /// <summary>
        /// Maps a style name to its index; unknown names, including numeric strings, give 0.
        /// </summary>
        private int GetSelectedStyleIndex(string selectedValue)
        {
            int selected = 0;
            switch (selectedValue)
            {
                case "Stretched":
                    selected = 0;
                    break;
                case "Centered":
                    selected = 1;
                    break;
                case "Tiled":
                    selected = 2;
                    break;
            }

            return selected;
        }
        /// <summary>
        /// Turns a style name into the enum passed to SetDesktopBackground; any name other than
        /// Centered or Tiled yields Stretched.
        /// </summary>
        public DesktopBackgroundStyle GetWallpaperStyle(string wallpaperStyle)
        {
            var retVal = DesktopBackgroundStyle.Stretched;

            switch (wallpaperStyle)
            {
                case "Stretched":
                    retVal = DesktopBackgroundStyle.Stretched;
                    break;
                case "Centered":
                    retVal = DesktopBackgroundStyle.Centered;
                    break;
                case "Tiled":
                    retVal = DesktopBackgroundStyle.Tiled;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Maps the stored resolution to its index; anything other than "Normal" gives 1.
        /// </summary>
        private int GetSelectedBingWallPaperResolutionIndex(string selectedValue)
        {
            int selected = 1;
            switch (selectedValue)
            {
                case "Normal":
                    selected = 0;
                    break;
                case "Hd":
                    selected = 1;
                    break;
            }

            return selected;
        }

        /// <summary>
        /// Lets the user pick a new pictures folder, starting the dialog at the current one. On OK
        /// it saves the path, updates the link, re-targets the watcher, then clears and reloads the
        /// list on a new thread. Cancelling changes nothing.
        /// </summary>
        private void SaveFolderButton_Click(object sender, EventArgs e)
        {
            var folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog1.SelectedPath = WallpaperDownloadSettings.settings.PicturesFolder;
            DialogResult result = folderBrowserDialog1.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                WallpaperDownloadSettings.settings.PicturesFolder = folderBrowserDialog1.SelectedPath;
                WallpaperDownloadSettings.settings.Save();

                HyLinkWallPaperDir.Inlines.Clear();
                HyLinkWallPaperDir.Inlines.Add(folderBrowserDialog1.SelectedPath);
                HyLinkWallPaperDir.NavigateUri = new Uri(folderBrowserDialog1.SelectedPath, UriKind.Relative);
                HyLinkWallPaperDir.ToolTip = HyLinkWallPaperDir.NavigateUri;
                Watcher(WallpaperDownloadSettings.settings.PicturesFolder);
                // The list is disabled until LoadThumbnail adds the first image from the new
                // folder or finds it empty.
                WallpaperThumbnailListView.IsEnabled = false;
                mThrumbs.Clear();
                new Thread(new ThreadStart(LoadThumbnail)).Start();
            }
        }
        private void HyLinkUpdateNow_LinkClicked(object sender, EventArgs e)
        {
            downloadWallpaper();
        }

        /// <summary>
        /// Saves the chosen update interval and applies it at once: "0" stops the timer, and any
        /// other value becomes the period, so "3600000" means hourly. The interval is set before a
        /// stopped timer is started.
        /// </summary>
        private void UpdateIntervalComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedValue = UpdateIntervalComboBox.SelectedValue.ToString();
            int selectedValueAsInt = int.Parse(selectedValue);

            WallpaperDownloadSettings.settings.UpdateInterval = UpdateIntervalComboBox.SelectedValue.ToString();
            WallpaperDownloadSettings.settings.Save();

            if (selectedValueAsInt != 0)
            {
                UpdateTimer.Interval = TimeSpan.FromMilliseconds(selectedValueAsInt);
                if (!UpdateTimer.IsEnabled) UpdateTimer.Start();
            }
            else
            {
                UpdateTimer.Stop();
            }
            settingsTab.Focus();
        }

        /// <summary>
        /// Saves the chosen rotation period and starts or stops SwitchTimer to match; "0" stops
        /// rotation.
        /// </summary>
        private void SwitchIntervalComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedValueAsInt = int.Parse(SwitchIntervalComboBox.SelectedValue.ToString());

            WallpaperDownloadSettings.settings.SwitchInterval = selectedValueAsInt.ToString();
            WallpaperDownloadSettings.settings.Save();

            if (selectedValueAsInt != 0)
            {
                if (!SwitchTimer.IsEnabled) SwitchTimer.Start();
                SwitchTimer.Interval = TimeSpan.FromMilliseconds(selectedValueAsInt);
            }
            else
            {
                SwitchTimer.Stop();
            }

            settingsTab.Focus();
        }

        /// <summary>
        /// Changing the picture count saves it and rebuilds the list on a worker thread so the new
        /// limit takes effect immediately.
        /// </summary>
        private void LatestImageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            WallpaperDownloadSettings.settings.MaxItem = LatestImageComboBox.SelectedValue.ToString();
            WallpaperDownloadSettings.settings.Save();
            settingsTab.Focus();
            WallpaperThumbnailListView.IsEnabled = false;
            new Thread(new ThreadStart(LoadThumbnail)).Start();
        }

        private void DesktopBackgroundStyleComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The style is stored as the selected item's string, which GetSelectedStyleIndex
            // matches by name on the next start.
            WallpaperDownloadSettings.settings.WallpaperStyle = DesktopBackgroundStyleComboBox.SelectedItem.ToString();
            WallpaperDownloadSettings.settings.Save();
            settingsTab.Focus();
        }

        private void BingWallPaperResolutionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            WallpaperDownloadSettings.settings.BingWallPaperResolution = BingWallPaperResolutionComboBox.SelectedValue.ToString();
            WallpaperDownloadSettings.settings.Save();
            settingsTab.Focus();
        }
        /// <summary>
        /// Adds or removes the logon startup entry; the entry runs the executable with " minimize"
        /// so the constructor starts it hidden in the tray.
        /// </summary>
        private void AutoStartupCheckBox_Click(object sender, EventArgs e)
        {
            if (AutoStartupCheckBox.IsChecked == true)
            {
                WindowsAPI.AddStartupItem("TalraTro", System.Reflection.Assembly.GetEntryAssembly().Location + " minimize");
            }
            else
            {
                WindowsAPI.RemoveStartupItem("TalraTro");
            }
        }

        /// <summary>
        /// Must run on the UI thread because it changes controls directly; its callers are a timer
        /// tick, a link click and the empty-folder dialog. The flag is set before the thread
        /// starts, so watcher events raised by newly written files do not trigger reloads during
        /// the download.
        /// </summary>
        private void downloadWallpaper()
        {
            isBeginDownload = true;
            WallpaperThumbnailListView.IsEnabled = false;
            settingsTab.IsEnabled = false;
            StatusLabel.Text = "Searching for new wallpaper ...";
            // Downloader.DownloadWallpaper runs on its own thread, leaving the window responsive
            // while the list and settings are disabled.
            downloadThread = new Thread(new ThreadStart(Downloader.DownloadWallpaper));
            downloadThread.Start();
        }

        /// <summary>
        /// If no download is running, the timer is stopped and a download is started, and any
        /// exception from starting it is swallowed. The timer is started again on every tick, so a
        /// tick during a download only waits for the next period.
        /// </summary>
        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            if (!IsBeginDownload)
            {
                UpdateTimer.Stop();
                try
                {
                    downloadWallpaper();
                }
                catch (System.Exception)
                {
                }
            }
            UpdateTimer.Start();
        }

        /// <summary>
        /// Applies the next image in WallpaperImageListCollection. With no LastImageShown it uses
        /// entry 0, the newest. Otherwise it finds the last shown path and takes the entry after
        /// it; if the path is not found it starts again at entry 0.
        /// </summary>
        private void SwitchTimer_Tick(object sender, EventArgs e)
        {
            string s = String.Empty;
            if (WallpaperImageListCollection != null && WallpaperImageListCollection.Count > 0)
            {
                if (WallpaperDownloadSettings.settings.LastImageShown == null || WallpaperDownloadSettings.settings.LastImageShown.Length == 0)
                {
                    s = WallpaperImageListCollection[0].Path;
                }
                else
                {
                    bool fileExists = false;
                    int i = 0;
                    // The search stops one short of the end, so a last-shown final entry is not
                    // found and rotation wraps to 0. With [A, B, C], last B gives C and last C
                    // gives A.
                    for (i = 0; i < WallpaperImageListCollection.Count - 1; i++)
                    {
                        if (WallpaperDownloadSettings.settings.LastImageShown == WallpaperImageListCollection[i].Path)
                        {
                            fileExists = true;
                            break;
                        }
                    }
                    if (fileExists)
                    {
                        i++;
                    }
                    else
                    {
                        i = 0;
                    }
                    s = WallpaperImageListCollection[i].Path;
                }

                // The chosen image is applied with the current style and saved as LastImageShown,
                // so the next tick and a restart continue from it.
                WindowsAPI.SetDesktopBackground(new System.Drawing.Bitmap(s), GetWallpaperStyle(DesktopBackgroundStyleComboBox.SelectedItem.ToString()));
                WallpaperDownloadSettings.settings.LastImageShown = s;
                WallpaperDownloadSettings.settings.Save();
            }
        }

        /// <summary>
        /// 关闭前
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // During a download, closing is cancelled without asking; otherwise the user confirms,
            // and answering No keeps the window open.
            if (isBeginDownload)
            {
                e.Cancel = true;
            }
            else
            {
                MessageBoxResult result;
                result = MessageBox.Show(
                    "是否要退出[TalraTro]?",
                    "Question - TalraTro", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }


        /// <summary>
        /// Opens the link's target with the shell's default handler; unlike the other link
        /// handlers, a failure here is not caught.
        /// </summary>
        private void HyLinkBlog_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(HyLinkBlog.NavigateUri.ToString());
        }
        /// <summary>
        /// Opens the link's address with the shell and shows any error in a message box instead of
        /// letting it escape the handler.
        /// </summary>
        private void BingLink_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(BingLink.NavigateUri.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as the previous link: open with the shell, and report failures in a message
        /// box.
        /// </summary>
        private void NatGeoUSLink_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(NatGeoUSLink.NavigateUri.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same pattern again for the third source link: shell open, with errors shown to the user.
        /// </summary>
        private void NetbianLink_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(NetbianLink.NavigateUri.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
