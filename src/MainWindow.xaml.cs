/*
 * Hosts the hub web page in a WebView2 control and connects it to native launcher work. Once the
 * control is ready, saved cookies are restored and the hub is opened. Messages from pages on the
 * hub's origin are looked up in the actions table and run folder picking, game launch, download,
 * pause or resume. A download the page starts is saved as game.zip in the chosen folder, its
 * progress is pushed to the page's store through the helper, and on completion the installer
 * unpacks it off the UI thread. Discord sign-in opens the system browser and waits on a loopback
 * port for a callback, then has the embedded page claim the ticket; closing the window waits until
 * cookies are written.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;



namespace launcher
{
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// Token source of the sign-in attempt in progress, or null; starting a new attempt or
        /// cancelling replaces it, which stops the earlier listener through its registered Stop.
        /// </summary>
        private CancellationTokenSource? discordLoginCancel;

        public FileSystemWatcher watcher;
        /// <summary>
        /// The WebView2 download in progress; set when a download starts and cleared when it is
        /// interrupted or completes, so the pause, resume and progress handlers do nothing while it
        /// is null.
        /// </summary>
        private CoreWebView2DownloadOperation downloadOperation;

        /// <summary>
        /// Set by the constructor and returned by Instance, so the most recently constructed window
        /// is the one Instance gives.
        /// </summary>
        private static MainWindow _frmMain;

        /// <summary>
        /// Origin of the hub, also when APP_URL points at a preview build.
        /// </summary>
        private string AppOrigin =>
            new Uri(APP_URL).GetLeftPart(UriPartial.Authority);

        /// <summary>
        /// Begins one Discord sign-in: any earlier attempt is cancelled, a listener is bound to a
        /// free loopback port, and the browser is sent to the hub's Discord route with that port
        /// and a fresh random state so the callback can reach this process.
        /// </summary>
        public void StartDiscordLogin()
        {
            CancelDiscordLogin();

            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint on the
            // next lines.
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            // 16 random bytes become 32 upper-case hex characters; the callback is accepted only
            // when it echoes this exact value.
            string state = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

            // The attempt gives up after ten minutes even if the browser never calls back, since
            // cancelling stops the listener.
            var cancel = new CancellationTokenSource(TimeSpan.FromMinutes(10));
            discordLoginCancel = cancel;
            // The wait runs on a pool thread and is not awaited, so the browser opens at once.
            _ = Task.Run(() => WaitForDiscordCallback(listener, state, cancel.Token));

            // UseShellExecute hands the URL to the user's default browser instead of treating it
            // as a program to run.
            Process.Start(new ProcessStartInfo($"{AppOrigin}/api/auth/hub/discord?port={port}&state={state}")
                { UseShellExecute = true });
        }

        /// <summary>
        /// Cancelling fires the registration in WaitForDiscordCallback that stops its listener;
        /// with no attempt running this does nothing.
        /// </summary>
        public void CancelDiscordLogin()
        {
            discordLoginCancel?.Cancel();
            discordLoginCancel = null;
        }

        /// <summary>
        /// Accepts loopback connections one at a time, reading only the request line of each, until
        /// one carries /callback with the matching state and a non-empty ticket; it then answers
        /// with a success page, hands the ticket to the embedded page on the UI thread and ends.
        /// </summary>
        private async Task WaitForDiscordCallback(TcpListener listener, string state, CancellationToken cancel)
        {
            try
            {
                // Stopping the listener on cancel makes a pending accept fail, and the outer catch
                // treats that failure as expected.
                using var stop = cancel.Register(listener.Stop);
                while (!cancel.IsCancellationRequested)
                {
                    using var client = await listener.AcceptTcpClientAsync(cancel);
                    using var stream = client.GetStream();
                    // The async read ignores ReadTimeout, so a linked token gives up after that
                    // time: a client that connects but sends nothing, such as a browser's spare
                    // connection, cannot hold the loop for more than five seconds.
                    stream.ReadTimeout = 5_000;
                    using var reader = new StreamReader(stream, Encoding.ASCII, false, 8192, leaveOpen: true);
                    using var readTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancel);
                    readTimeout.CancelAfter(stream.ReadTimeout);

                    string? line;
                    try
                    {
                        // Only the first line, such as "GET /callback?state=..&ticket=..
                        // HTTP/1.1", is read; headers and body are ignored.
                        line = await reader.ReadLineAsync(readTimeout.Token);
                    }
                    catch (OperationCanceledException) when (!cancel.IsCancellationRequested)
                    {
                        // A timeout of this one connection is swallowed here, while cancellation
                        // of the whole attempt still reaches the outer catch.
                        line = null;
                    }
                    // A client that sent no line in time, or closed without one, gets no answer:
                    // writing to a closed connection would fail and end the wait.
                    if (line == null) continue;
                    // Example: "GET /callback?state=AB&ticket=xyz HTTP/1.1" splits into three
                    // parts and the target is "/callback?state=AB&ticket=xyz"; a line with no
                    // space gives an empty target and the 404 page.
                    string[] requestLine = line.Split(' ');
                    string target = requestLine.Length >= 2 ? requestLine[1] : "";
                    string ticket = "";
                    bool ours = false;
                    if (target.StartsWith("/callback?", StringComparison.Ordinal))
                    {
                        // The query after "/callback?" is parsed; a missing ticket becomes empty,
                        // which makes the request not ours.
                        var q = HttpUtility.ParseQueryString(target["/callback?".Length..]);
                        ticket = q["ticket"] ?? "";
                        // The comparison is exact and case-sensitive, so the state must come back
                        // in the same upper-case hex it was sent in.
                        ours = q["state"] == state && ticket.Length > 0;
                    }

                    // Each request that sent a line gets a page, 200 for the matched callback and
                    // 404 otherwise; the stream and client are disposed at the end of the
                    // iteration.
                    await Respond(stream, ours
                        ? "<h1>You're signed in</h1><p>You can close this tab and go back to the CysaTra Hub.</p>"
                        : "<h1>Nothing to do here</h1><p>Start the sign-in again from the CysaTra Hub.</p>", ours);
                    // An unmatched request, such as a second request from the same browser tab,
                    // leaves the loop waiting for the next connection.
                    if (!ours) continue;

                    // Same origin as the hub, so navigating there keeps the
                    // original page — and the launcher JS bridge — alive.
                    await Dispatcher.InvokeAsync(() =>
                    {
                        // The ticket is escaped so characters like & or + in it cannot change the
                        // claim query.
                        webView.CoreWebView2.Navigate(AppOrigin + "/api/auth/hub/claim?ticket=" + Uri.EscapeDataString(ticket));
                        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
                        Activate();
                    });
                    // Only a matched callback ends the loop this way; the finally then stops the
                    // listener.
                    return;
                }
            }
            catch (Exception ex) when (ex is OperationCanceledException or SocketException or ObjectDisposedException or IOException)
            {
                // cancelled, timed out, or the listener was stopped — expected.
            }
            finally
            {
                // Frees the port on every exit path, including success.
                listener.Stop();
            }
        }

        /// <summary>
        /// Writes a complete HTTP/1.1 response with Connection: close, so the browser shows the
        /// page and does not expect to reuse the connection the loop is about to drop.
        /// </summary>
        private static async Task Respond(NetworkStream stream, string bodyHtml, bool ok)
        {
            string page = "<!doctype html><meta charset=\"utf-8\"><title>CysaTra Hub</title>" +
                "<body style=\"margin:0;display:grid;place-items:center;min-height:100vh;background:#06090d;color:#eef2f7;font-family:Segoe UI,system-ui,sans-serif;text-align:center\">" +
                "<div>" + bodyHtml + "</div></body>";
            byte[] body = Encoding.UTF8.GetBytes(page);
            // Content-Length is the byte count of the UTF-8 body, which is why the page is encoded
            // before the header is built.
            string head = $"HTTP/1.1 {(ok ? "200 OK" : "404 Not Found")}\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {body.Length}\r\nCache-Control: no-store\r\nConnection: close\r\n\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
            await stream.WriteAsync(body);
            await stream.FlushAsync();
        }

        /// <summary>
        /// True while a game download or install is running.
        /// </summary>
        public bool GameBusy => downloadOperation != null || installingGame;

        public static MainWindow Instance => _frmMain;

        /// <summary>
        /// The page the launcher embeds. Only overridden to let testers point the
        /// app at a preview build without rebuilding: pass --hub-url=... when
        /// launching, or set TD_HUB_URL once under your user environment
        /// variables and forget about it. Ordinary users never see either, so
        /// the packaged app is always hard-coded to production below.
        /// </summary>
        private static string ResolveAppUrl(string fallback)
        {
            // The first --hub-url= argument holding an absolute URL wins; a malformed one is
            // skipped and the search goes on. arg[10..] drops the ten characters of "--hub-url=".
            foreach (string arg in Environment.GetCommandLineArgs())
                if (arg.StartsWith("--hub-url=", StringComparison.OrdinalIgnoreCase) &&
                    Uri.IsWellFormedUriString(arg[10..], UriKind.Absolute))
                    return arg[10..];
            // Without a usable argument, the environment variable is tried next, then the
            // fallback.
            string? env = Environment.GetEnvironmentVariable("TD_HUB_URL");
            return !string.IsNullOrWhiteSpace(env) && Uri.IsWellFormedUriString(env, UriKind.Absolute)
                ? env : fallback;
        }

        public bool DEBUG_MODE = true;
        public string DOWNLOAD_URL = "http://localhost:3001/test.zip";
        public string MANIFEST_URL = "/manifest.json";

        public Helper helper;
        public string destinationFilePath = "";
        /// <summary>
        /// Name of the page's store that every UpdatePinia call in this window writes to.
        /// </summary>
        public string DOWNLOAD_STORE = "downloadStore";

        /// <summary>
        /// Turns true on the first completed navigation, so the loading text is swapped for the
        /// page and the favicon is loaded once.
        /// </summary>
        private bool firstLoad = false;
        /// <summary>
        /// True from the start of unpacking until the finally in DownloadOperation_StateChanged;
        /// read by GameBusy.
        /// </summary>
        private bool installingGame = false;
        /// <summary>
        /// Resolved once, when the window is constructed; AppOrigin derives from it on each use.
        /// </summary>
        public string APP_URL = ResolveAppUrl("https://cysatra.example/hub/home");
        /// <summary>
        /// Empty until a folder is chosen in FileDialog; the download target and the game path are
        /// combined with it as it stands.
        /// </summary>
        public string INSTALL_PATH = "";
        public string DATA_FOLDER = "";

        /// <summary>
        /// Maps message strings from the page to native methods; "downloadWeb" and "download" both
        /// run DownloadWeb.
        /// </summary>
        public Dictionary<string, Action> actions;
        public MainWindow()
        {
            InitializeComponent();
            _frmMain = this;
            // Must be set before Window_Loaded, which gives this folder to the WebView2
            // environment.
            DATA_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CysaTraLauncherData");

            // Builds the helper and the actions table before any page message can arrive, since
            // the message handler is attached only once WebView2 initializes.
            SetupNativeHandlers();

        }

        private void SetupNativeHandlers()
        {
            helper = new Helper(webView);
            actions = new Dictionary<string, Action>
            {
                { "file", () => FileDialog() },
                { "launch", () => LaunchGame() },
                { "downloadWeb", () => DownloadWeb() },
                { "download", () => DownloadWeb() },
                { "pause", () => Pause() },
                { "resume", () => Resume() }
            };
        }



        /// <summary>
        /// Creating the environment and passing it to EnsureCoreWebView2Async raises
        /// CoreWebView2InitializationCompleted, where the rest of the setup happens.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetTitle(Title.ToUpper());
            // Set user data folder for cookies and stuff
            // Gives WebView2 a fixed user data folder, so its profile lives in the same folder as
            // cookies.json.
            var env = await CoreWebView2Environment.CreateAsync(null, DATA_FOLDER);


            // webView.CoreWebView2 can be used only after this completes.
            await webView.EnsureCoreWebView2Async(env);
        }

        /// <summary>
        /// Configures the browser, attaches the message, download and navigation handlers and the
        /// "native" host object, then restores cookies before navigating.
        /// </summary>
        private async void webView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // To stop right click contents menu (back/forward etc ... )
            webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
            webView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
            webView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
            // This string replaces the default user agent for requests from the control.
            webView.CoreWebView2.Settings.UserAgent = "cysatra-hub-edge";

            webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
            webView.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;
            webView.NavigationCompleted += WebView_NavigationCompleted;
            // Exposes a Native instance to page script under the name "native".
            webView.CoreWebView2.AddHostObjectToScript("native", new Native());

            // Awaited before Navigate so the first load of the hub already sends the saved session
            // cookies.
            await LoadCookiesAsync(DATA_FOLDER + "\\cookies.json");
            // Navigate to the page.
            webView.CoreWebView2.Navigate(APP_URL);
        }
        /// <summary>
        /// Takes over any download the page starts: the page's store is reset to a downloading
        /// state, the target becomes game.zip in INSTALL_PATH and the operation's events are wired.
        /// </summary>
        private async void CoreWebView2_DownloadStarting(object? sender, CoreWebView2DownloadStartingEventArgs e)
        {
            // Handled suppresses WebView2's own download UI.
            e.Handled = true;

            // Tell the hub page a download is running so it can show its own
            // progress screen.
            helper.UpdatePinia(DOWNLOAD_STORE, new JObject
            {
                ["downloading"] = true,
                ["downloadProcess"] = true,
                ["downloadPercent"] = 0,
                ["downloadStatus"] = "",
            });

            // A fresh file on every attempt.
            string zipPath = Path.Combine(INSTALL_PATH, "game.zip");
            try
            {
                if (File.Exists(zipPath))
                    File.Delete(zipPath);
            }
            catch { /* file in use — WebView2 overwrites it */ }

            e.ResultFilePath = zipPath;

            // Kept in the field so pause, resume and the progress handlers reach this operation.
            downloadOperation = e.DownloadOperation;
            downloadOperation.BytesReceivedChanged += DownloadOperation_BytesReceivedChanged;
            downloadOperation.EstimatedEndTimeChanged += DownloadOperation_EstimatedEndTimeChanged;
            downloadOperation.StateChanged += DownloadOperation_StateChanged;
        }

        /// <summary>
        /// Runs on each state change; only Interrupted and Completed act, and both clear
        /// downloadOperation so later events and GameBusy see no download.
        /// </summary>
        private async void DownloadOperation_StateChanged(object? sender, object e)
        {
            // A local copy, because the field is cleared below while the operation is still read.
            var op = downloadOperation;
            if (op is null) return;

            if (op.State == CoreWebView2DownloadState.Interrupted)
            {
                helper.UpdatePinia(DOWNLOAD_STORE, new JObject
                {
                    ["downloading"] = false,
                    ["downloadProcess"] = false,
                    ["installing"] = false,
                    ["downloadStatus"] = $"The download stopped ({op.InterruptReason}). Press Install to try again.",
                });
                downloadOperation = null;
                return;
            }

            if (op.State != CoreWebView2DownloadState.Completed) return;

            // The zip path and INSTALL_PATH are captured before the await, so choosing another
            // folder during the install does not redirect it.
            string zipPath = op.ResultFilePath;
            string installDir = INSTALL_PATH;
            downloadOperation = null;

            // Keeps GameBusy true from the moment the download field is cleared until the install
            // ends.
            installingGame = true;
            // Page shows an "installing" swap so the bar isn't frozen at 100%.
            helper.UpdatePinia(DOWNLOAD_STORE, new JObject
            {
                ["downloading"] = false,
                ["installing"] = true,
                ["installPercent"] = 0,
                ["downloadStatus"] = "",
            });

            // Progress captures the UI synchronization context when it is created, so reports from
            // the installer thread reach the helper on the UI thread.
            var progress = new Progress<int>(pct =>
                helper.UpdatePinia(DOWNLOAD_STORE, new JObject { ["installPercent"] = pct }));

            try
            {
                // Unpacking runs on a pool thread; the version string it returns is sent to the
                // page.
                string version = await Task.Run(() => GameInstaller.Install(zipPath, installDir, progress));

                helper.UpdatePinia(DOWNLOAD_STORE, new JObject
                {
                    ["installing"] = false,
                    ["verifying"] = false,
                    ["downloadProcess"] = false,
                    ["gameInstalled"] = true,
                    ["updateAvailable"] = false,
                    ["installedVersion"] = version,
                    ["installPercent"] = 100,
                    ["downloadStatus"] = "",
                });
            }
            catch (Exception ex)
            {
                // On failure the version on disk is read again; an empty string counts as no
                // installed game.
                string installed = GameInstaller.InstalledVersion(installDir);
                helper.UpdatePinia(DOWNLOAD_STORE, new JObject
                {
                    ["installing"] = false,
                    ["verifying"] = false,
                    ["downloadProcess"] = false,
                    ["gameInstalled"] = installed != "",
                    ["installedVersion"] = installed,
                    // The exception message is already player-written.
                    ["downloadStatus"] = ex is GameInstaller.InstallException
                        ? ex.Message
                        : "Install failed: " + ex.Message,
                });
            }
            finally
            {
                // Cleared in every outcome so GameBusy can become false.
                installingGame = false;
                // Remove the zip whether or not the install went through.
                try
                {
                    if (File.Exists(zipPath))
                        File.Delete(zipPath);
                }
                catch { /* file in use — leave it */ }
            }
        }

        /// <summary>
        /// Sends the remaining time as text; for example 1 hour 5 minutes 30 seconds left gives "1
        /// hours 5 minutes 30 seconds ".
        /// </summary>
        private async void DownloadOperation_EstimatedEndTimeChanged(object? sender, object e)
        {
            if (downloadOperation == null) return;

            DateTime estimatedEndTime = downloadOperation.EstimatedEndTime;
            DateTime currentTime = DateTime.Now;
            string remainingTime;
            if (estimatedEndTime > currentTime)
            {
                TimeSpan timeRemaining = estimatedEndTime - currentTime;
                // Hours are the total hours, so a 1 day 2 hour estimate shows as "26 hours". An end
                // time already past sends nothing.
                int hours = (int)timeRemaining.TotalHours;
                int minutes = timeRemaining.Minutes;
                int seconds = timeRemaining.Seconds;
                remainingTime = $"{hours} hours {minutes} minutes {seconds} seconds ";
                helper.UpdatePinia(DOWNLOAD_STORE, new JObject { ["eta"] = remainingTime });
            }
        }

        /// <summary>
        /// Sends the truncated percentage on each byte update; when the total size is unknown
        /// nothing is sent.
        /// </summary>
        private async void DownloadOperation_BytesReceivedChanged(object? sender, object e)
        {
            JObject obj = new JObject();
            if (downloadOperation != null)
            {
                if (downloadOperation.TotalBytesToReceive != null)
                {
                    // Example: 52,428,800 of 104,857,600 bytes gives 50.0, sent as 50.
                    double percentComplete = (downloadOperation.BytesReceived / (double)downloadOperation.TotalBytesToReceive) * 100;
                    // The percentage is truncated, so 99.996 is reported as 99: 100 only once every
                    // byte has arrived.
                    obj["downloadPercent"] = (int)percentComplete;

                     // At 100 the downloading flag goes off here already, before StateChanged
                     // reports Completed and the installing state takes over.
                     if (percentComplete >= 100)
                    {
                        obj["downloading"] = false;
                    }
                    helper.UpdatePinia(DOWNLOAD_STORE, obj);
                }
            }
        }

        /// <summary>
        /// Each successful navigation starts the updater, and only the first completed one,
        /// successful or not, reveals the web view.
        /// </summary>
        private async void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                LauncherUpdater.Start();
            }

            if (!firstLoad)
            {
                // Not awaited; the window icon changes whenever the favicon arrives.
                LoadFavicon();
                txtLoading.Visibility = Visibility.Hidden;
                webView.Visibility = Visibility.Visible;
                firstLoad = true;
            }
        }

        /// <summary>
        /// Copies the page favicon into memory and builds a frozen bitmap for the window icon.
        /// </summary>
        private async void LoadFavicon()
        {
            // Get favicon.
            var stream = await webView.CoreWebView2.GetFaviconAsync(CoreWebView2FaviconImageFormat.Png);

            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            // Rewound, because the copy leaves the position at the end and the decoder reads from
            // the current position.
            memoryStream.Position = 0;
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = memoryStream;
            // OnLoad decodes the whole image during EndInit, so disposing the memory stream when
            // the method returns does not affect the bitmap.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            // Freezing makes the bitmap read-only and usable from any thread.
            bitmapImage.Freeze();

            SetIcon(bitmapImage);
        }

        /// <summary>
        /// The shape stored in cookies.json; SaveCookiesAsync writes a list of these and
        /// LoadCookiesAsync reads it back.
        /// </summary>
        public class CookieData
        {
            public string? Name { get; set; }
            public string? Value { get; set; }
            public string? Domain { get; set; }
            public string? Path { get; set; }
            public string? Expires { get; set; } // Store as ISO 8601 (ToString("O"))
            public bool IsSecure { get; set; }
            public bool IsHttpOnly { get; set; }
        }


        private bool IsHubOrigin(string uri) =>
            Uri.TryCreate(uri, UriKind.Absolute, out Uri? parsed) &&
            string.Equals(parsed.GetLeftPart(UriPartial.Authority), AppOrigin, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Only messages from pages on the hub's origin are dispatched, and strings with no entry
        /// in actions are ignored.
        /// </summary>
        private async void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            if (!IsHubOrigin(e.Source)) return;
            string message = e.TryGetWebMessageAsString();
            if (actions.ContainsKey(message))
            {
                actions[message]();
            }
        }

        /// <summary>
        /// Pause and Resume do nothing when no download is running.
        /// </summary>
        public void Pause()
        {
            if (downloadOperation == null) return;
            downloadOperation.Pause();
        }

        public void Resume()
        {
            if (downloadOperation == null) return;
            downloadOperation.Resume();
        }
        /// <summary>
        /// When the address serves a file, WebView2 starts a download, which
        /// CoreWebView2_DownloadStarting then takes over.
        /// </summary>
        public void DownloadWeb()
        {
            webView.CoreWebView2.Navigate(DOWNLOAD_URL);
        }


        /// <summary>
        /// THis will pull the manifest.
        /// </summary>
        /// <param name="manifestUrl"></param>
        /// <returns>Dictionary string:string. "oaidj34f": "/build/assets/index-0ei20.js"</returns>
        private async Task<Dictionary<string, string>> FetchServerManifestAsync(string manifestUrl)
        {
            using var httpClient = new HttpClient();
            var jsonString = await httpClient.GetStringAsync(manifestUrl);
            var deserializedObject = JsonSerializer.Deserialize<Dictionary<string, string>>(jsonString);
            return deserializedObject;
        }

        private void LaunchGame()
        {
            // The game is started from the folder that it was installed to.
            Process.Start(Path.Combine(INSTALL_PATH, "Windows", "ProjectVortex.exe"));
        }

        /// <summary>
        /// Lets the user pick an install folder, refuses one named Program Files or Program Files
        /// (x86), and otherwise stores it both in the page's store and in INSTALL_PATH.
        /// </summary>
        public void FileDialog()
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                string selectedFolder = dialog.FileName;
                // Trailing separators are trimmed first, since GetFileName of "C:\Program Files\"
                // is empty.
                string folderName = Path.GetFileName(selectedFolder.TrimEnd(Path.DirectorySeparatorChar));
                if (folderName.Equals("Program Files", StringComparison.OrdinalIgnoreCase) ||
                    folderName.Equals("Program Files (x86)", StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("You cannot select the Program Files directories. Please select a different folder.",
                                    "Invalid Folder Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                helper.UpdatePinia(DOWNLOAD_STORE, new JObject { ["installPath"] = selectedFolder });
                INSTALL_PATH = selectedFolder;
            }
        }

        // The cookie save that the first close starts. The window closes only once it has ended.
        private Task? cookieSave;

        /// <summary>
        /// Closing runs in passes: the first is cancelled and starts the save, repeats while it
        /// runs are cancelled and ignored, and once the save has ended the posted Close goes
        /// through.
        /// </summary>
        private async void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            if (cookieSave?.IsCompleted == true) return;
            // The close is cancelled until the cookies are written, then made again.
            e.Cancel = true;
            if (cookieSave != null) return;
            cookieSave = SaveCookiesAsync(DATA_FOLDER + "\\cookies.json");
            try
            {
                await cookieSave;
            }
            finally
            {
                // Close is posted to the dispatcher once the save has ended; by then cookieSave is
                // completed, so the next Closing returns early and the window closes.
                _ = Dispatcher.InvokeAsync(Close);
            }
        }

        /// <summary>
        /// Reads the hub origin's cookies from WebView2 and writes them as a JSON array, replacing
        /// the file.
        /// </summary>
        public async Task SaveCookiesAsync(string filePath)
        {
            // Retrieve cookies for the base URL (adjust as needed)
            var cookies = await webView.CoreWebView2.CookieManager.GetCookiesAsync(AppOrigin);
            var cookieDataList = new List<CookieData>();

            foreach (var cookie in cookies)
            {
                cookieDataList.Add(new CookieData
                {
                    Name = cookie.Name,
                    Value = cookie.Value,
                    Domain = cookie.Domain,
                    Path = cookie.Path,
                    Expires = cookie.Expires.ToString("O"), // ISO 8601 format for DateTime
                    IsSecure = cookie.IsSecure,
                    IsHttpOnly = cookie.IsHttpOnly
                });
            }

            string json = JsonSerializer.Serialize(cookieDataList);
            await File.WriteAllTextAsync(filePath, json);
        }


        /// <summary>
        /// Adds each saved cookie back to WebView2; without a file nothing happens, and an entry
        /// with no Expires keeps the expiry CreateCookie gave it.
        /// </summary>
        public async Task LoadCookiesAsync(string filePath)
        {
            if (!File.Exists(filePath))
                return;

            var cookieManager = webView.CoreWebView2.CookieManager;
            string json = await File.ReadAllTextAsync(filePath);
            var cookieDataList = JsonSerializer.Deserialize<List<CookieData>>(json);

            if (cookieDataList != null)
            {
                foreach (var cookieData in cookieDataList)
                {
                    // Create a new cookie using the stored data. Adjust parameters as needed.
                    var newCookie = cookieManager.CreateCookie(
                        cookieData.Name,
                        cookieData.Value,
                        cookieData.Domain,
                        cookieData.Path
                    );
                    if (!string.IsNullOrEmpty(cookieData.Expires))
                    {
                        // Parsing as DateTimeOffset keeps the offset written by the "O" format
                        // before the value is converted to UTC.
                        newCookie.Expires = DateTimeOffset.Parse(cookieData.Expires).UtcDateTime;
                    }
                    newCookie.IsSecure = cookieData.IsSecure;
                    newCookie.IsHttpOnly = cookieData.IsHttpOnly;

                    cookieManager.AddOrUpdateCookie(newCookie);
                }
            }
        }

    }
}
