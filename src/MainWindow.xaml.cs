/*
 * Runs a WPF launcher window that plays a background video, stores the game executable path and a
 * clear-cache flag in the executable's appSettings, and starts the game. On load the saved flag is
 * copied into the checkbox, and the embedded video is written to a temp file and played, with a
 * gradient or fallback element used if that fails. A launch click reads the saved path and asks
 * for one if it is missing or stale. It then optionally empties cache folders, starts the process
 * and closes the window. Every setting write goes through SaveSettingToConfig, which refreshes the
 * appSettings section so later reads in the same run see the new value.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace MultiWoWLauncher
{
    public partial class MainWindow : Window
    {
        // Config keys
        private const string WowPathKey = "WowExecutablePath";
        /// <summary>
        /// Applies the saved ClearCache flag to the checkbox. Convert.ToBoolean accepts only "True"
        /// or "False" in any letter case; any other text throws FormatException, which is logged so
        /// the checkbox keeps its XAML default. A missing or empty key leaves the checkbox
        /// untouched.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            try
            {
                string clearCacheSetting = ConfigurationManager.AppSettings[ClearCacheKey];
                if (!string.IsNullOrEmpty(clearCacheSetting))
                {
                    bool isChecked = Convert.ToBoolean(clearCacheSetting);
                    ClearCacheCheckBox.IsChecked = isChecked;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading Clear Cache setting: {ex.Message}");
            }
        }

        /// <summary>
        /// Starts the background video, then reads the ClearCache flag again with the same rules as
        /// the constructor, so the saved value is applied a second time once the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadEmbeddedVideo();

            try
            {
                string clearCacheSetting = ConfigurationManager.AppSettings[ClearCacheKey];
                if (!string.IsNullOrEmpty(clearCacheSetting))
                {
                    bool isChecked = Convert.ToBoolean(clearCacheSetting);
                    ClearCacheCheckBox.IsChecked = isChecked;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading Clear Cache setting: {ex.Message}");
            }
        }

        /// <summary>
        /// The video is played from a file URI, so the manifest resource is first copied to disk.
        /// The GUID in the temp file name keeps separate launcher runs from writing to the same
        /// file.
        /// </summary>
        private void LoadEmbeddedVideo()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Manifest resource names join the default namespace, the folder path and the file
                // name with dots.
                string resourceName = "MultiWoWLauncher.Assets.bg.mp4";

                using (Stream resourceStream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (resourceStream != null)
                    {
                        // Copy the embedded video to a temporary file for playback
                        string tempFile = Path.Combine(Path.GetTempPath(), $"wow_bg_{Guid.NewGuid()}.mp4");
                        // The write stream is disposed before Source is set, so the file is
                        // complete and no longer held open for writing when playback opens it.
                        using (FileStream fileStream = new FileStream(tempFile, FileMode.Create))
                        {
                            resourceStream.CopyTo(fileStream);
                        }

                        BackgroundVideo.Source = new Uri(tempFile);

                        // Remove the temporary file when the application exits
                        Application.Current.Exit += (s, args) =>
                        {
                            try
                            {
                                // Errors while deleting are swallowed so that application shutdown
                                // is not interrupted.
                                if (File.Exists(tempFile))
                                {
                                    File.Delete(tempFile);
                                }
                            }
                            catch
                            {
                            }
                        };

                        BackgroundVideo.Play();
                    }
                    else
                    {
                        ShowFallbackBackground();
                        Console.WriteLine($"Video resource not found: {resourceName}");

                        // Listing every embedded resource name shows which name the lookup above
                        // should have used.
                        string[] resourceNames = assembly.GetManifestResourceNames();
                        Console.WriteLine("Available resources:");
                        foreach (string name in resourceNames)
                        {
                            Console.WriteLine($"  {name}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while extracting or starting the video falls back to the static
                // background instead of leaving an empty area.
                ShowFallbackBackground();
                Console.WriteLine($"Error loading embedded video: {ex.Message}");
            }
        }

        #region Video Event Handlers
        private void BackgroundVideo_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Video opened successfully, start playing
            BackgroundVideo.Play();
        }

        private void BackgroundVideo_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Reset video to beginning for seamless loop
            BackgroundVideo.Position = TimeSpan.Zero;
            BackgroundVideo.Play();
        }

        private void BackgroundVideo_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // If video fails to load, show fallback background
            ShowFallbackBackground();
            Console.WriteLine($"Media failed to load: {e.ErrorException.Message}");
        }

        /// <summary>
        /// Collapsed also removes the video from layout. If the XAML names a FallbackBackground
        /// element, that element is shown; otherwise the video's parent is painted, but only when
        /// that parent is a Panel, and nothing is painted for any other parent type.
        /// </summary>
        private void ShowFallbackBackground()
        {
            BackgroundVideo.Visibility = Visibility.Collapsed;
            if (FallbackBackground != null)
            {
                FallbackBackground.Visibility = Visibility.Visible;
            }
            else
            {
                // If no fallback rectangle exists in XAML, create gradient background
                if (BackgroundVideo.Parent is System.Windows.Controls.Panel parent)
                {
                    // Relative points (0,0) and (1,1) make the gradient run diagonally from the
                    // top-left corner to the bottom-right corner of the panel.
                    parent.Background = new LinearGradientBrush
                    {
                        StartPoint = new Point(0, 0),
                        EndPoint = new Point(1, 1),
                        GradientStops = new GradientStopCollection
                        {
                            new GradientStop(Color.FromRgb(10, 16, 33), 0.0),
                            new GradientStop(Color.FromRgb(21, 40, 66), 1.0)
                        }
                    };
                }
            }
        }
        #endregion

        #region Launch Handler
        /// <summary>
        /// The saved path is used only if it is non-empty and the file still exists; otherwise the
        /// user must pick and save a new path before anything else runs.
        /// </summary>
        private void LaunchWoW_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string wowPath = ConfigurationManager.AppSettings[WowPathKey];

                // Check if path is not set or file doesn't exist
                if (string.IsNullOrEmpty(wowPath) || !File.Exists(wowPath))
                {
                    // PromptForWowPath returns true only after the path has been saved and
                    // appSettings refreshed, so reading the key again returns the file just
                    // chosen.
                    if (PromptForWowPath())
                    {
                        // Re-read the path after user selection
                        wowPath = ConfigurationManager.AppSettings[WowPathKey];
                    }
                    else
                    {
                        return; // User cancelled, or the path could not be saved
                    }
                }

                // IsChecked is a nullable bool, so an indeterminate checkbox does not clear the
                // cache.
                if (ClearCacheCheckBox.IsChecked == true)
                {
                    // The cache is cleared before the game starts. ClearWowCache catches and
                    // reports its own errors, so a failed clear does not stop the launch.
                    ClearWowCache(wowPath);
                }

                // Launch WoW executable
                Process wowProcess = Process.Start(wowPath);
                // Process.Start can return null when no new process is started; in that case the
                // launcher stays open.
                if (wowProcess is not null)
                {
                    // The sleep blocks the UI thread for 1.5 seconds before the window closes.
                    System.Threading.Thread.Sleep(1500); // Wait for process to start
                    Close(); // Close launcher when game is launched
                }
            }
            catch (Exception ex)
            {
                // This also catches a failure from Process.Start itself, such as a path that
                // cannot be executed.
                MessageBox.Show($"Error launching World of Warcraft: {ex.Message}",
                    "Launch Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns true once a file is picked and its path saved. A failed save is reported by
        /// SaveWowPathToConfig and returns false.
        /// </summary>
        private bool PromptForWowPath()
        {
            MessageBox.Show("World of Warcraft executable path is not set. Please select your WoW.exe file.",
                "Setup Required", MessageBoxButton.OK, MessageBoxImage.Information);

            // The first filter shows only files named Wow.exe, and the second shows any .exe file.
            // CheckFileExists stops the user from confirming a path that does not exist.
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".exe",
                Filter = "World of Warcraft|Wow.exe|All Executable Files (*.exe)|*.exe",
                Title = "Select World of Warcraft Executable",
                CheckFileExists = true
            };

            // Try to set initial directory to common WoW installation locations
            string[] commonPaths = {
                @"C:\Program Files (x86)\World of Warcraft\_retail_",
                @"C:\Program Files\World of Warcraft\_retail_",
                @"D:\World of Warcraft\_retail_",
                @"C:\Games\World of Warcraft\_retail_"
            };

            // The first candidate directory that exists wins. If none exists, the dialog opens in
            // its default location.
            foreach (string path in commonPaths)
            {
                if (Directory.Exists(path))
                {
                    openFileDialog.InitialDirectory = path;
                    break;
                }
            }

            // ShowDialog returns a nullable bool; only true means the user confirmed a file.
            if (openFileDialog.ShowDialog() == true)
            {
                return SaveWowPathToConfig(openFileDialog.FileName);
            }

            return false; // User cancelled
        }
        #endregion

        #region Cache Clear Handler
        /// <summary>
        /// Writes the flag on every change. A rethrown write failure from SaveSettingToConfig ends
        /// up in this catch block.
        /// </summary>
        private void ClearCacheCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            
            try
            { 
                // An indeterminate state counts as false.
                bool isChecked = ClearCacheCheckBox.IsChecked == true;
                SaveSettingToConfig(ClearCacheKey, isChecked.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving Clear Cache setting: {ex.Message}");
            }
        }

        private const string ClearCacheKey = "ClearCache";
        private void ClearWowCache(string wowPath)
        {
            try
            {
                // Get the WoW installation directory (go up from _retail_ folder if needed)
                string wowDirectory = Path.GetDirectoryName(wowPath);
                // When the executable sits in _retail_, the code steps up to the install root,
                // because the cache paths below add _retail_ again. For example, C:\Games\World of
                // Warcraft\_retail_\Wow.exe gives C:\Games\World of Warcraft, and the candidates
                // become _retail_\Cache, Cache and _retail_\WTF\Cache under it.
                if (Path.GetFileName(wowDirectory).Equals("_retail_", StringComparison.OrdinalIgnoreCase))
                {
                    wowDirectory = Directory.GetParent(wowDirectory).FullName;
                }

                // Common cache folder locations
                string[] cacheFolders = {
                    Path.Combine(wowDirectory, "_retail_", "Cache"),
                    Path.Combine(wowDirectory, "Cache"),
                    Path.Combine(wowDirectory, "_retail_", "WTF", "Cache")
                };
                // Set only when a folder has been fully emptied. A folder that fails partway shows
                // its own warning and does not count as found.
                bool foundCache = false;
                
                foreach (string cacheFolder in cacheFolders)
                {
                    if (Directory.Exists(cacheFolder))
                    {
                        try
                        {
                            // Delete all files in cache folder
                            foreach (string file in Directory.GetFiles(cacheFolder, "*", SearchOption.AllDirectories))
                            {
                                File.Delete(file);
                            }

                            // Delete all subdirectories
                            foreach (string dir in Directory.GetDirectories(cacheFolder))
                            {
                                Directory.Delete(dir, true);
                            }

                            foundCache = true;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show($"Error clearing cache at {cacheFolder}: {ex.Message}", 
                                "Cache Clear Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }

                // One summary message is shown after all candidate folders have been processed.
                if (foundCache)
                {
                    MessageBox.Show("World of Warcraft cache cleared successfully!", 
                        "Cache Cleared", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("No cache folders found to clear.", 
                        "Cache Not Found", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error while clearing cache: {ex.Message}", 
                    "Cache Clear Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Configuration & UI Event Handlers
        /// <summary>
        /// Opens the application-level config file next to the executable, not a per-user file. The
        /// key is removed and re-added so an existing value is replaced. RefreshSection discards
        /// the cached appSettings, so ConfigurationManager.AppSettings returns the new value at
        /// once.
        /// </summary>
        private void SaveSettingToConfig(string key, string value)
        {
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(
                    ConfigurationUserLevel.None);

                if (config.AppSettings.Settings[key] != null)
                {
                    config.AppSettings.Settings.Remove(key);
                }

                config.AppSettings.Settings.Add(key, value);
                // Modified writes only the settings that changed in this Configuration object.
                config.Save(ConfigurationSaveMode.Modified);

                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception)
            {
                // Passed on, so callers report the error and do not carry on as if the save
                // worked.
                throw;
            }
        }
        /// <summary>
        /// Returns true after saving the path and showing a confirmation. On any failure it shows
        /// the error and returns false, which PromptForWowPath passes up so the launch stops.
        /// </summary>
        private bool SaveWowPathToConfig(string wowExecutablePath)
        {
            try
            {
                SaveSettingToConfig(WowPathKey, wowExecutablePath);

                MessageBox.Show($"World of Warcraft path set successfully to:\n{wowExecutablePath}",
                    "Path Saved", MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving WoW path to configuration: {ex.Message}",
                    "Configuration Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left mouse button to be down, so other buttons are ignored
            // here.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing this window is also what happens after a successful launch.
            Close();
        }
        #endregion
    }
}
