using System.Threading.Tasks;
using Velopack;

namespace launcher
{
    /// <summary>
    /// Updates the launcher itself from its Velopack release feed.
    /// </summary>
    public static class LauncherUpdater
    {
        private const string FeedUrl = "https://cysatra.example/launcher";

        private static UpdateManager? manager;
        private static bool running;
        private static bool downloaded;

        /// <summary>
        /// Runs after every successful navigation. On a launcher that Velopack installed it checks
        /// the feed in the background, downloads a newer release and applies it: at once when no
        /// game download or install runs, else when the launcher exits. A call while a check runs,
        /// or after an update is downloaded, does nothing.
        /// </summary>
        public static void Start()
        {
            if (running || downloaded) return;
            // Made once, on the first navigation. A run from the build isn't installed and never
            // updates.
            manager ??= new UpdateManager(FeedUrl);
            if (!manager.IsInstalled) return;
            running = true;
            _ = Update(manager);
        }

        private static async Task Update(UpdateManager manager)
        {
            try
            {
                UpdateInfo? update = await manager.CheckForUpdatesAsync();
                if (update == null) return;
                await manager.DownloadUpdatesAsync(update);
                downloaded = true;
                // Start is called on the UI thread, and the await comes back to it, so GameBusy
                // is read there.
                if (!MainWindow.Instance.GameBusy)
                    manager.ApplyUpdatesAndRestart(update.TargetFullRelease);
                else
                    manager.WaitExitThenApplyUpdates(update.TargetFullRelease, silent: true, restart: false);
            }
            catch
            {
                // Offline or no feed: stay quiet, the next start tries again.
            }
            finally
            {
                running = false;
            }
        }
    }
}
