/*
 * Shows the signed-in window: the user's name, avatar and a date greeting, with controls to pause
 * or resume time capture, open the web application and sign out. Pause and resume events from the
 * capture manager may arrive on any thread, so they are marshalled onto the UI thread before
 * reaching UpdatePauseStatus, which sets the pause label and button. The pause menu is built on
 * first use, and each item carries its PauseCaptureSettings in Tag for the click handler. Sign-out
 * from the button or from an expired refresh token goes through ButtonSignOutHandlerAsync, and a
 * request made while one is running is ignored. The avatar is cleared on Load, fetched on each
 * activation and drawn on Paint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using IdentityModel.OidcClient;
using Raldevan.Assistant.Properties;
using Raldevan.Base.Enums;
using Raldevan.Base.Events;
using Raldevan.Base.Extensions;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Views;
using Raldevan.Interop;
using ILogger = Raldevan.Base.Interfaces.ILogger;
using NavigateEventArgs = Raldevan.Base.Events.NavigateEventArgs;

namespace Raldevan.Assistant.Forms
{
    /// <summary>
    /// A view form whose state lives in the avatar cache, the lazily built pause menu and the
    /// sign-out guard below.
    /// </summary>
    public class LoggedInForm : BaseForm, ILoggedInFormView
    {
        private readonly IUserManager _userManager;
        private readonly IAuth0Client _auth0Client;
        private readonly IFeatureManager _featureManager;
        private readonly ICaptureManager _captureManager;
        private readonly IWatchDogService _watchDogService;
        /// <summary>
        /// Cached avatar drawn by the Paint handler; null until a download finishes or after
        /// ClearAvatar.
        /// </summary>
        private Bitmap _avatarBitmap;
        /// <summary>
        /// In-flight avatar download, kept so repeated activations await one request instead of
        /// starting new ones.
        /// </summary>
        private Task<Bitmap> _avatarTask;

        private ContextMenuStrip _pauseCaptureMenuStrip;
        /// <summary>
        /// Read only when the pause menu is first built, so setting it later does not change an
        /// existing menu.
        /// </summary>
        private IRaldevanEnvironment _raldevanEnvironment;
        /// <summary>
        /// Set while a sign-out is running so a second request returns at once.
        /// </summary>
        private bool _signingOut;

        public LoggedInForm(
            ILogger logger,
            IUserManager userManager,
            IAuth0Client auth0Client,
            IFeatureManager featureManager,
            IStatusManager statusManager,
            ICaptureManager captureManager,
            IWatchDogService watchDogService,
            IStaThreadManager staThreadManager) : base(
            statusManager,
            logger,
            staThreadManager)
        {
            _userManager = userManager;
            _auth0Client = auth0Client;
            _featureManager = featureManager;
            _auth0Client.RefreshTokenExpired += Auth0ClientRefreshTokenExpired;
            _captureManager = captureManager;
            _watchDogService = watchDogService;
            // Controls must exist before UpdatePauseStatus below touches labelPause and
            // buttonPause.
            InitializeComponent();
            
            statusManager.ResumingCapture += ResumingCapture;
            _captureManager.OnCapturePaused += OnCapturePaused;
            _captureManager.OnCaptureResumed += OnCaptureResumed;

            // Starts in the unpaused state, hiding the pause label and showing the Pause image and
            // text.
            UpdatePauseStatus(false);

            KeyPreview = true;
            KeyDown += LoggedInForm_KeyDown;
        }

        private void LoggedInForm_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e?.KeyCode == Keys.I && e.Control && e.Shift)
                {
                    // Marks the key as consumed so the focused control does not also act on it.
                    e.Handled = true;
                    e.SuppressKeyPress = true;

                    var args = new NavigateEventArgs(Views.DebugWindow, "Open Debug Window");
                    NavigateToEvent.Navigate(args);
                }
            }
            catch (Exception exception)
            {
                _logger?.Error("Failed to open Debug Window (Ctrl+Shift+I)", exception);
            }
        }

        /// <summary>
        /// Invoke is synchronous, so the raising thread waits until the UI has been reset.
        /// </summary>
        private void OnCaptureResumed(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(AfterCaptureResumed));
                return;
            }

            AfterCaptureResumed();
        }

        /// <summary>
        /// Resets the button and label and clears every check mark; also called before a new item
        /// is checked so that only one stays checked.
        /// </summary>
        private void AfterCaptureResumed()
        {
            UpdatePauseStatus(isPaused: false);

            // Uncheck any selected pause durations
            if (_pauseCaptureMenuStrip?.Items == null) { return; }

            // Separators are not ToolStripMenuItem, so the pattern skips them.
            foreach (var item in _pauseCaptureMenuStrip.Items)
            {
                if (item is ToolStripMenuItem menuItem)
                {
                    menuItem.Checked = false;
                }
            }
        }

        /// <summary>
        /// The empty default pauseText clears any earlier pause message when resuming.
        /// </summary>
        private void UpdatePauseStatus(bool isPaused, string pauseText = "")
        {
            labelPause.Visible = isPaused;
            buttonPause.Image = isPaused ? Resources.Play : Resources.Pause;
            buttonPause.Text = isPaused ? "Resume" : "Pause";
            labelPause.Text = pauseText;
        }

        /// <summary>
        /// Unlike OnCaptureResumed, this resets only the button and label and leaves any checked
        /// menu item as it is.
        /// </summary>
        private void ResumingCapture(object sender, EventArgs e)
        {
            UpdatePauseStatus(isPaused: false);
        }

        private void OnCapturePaused(object sender, PauseCaptureEventArgs pauseCaptureEventArgs)
        {
            UpdateCapturePausedMessaging(pauseCaptureEventArgs);
        }

        /// <summary>
        /// Returns early once built, so the items and the dev entry are fixed at first use.
        /// </summary>
        private void CreatePlayPauseMenu()
        {
            if (_pauseCaptureMenuStrip != null) { return; }

            _pauseCaptureMenuStrip = new ContextMenuStrip();
            _pauseCaptureMenuStrip.Text = "Pause Capture";

            // A null environment fails this pattern, so the ShowSecondHand entry appears only when
            // IsDev is true.
            if (_raldevanEnvironment is { IsDev: true })
            {
                _pauseCaptureMenuStrip.Items.Add(
                    CreateMenuItem(
                        PauseCaptureSettings.ShowSecondHand,
                        OnPauseCaptureMenuItemClick));

                _pauseCaptureMenuStrip.Items.Add(new ToolStripSeparator());
            }

            _pauseCaptureMenuStrip.Items.Add(
                CreateMenuItem(
                    PauseCaptureSettings.Pause5Minutes,
                    OnPauseCaptureMenuItemClick));

            _pauseCaptureMenuStrip.Items.Add(
                CreateMenuItem(
                    PauseCaptureSettings.Pause15Minutes,
                    OnPauseCaptureMenuItemClick));

            _pauseCaptureMenuStrip.Items.Add(
                CreateMenuItem(
                    PauseCaptureSettings.Pause30Minutes,
                    OnPauseCaptureMenuItemClick));

            _pauseCaptureMenuStrip.Items.Add(
                CreateMenuItem(
                    PauseCaptureSettings.Pause1Hour,
                    OnPauseCaptureMenuItemClick));
        
            _pauseCaptureMenuStrip.Items.Add(
                CreateMenuItem(
                    PauseCaptureSettings.PauseUntilMidnight,
                    OnPauseCaptureMenuItemClick));

            _pauseCaptureMenuStrip.Items.Add(new ToolStripSeparator());

            _pauseCaptureMenuStrip.Items.Add(
                CreateMenuItem(
                    PauseCaptureSettings.ResumeCapture,
                    OnPauseCaptureMenuItemClick));
        }

        /// <summary>
        /// The item text comes from the enum's description, and Tag keeps the enum value so the
        /// shared click handler can recover it.
        /// </summary>
        private static ToolStripItem CreateMenuItem(
            PauseCaptureSettings pauseDuration,
            EventHandler onClick)
        {
            var menuItem = new ToolStripMenuItem(pauseDuration.GetDescription());

            menuItem.Click += onClick;
            menuItem.Tag = pauseDuration;

            return menuItem;
        }

        /// <summary>
        /// Every item, Resume included, takes this path: the item is checked at once, but the label
        /// changes only when the capture manager raises OnCapturePaused or OnCaptureResumed.
        /// </summary>
        private void OnPauseCaptureMenuItemClick(object sender, EventArgs e)
        {
            if (sender is not ToolStripMenuItem toolStripMenuItem) { return; }
            AfterCaptureResumed();
            toolStripMenuItem.Checked = true;
            // Started without awaiting, so the menu closes immediately and errors go to
            // FireAndForget with the logger.
            _captureManager.PauseCaptureAsync((PauseCaptureSettings)toolStripMenuItem.Tag).FireAndForget(_logger);
        }

        /// <summary>
        /// Calls itself again on the UI thread through Invoke, carrying the same args.
        /// </summary>
        private void UpdateCapturePausedMessaging(PauseCaptureEventArgs args)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => UpdateCapturePausedMessaging(args)));
                return;
            }

            string pauseCaptureMessage = GetPauseCaptureMessage(args.PauseCaptureSettings);

            UpdatePauseStatus(isPaused: true, pauseText: pauseCaptureMessage);
        }

        /// <summary>
        /// Maps a setting to the label text; any value not listed, such as ShowSecondHand or
        /// ResumeCapture, gets the 30-second text.
        /// </summary>
        private static string GetPauseCaptureMessage(PauseCaptureSettings pauseCaptureSettings)
        {
            switch (pauseCaptureSettings)
            {
                case PauseCaptureSettings.Pause5Minutes:
                    return "Time capture is paused for 5m";

                case PauseCaptureSettings.Pause15Minutes:
                    return "Time capture is paused for 15m";

                case PauseCaptureSettings.Pause30Minutes:
                    return "Time capture is paused for 30m";

                case PauseCaptureSettings.Pause1Hour:
                    return "Time capture is paused for 1h";

                case PauseCaptureSettings.PauseUntilMidnight:
                    return "Time capture is paused until midnight";

                default:
                    return "Time capture is paused for 30 seconds";
            }
        }

        /// <summary>
        /// Signs out with userSignedOut false so the user manager can tell an expiry apart from a
        /// button press; off the UI thread the work is posted with BeginInvoke, on it the task is
        /// started without awaiting.
        /// </summary>
        private void Auth0ClientRefreshTokenExpired(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(
                    new Action(
                        async () =>
                        {
                            await ButtonSignOutHandlerAsync(userSignedOut: false);
                        }));
            }
            else
            {
                ButtonSignOutHandlerAsync(userSignedOut: false).FireAndForget(_logger);
            }
        }

        /// <summary>
        /// Draws the divider line and then, when an avatar is cached, draws it 168 units square at
        /// (150, 50), both passed through the base form's scaling helpers.
        /// </summary>
        private void LoggedInFormPaint(object sender, PaintEventArgs e)
        {
            DrawLine(e);

            if (_avatarBitmap != null)
            {
                int size = Scale(168);

                Point point = ScalePoint(150, 50);

                DrawImage(e, _avatarBitmap, point, size, size, true);
            }

            // Runs on every paint, so a taskbar badge is cleared whenever the window redraws.
            ClearBadge(Handle);
        }

        /// <summary>
        /// Returns at once when a bitmap is cached; otherwise reuses or starts the download, and
        /// logs any failure without rethrowing.
        /// </summary>
        private async Task GetAvatarAsync()
        {
            try
            {
                if (_avatarBitmap != null) { return; }

                // A null CurrentUser gives a null source, which LoadAvatarFromUrl turns into the
                // default logo.
                _avatarTask ??= LoadAvatarFromUrl(_userManager.CurrentUser?.ImageSource);
                _avatarBitmap = await _avatarTask;
            }
            catch (Exception exception)
            {
                _logger?.Error("Failed to get avatar", exception);
            }
        }

        /// <summary>
        /// Both fields must be reset, or GetAvatarAsync would return the old bitmap or await the
        /// old task.
        /// </summary>
        private void ClearAvatar()
        {
            _avatarTask = null;
            _avatarBitmap = null;
        }

        /// <summary>
        /// Returns the downloaded image or falls back to MainLogo on a blank source, no internet,
        /// an unparsable or non-HTTP(S) URI, a non-200 response, an empty body, a timeout or any
        /// other error.
        /// </summary>
        private async Task<Bitmap> LoadAvatarFromUrl(string imageSource)
        {
            if (string.IsNullOrWhiteSpace(imageSource)) { return Resources.MainLogo; }

            if (StatusManager == null || !StatusManager.IsInternetConnected())
            {
                return Resources.MainLogo;
            }

            if (!Uri.TryCreate(imageSource, UriKind.Absolute, out Uri avatarUri))
            {
                _logger?.Info($"Invalid image URI: {imageSource}");
                return Resources.MainLogo;
            }

            if (avatarUri.Scheme != Uri.UriSchemeHttp && avatarUri.Scheme != Uri.UriSchemeHttps)
            {
                _logger?.Info($"Invalid image URI scheme: {imageSource}");
                return Resources.MainLogo;
            }

            try
            {
                // The token's 30 seconds cover the whole download, including reading the body; the
                // HttpClient timeout covers only the request.
                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(30));
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                using var response = await client.GetAsync(avatarUri, cts.Token);
                // Only 200 is accepted; any other status, even another 2xx, falls through to the
                // logo.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Stream stream = await response.Content.ReadAsStreamAsync(cts.Token);
                    try
                    {
                        MemoryStream memStream = null;
                        try
                        {
                            // The body is copied into memory because a GDI+ Bitmap built from a
                            // stream needs that stream for the bitmap's whole lifetime, and the
                            // network stream is disposed below.
                            memStream = new MemoryStream();
                            await stream.CopyToAsync(memStream, cts.Token);
                            // Rewinds after the copy so Bitmap reads from the start.
                            memStream.Position = 0;
                            // An empty body skips the Bitmap, the finally disposes the memory
                            // stream, and the method returns the logo.
                            if (memStream.Length > 0)
                            {
                                var avatar = new Bitmap(memStream);
                                memStream = null; // prevent double-dispose since Bitmap reads from it
                                return avatar;
                            }
                        }
                        finally
                        {
                            memStream?.Dispose();
                        }
                    }
                    finally
                    {
                        // The network stream is no longer needed once its bytes are in memory.
                        if (stream != null) await stream.DisposeAsync();
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Request timed out
            }
            catch (Exception exception)
            {
                _logger?.Error("Failed to load user avatar", exception);
            }
            finally
            {
                // Requests a repaint after every attempt that reaches the download, whatever its
                // outcome.
                Invalidate();
            }

            return Resources.MainLogo;
        }

        /// <summary>
        /// Catches everything so a failure is logged rather than escaping an async void event
        /// handler.
        /// </summary>
        private async void ButtonSignOutClick(object sender, EventArgs e)
        {
            try
            {
                await ButtonSignOutHandlerAsync(userSignedOut: true);
            }
            catch (Exception exception)
            {
                _logger?.Error("Failed to sign out", exception);
            }
        }

        /// <summary>
        /// Stops tracking, logs out and lets the user manager decide the outcome; if it reports the
        /// user is still logged in, tracking is started again.
        /// </summary>
        private async Task ButtonSignOutHandlerAsync(bool userSignedOut = false)
        {
            if (_signingOut) { return; }

            try
            {
                _signingOut = true;
                // All three buttons are disabled for the duration and restored in finally, even if
                // a step throws.
                buttonPause.Enabled = false;
                buttonOpenApplication.Enabled = false;
                buttonSignOut.Enabled = false;
                buttonSignOut.Text = "Signing Out";

                await _captureManager.StopTrackingAsync();

                var logoutResult = await _auth0Client.LogoutAsync(_userManager.CurrentUser);

                bool loggedIn = _userManager.ProcessLogoutResponse(logoutResult, userSignedOut);

                if (loggedIn)
                {
                    await _captureManager.StartTrackingAsync();
                }
            }
            catch (Exception exception)
            {
                _logger?.Error("Logout failed", exception);
            }
            finally
            {
                _signingOut = false;
                buttonPause.Enabled = true;
                buttonOpenApplication.Enabled = true;
                buttonSignOut.Enabled = true;
                buttonSignOut.Text = "Sign Out";
            }
        }

        /// <summary>
        /// Flat buttons do not grey their own text, so the colour follows Enabled here.
        /// </summary>
        private void ButtonSignOutEnabledChanged(object sender, EventArgs e)
        {
            buttonSignOut.ForeColor = buttonSignOut.Enabled ? Color.White : Color.Gray;
        }

        /// <summary>
        /// Clears the avatar cache on every load so the next activation fetches the current user's
        /// image.
        /// </summary>
        private void LoggedInFormLoad(object sender, EventArgs args)
        {
            ClearAvatar();
        }

        /// <summary>
        /// Each activation refreshes the avatar (a no-op when cached), the user name and the
        /// greeting.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            GetAvatarAsync().FireAndForget(_logger);

            if (_userManager.CurrentUser != null)
            {
                // With both names blank the Name field is shown; a blank last name shows only the
                // first name, so "Ann" with no last name shows "Ann", not "Ann ".
                if (string.IsNullOrWhiteSpace(_userManager.CurrentUser.LastName) &&
                    string.IsNullOrWhiteSpace(_userManager.CurrentUser.FirstName))
                {
                    labelUserName.Text = _userManager.CurrentUser.Name;
                }
                else
                {
                    labelUserName.Text = !string.IsNullOrWhiteSpace(_userManager.CurrentUser.LastName)
                        ? $"{_userManager.CurrentUser.FirstName} {_userManager.CurrentUser.LastName}" 
                        : $"{_userManager.CurrentUser.FirstName}";
                }

            }

            var dateTime = DateTime.Now;
            // InvariantCulture keeps the day and month names in English whatever the system
            // locale.
            var dayOfWeek = dateTime.ToString("dddd", CultureInfo.InvariantCulture);
            var month = dateTime.ToString("MMMM", CultureInfo.InvariantCulture);
            labelDateInfo.Text = $"It's {dayOfWeek}, {month} {dateTime.Day}{dateTime.DaySuffix()}. Let's make some moves.";
        }

        /// <summary>
        /// Read from the feature manager on every access, so a changed flag takes effect on the
        /// next click.
        /// </summary>
        private string WebAppAddress => _featureManager.GetFlag<string>(Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog.Environment.WebAppAddress);
        
        private void ButtonOpenApplicationClick(object sender, EventArgs e)
        {
            string uri = WebAppAddress.TrimEnd('/') + "/today";

            // Only an https address is opened; anything else is logged and nothing is launched.
            if (uri.StartsWith("https://"))
            {
                _logger?.Info($"User started Web Application: {nameof(WebAppAddress)} = {uri}");

                // UseShellExecute hands the URL to the shell, which opens it in the default
                // browser.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = uri,
                    UseShellExecute = true
                });
            }
            else
            {
                _logger?.Error($"Web Application configuration is invalid: {nameof(WebAppAddress)} = {uri}");
            }
        }

        /// <summary>
        /// Any error from the taskbar call is swallowed so painting cannot fail because of it.
        /// </summary>
        private static void ClearBadge(IntPtr windowHandle)
        {
            try
            {
                TaskbarList.ClearBadge(windowHandle);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Must be called before the pause menu is first opened for IsDev to affect its items.
        /// </summary>
        public void SetDefaultEnvironment(IRaldevanEnvironment raldevanEnvironment)
        {
            _raldevanEnvironment = raldevanEnvironment;
        }

        /// <summary>
        /// Opens the menu just under the button: with the designer values, Y 555 plus height 54
        /// gives 609.
        /// </summary>
        private void ButtonPauseClick(object sender, EventArgs e)
        {
            var locationPoint = buttonPause.Location;

            locationPoint.Y = buttonPause.Location.Y + buttonPause.Size.Height;

            ShowPauseMenu(locationPoint);
        }
        
        private void ShowPauseMenu(System.Drawing.Point point)
        {
            // With the feature flag off, clicking Pause does nothing.
            if (!AllowPauseCapture) { return; }

            CreatePlayPauseMenu();

            _pauseCaptureMenuStrip?.Show(this, point);
        }

        /// <summary>
        /// Read on every click, like WebAppAddress.
        /// </summary>
        private bool AllowPauseCapture => _featureManager.GetFlag<bool>(Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog.Feature.AllowPauseCapture);

        /// <summary>
        /// Disposes the designer container when present, then lets the base form dispose the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls at a 144 DPI design base with Dpi scaling and wires the Load,
        /// Paint and button handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            labelUserName = new System.Windows.Forms.Label();
            labelDateInfo = new System.Windows.Forms.Label();
            buttonOpenApplication = new System.Windows.Forms.Button();
            buttonSignOut = new System.Windows.Forms.Button();
            buttonPause = new System.Windows.Forms.Button();
            labelPause = new System.Windows.Forms.Label();
            pictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)pictureBox).BeginInit();
            SuspendLayout();
            labelUserName.Font = new System.Drawing.Font("Segoe UI", 24F);
            labelUserName.ForeColor = System.Drawing.Color.White;
            labelUserName.Location = new System.Drawing.Point(2, 340);
            labelUserName.Name = "labelUserName";
            labelUserName.Size = new System.Drawing.Size(694, 86);
            labelUserName.TabIndex = 0;
            labelUserName.Text = "Assistant";
            labelUserName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            labelDateInfo.BackColor = System.Drawing.Color.Black;
            labelDateInfo.Font = new System.Drawing.Font("Segoe UI", 12.25F);
            labelDateInfo.ForeColor = System.Drawing.Color.White;
            labelDateInfo.Location = new System.Drawing.Point(2, 420);
            labelDateInfo.Name = "labelDateInfo";
            labelDateInfo.Size = new System.Drawing.Size(694, 34);
            labelDateInfo.TabIndex = 0;
            labelDateInfo.Text = "Sign in below to power your timekeeping.";
            labelDateInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            buttonOpenApplication.BackColor = System.Drawing.Color.White;
            buttonOpenApplication.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            buttonOpenApplication.Font = new System.Drawing.Font("Segoe UI", 12F);
            buttonOpenApplication.ForeColor = System.Drawing.Color.Black;
            buttonOpenApplication.Location = new System.Drawing.Point(174, 555);
            buttonOpenApplication.Margin = new System.Windows.Forms.Padding(4);
            buttonOpenApplication.Name = "buttonOpenApplication";
            buttonOpenApplication.Size = new System.Drawing.Size(176, 54);
            buttonOpenApplication.TabIndex = 0;
            buttonOpenApplication.Text = "Open App";
            buttonOpenApplication.UseVisualStyleBackColor = false;
            buttonOpenApplication.Click += ButtonOpenApplicationClick;
            buttonSignOut.BackColor = System.Drawing.Color.Transparent;
            buttonSignOut.FlatAppearance.BorderColor = System.Drawing.Color.White;
            buttonSignOut.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(127, 128, 130);
            buttonSignOut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            buttonSignOut.Font = new System.Drawing.Font("Segoe UI", 12F);
            buttonSignOut.ForeColor = System.Drawing.Color.White;
            buttonSignOut.Image = Properties.Resources.logout;
            buttonSignOut.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            buttonSignOut.Location = new System.Drawing.Point(174, 622);
            buttonSignOut.Margin = new System.Windows.Forms.Padding(4);
            buttonSignOut.Name = "buttonSignOut";
            buttonSignOut.Size = new System.Drawing.Size(360, 54);
            buttonSignOut.TabIndex = 2;
            buttonSignOut.Text = "Sign Out";
            buttonSignOut.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            buttonSignOut.UseVisualStyleBackColor = false;
            buttonSignOut.EnabledChanged += ButtonSignOutEnabledChanged;
            buttonSignOut.Click += ButtonSignOutClick;
            buttonPause.BackColor = System.Drawing.Color.Transparent;
            buttonPause.FlatAppearance.BorderColor = System.Drawing.Color.White;
            buttonPause.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(127, 128, 130);
            buttonPause.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            buttonPause.Font = new System.Drawing.Font("Segoe UI", 12F);
            buttonPause.ForeColor = System.Drawing.Color.White;
            buttonPause.Image = Properties.Resources.Pause;
            buttonPause.Location = new System.Drawing.Point(358, 555);
            buttonPause.Margin = new System.Windows.Forms.Padding(4);
            buttonPause.Name = "buttonPause";
            buttonPause.Size = new System.Drawing.Size(176, 54);
            buttonPause.TabIndex = 1;
            buttonPause.Text = "Pause";
            buttonPause.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            buttonPause.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            buttonPause.UseVisualStyleBackColor = false;
            buttonPause.Click += ButtonPauseClick;
            labelPause.BackColor = System.Drawing.Color.Black;
            labelPause.Font = new System.Drawing.Font("Segoe UI", 12.25F);
            labelPause.ForeColor = System.Drawing.Color.FromArgb(254, 204, 74);
            labelPause.Location = new System.Drawing.Point(3, 458);
            labelPause.Name = "labelPause";
            labelPause.Size = new System.Drawing.Size(694, 34);
            labelPause.TabIndex = 6;
            labelPause.Text = "Time capture is paused";
            labelPause.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            pictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            pictureBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            pictureBox.Image = Properties.Resources.FlowerLogo;
            pictureBox.InitialImage = null;
            pictureBox.Location = new System.Drawing.Point(0, 641);
            pictureBox.Margin = new System.Windows.Forms.Padding(0);
            pictureBox.Name = "pictureBox";
            pictureBox.Size = new System.Drawing.Size(700, 261);
            pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            pictureBox.TabIndex = 7;
            pictureBox.TabStop = false;
            AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.Black;
            ClientSize = new System.Drawing.Size(700, 902);
            Controls.Add(labelPause);
            Controls.Add(buttonPause);
            Controls.Add(buttonSignOut);
            Controls.Add(buttonOpenApplication);
            Controls.Add(labelDateInfo);
            Controls.Add(labelUserName);
            Controls.Add(pictureBox);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Margin = new System.Windows.Forms.Padding(6);
            MaximizeBox = false;
            Name = "LoggedInForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Load += LoggedInFormLoad;
            Paint += LoggedInFormPaint;
            ((System.ComponentModel.ISupportInitialize)pictureBox).EndInit();
            ResumeLayout(false);
        }


        /// <summary>
        /// Designer container; Dispose releases it only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label labelUserName;
        private System.Windows.Forms.Button buttonOpenApplication;
        private System.Windows.Forms.Button buttonSignOut;
        private System.Windows.Forms.Label labelDateInfo;
        private System.Windows.Forms.Button buttonPause;
        private System.Windows.Forms.Label labelPause;
        private System.Windows.Forms.PictureBox pictureBox;

        /// <summary>
        /// Explicit interface members forward to the Form methods so the view interface drives this
        /// window.
        /// </summary>
        void IBaseFormView.Show() => base.Show();

        void IBaseFormView.Hide() => base.Hide();

        void IBaseFormView.Activate() => base.Activate();

        bool IBaseFormView.Visible => base.Visible;
    }
}
