/*
 * A WinForms user control that lets a tester push the login service into each LoginReason state
 * and watch a coloured log of what happened. The constructor builds the whole layout and wires the
 * buttons, but nothing can be simulated until Initialize supplies the login service and feature
 * manager and then enables the buttons through UpdateUI. Each simulation button leads into
 * SimulateLoginState, which logs a header, can wait through a one-second-per-tick countdown, calls
 * ShowLogin and logs the outcome. All output goes through the Append helpers, which marshal to the
 * UI thread and colour the text they append to the shared results box.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;

namespace Raldevan.Assistant.Forms
{
    /// <summary>
    /// Test control for the Login form
    /// Simulates the login form being shown for different login reasons
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposable", Justification = "UserControl")]
    public class LoginFormTester : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Null until Initialize runs; SimulateLoginState checks it and logs an error instead of
        /// calling the service while it is unset.
        /// </summary>
        private ILoginService? _loginService;
        /// <summary>
        /// Only read by KillSwitchString, which falls back to a fixed message when this is null, so
        /// simulations still work without a usable flag.
        /// </summary>
        private IFeatureManager? _featureManager;

        // UI Controls
        private Button _clearResultsButton = null!;
        /// <summary>
        /// The null-forgiving initialisers on these control fields hold because
        /// InitializeComponent, called from the constructor, assigns every one before any handler
        /// can run.
        /// </summary>
        private RichTextBox _resultsTextBox = null!;
        private Label _statusLabel = null!;
        private ProgressBar _progressBar = null!;
        private Panel _loginSimulationPanel = null!;
        private Panel _resultsPanel = null!;
        private TableLayoutPanel _mainLayout = null!;

        // Login Simulation Controls
        private Button _simulateInitialLoginButton = null!;
        private Button _simulateUserLogoutButton = null!;
        private Button _simulateSessionExpiredButton = null!;
        private Button _simulateNetworkErrorButton = null!;
        private Button _simulateAuthFailedButton = null!;
        private Button _simulateKillSwitchButton = null!;
        private Button _simulateTokenRefreshFailedButton = null!;
        private Button _simulateLoginInProgressButton = null!;
        private Button _simulateConnectionTimeoutButton = null!;
        private Button _clearLoginFormButton = null!;

        // Delay Control
        private CheckBox _enableDelayCheckBox = null!;
        private NumericUpDown _delaySecondsInput = null!;
        private Label _delayLabel = null!;

        /// <summary>
        /// Light grey used behind the simulation panel; static, so every instance shares one Color
        /// value.
        /// </summary>
        private static readonly Color PanelBackgroundColor = Color.FromArgb(211, 211, 211);

        #endregion


        #region Constructor & Initialization

        /// <summary>
        /// Initializes a new instance of LoginFormTester
        /// </summary>
        public LoginFormTester()
        {
            // Must run before Initialize, since UpdateUI there dereferences the buttons this call
            // creates.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the tester with login service and feature manager
        /// </summary>
        /// <param name="loginService">Login service instance</param>
        /// <param name="featureManager">Feature manager instance</param>
        public void Initialize(ILoginService loginService, IFeatureManager featureManager)
        {
            // Both arguments are checked and stored before UpdateUI runs, so the enabled state it
            // computes reflects the newly supplied service.
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _featureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));

            // Enables the simulation buttons and sets the ready status now that the login service
            // is present.
            UpdateUI();
        }

        /// <summary>
        /// Initializes all UI components
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            // Main layout
            _mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                BackColor = Color.White
            };

            _mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 160)); // Login simulation panel
            _mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));  // Progress bar
            _mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));  // Results panel

            // Login simulation panel
            _loginSimulationPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Height = 160,
                BackColor = PanelBackgroundColor
            };

            // Results panel
            _resultsPanel = new Panel
            {
                Dock = DockStyle.Fill
            };

            // Status label
            _statusLabel = new Label
            {
                Text = "Ready for login state simulation",
                Dock = DockStyle.Top,
                Height = 30,
                TextAlign = ContentAlignment.MiddleLeft,
                ForeColor = Color.Black
            };

            // Progress bar
            _progressBar = new ProgressBar
            {
                Dock = DockStyle.Fill,
                Height = 20,
                Visible = false
            };

            // Create login simulation controls
            CreateLoginSimulationControls();

            // Create results controls
            CreateResultsControls();

            // Layout assembly
            _mainLayout.Controls.Add(_loginSimulationPanel, 0, 0);
            _mainLayout.Controls.Add(_progressBar, 0, 1);
            _mainLayout.Controls.Add(_resultsPanel, 0, 2);

            Controls.Add(_mainLayout);

            // Setup event handlers
            SetupEventHandlers();

            ResumeLayout(false);
        }

        /// <summary>
        /// Creates login simulation controls
        /// </summary>
        private void CreateLoginSimulationControls()
        {
            // Section label
            Label simulationLabel = new() {
                Text = "LOGIN STATE SIMULATION",
                Size = new(200, 20),
                Location = new(10, 10),
                ForeColor = Color.FromArgb(30, 30, 30),
                BackColor = Color.Transparent,
                Font = new("Segoe UI", 9, FontStyle.Bold)
            };

            // Row 1 - Basic login states
            _simulateInitialLoginButton = new()
            {
                Text = "Initial Login",
                Size = new(120, 30),
                Location = new(10, 35),
                UseVisualStyleBackColor = true
            };

            // Row one buttons are 120 pixels wide and placed every 130 pixels along x (10, 140,
            // 270, 400, 530), leaving a 10 pixel gap; row two sits 40 pixels lower at y 75.
            _simulateUserLogoutButton = new()
            {
                Text = "User Logout",
                Size = new(120, 30),
                Location = new(140, 35),
                UseVisualStyleBackColor = true
            };

            _simulateSessionExpiredButton = new()
            {
                Text = "Session Expired",
                Size = new(120, 30),
                Location = new(270, 35),
                UseVisualStyleBackColor = true
            };

            _simulateNetworkErrorButton = new()
            {
                Text = "Network Error",
                Size = new(120, 30),
                Location = new(400, 35),
                UseVisualStyleBackColor = true
            };

            _simulateAuthFailedButton = new()
            {
                Text = "Auth Failed",
                Size = new(120, 30),
                Location = new(530, 35),
                UseVisualStyleBackColor = true
            };

            // Row 2 - Critical and advanced states
            _simulateKillSwitchButton = new Button
            {
                Text = "Kill Switch",
                Size = new(120, 30),
                Location = new(10, 75),
                UseVisualStyleBackColor = true
            };

            // The two longer captions get 140 pixel buttons, so the x positions in this row (10,
            // 140, 290, 420) do not follow the even 130 pixel step of row one.
            _simulateTokenRefreshFailedButton = new Button
            {
                Text = "Token Refresh Failed",
                Size = new(140, 30),
                Location = new(140, 75),
                UseVisualStyleBackColor = true
            };

            _simulateLoginInProgressButton = new Button
            {
                Text = "Login In Progress",
                Size = new(120, 30),
                Location = new(290, 75),
                UseVisualStyleBackColor = true
            };

            _simulateConnectionTimeoutButton = new Button
            {
                Text = "Connection Timeout",
                Size = new(140, 30),
                Location = new(420, 75),
                UseVisualStyleBackColor = true
            };

            // Utility button
            _clearLoginFormButton = new Button
            {
                Text = "Clear Login Form",
                Size = new(120, 30),
                Location = new(140, 115),
                UseVisualStyleBackColor = true,
                BackColor = Color.FromArgb(70, 70, 70),
                ForeColor = Color.White
            };

            // Delay controls for testing foreground window behavior
            _enableDelayCheckBox = new CheckBox
            {
                Text = "Enable Delay",
                Size = new(130, 20),
                Location = new(270, 115),
                ForeColor = Color.FromArgb(30, 30, 30),
                BackColor = Color.Transparent,
                Checked = false
            };

            // The range 1 to 30 with no decimals means the cast in SimulateLoginState always
            // yields a whole number of seconds from 1 to 30, so the countdown loop runs at least
            // once when the delay is enabled.
            _delaySecondsInput = new NumericUpDown
            {
                Size = new(50, 25),
                Location = new(400, 115),
                Minimum = 1,
                Maximum = 30,
                Value = 5,
                DecimalPlaces = 0
            };

            _delayLabel = new Label
            {
                Text = "seconds (for foreground testing)",
                Size = new(200, 20),
                Location = new(435, 118),
                ForeColor = Color.FromArgb(200, 200, 200),
                BackColor = Color.Transparent,
                Font = new("Segoe UI", 8)
            };
            // Every control here is placed absolutely by its Location, so the order in this array
            // only affects stacking, not position.
            _loginSimulationPanel.Controls.AddRange(new Control[] {
                simulationLabel,
                _simulateInitialLoginButton, _simulateUserLogoutButton, _simulateSessionExpiredButton,
                _simulateNetworkErrorButton, _simulateAuthFailedButton, _simulateKillSwitchButton,
                _simulateTokenRefreshFailedButton, _simulateLoginInProgressButton,
                _simulateConnectionTimeoutButton, _clearLoginFormButton,
                _enableDelayCheckBox, _delaySecondsInput, _delayLabel
            });
        }

        /// <summary>
        /// Creates results display controls
        /// </summary>
        private void CreateResultsControls()
        {
            // Results display
            _resultsTextBox = new RichTextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                BackColor = Color.FromArgb(40, 40, 40),
                ForeColor = Color.White,
                Font = new Font("Consolas", 9),
                BorderStyle = BorderStyle.None
            };

            // Clear button
            _clearResultsButton = new Button
            {
                Text = "Clear Results",
                Size = new(120, 30),
                Location = new(10, 10),
                UseVisualStyleBackColor = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };

            // The clear button is added first, so it is stacked above the results box in the
            // panel.
            _resultsPanel.Controls.AddRange(new Control[] {
                _clearResultsButton, _resultsTextBox
            });
        }

        /// <summary>
        /// Sets up event handlers for UI controls
        /// </summary>
        private void SetupEventHandlers()
        {
            // Login simulation button handlers
            _simulateInitialLoginButton.Click += (s, e) => SimulateLoginState(LoginReason.NoReason);
            // Each lambda captures a fixed LoginReason; the Initial Login button above sends
            // NoReason, the same value the Clear Login Form button uses.
            _simulateUserLogoutButton.Click += (s, e) => SimulateLoginState(LoginReason.UserLogout);
            _simulateSessionExpiredButton.Click += (s, e) => SimulateLoginState(LoginReason.SessionExpired);
            _simulateNetworkErrorButton.Click += (s, e) => SimulateLoginState(LoginReason.NetworkError);
            _simulateAuthFailedButton.Click += (s, e) => SimulateLoginState(LoginReason.AuthenticationFailed);
            // KillSwitchString is a property read inside the lambda, so the flag is fetched again
            // on every click rather than once when the handler is wired.
            _simulateKillSwitchButton.Click += (s, e) => SimulateLoginState(LoginReason.KillSwitchActivated, KillSwitchString);
            _simulateTokenRefreshFailedButton.Click += (s, e) => SimulateLoginState(LoginReason.TokenRefreshFailed);
            _simulateLoginInProgressButton.Click += (s, e) => SimulateLoginState(LoginReason.LoginInProgress);
            _simulateConnectionTimeoutButton.Click += (s, e) => SimulateLoginState(LoginReason.ConnectionTimeout);

            // Utility button handlers
            _clearLoginFormButton.Click += ClearLoginFormButton_Click;
            // This button is not touched by UpdateUI, so clearing results works even before
            // Initialize.
            _clearResultsButton.Click += ClearResultsButton_Click;
        }

        #endregion

        /// <summary>
        /// Simulates a specific login state
        /// </summary>
        /// <param name="reason">The login reason to simulate</param>
        /// <param name="customMessage">Optional custom message for the reason</param>
        private async void SimulateLoginState(LoginReason reason, string? customMessage = null)
        {
            // SimulateLoginState is async void, so this catch is the only place an exception from
            // the delay or from ShowLogin is handled; one escaping it would surface on the UI
            // synchronization context with no caller to catch it.
            try
            {
                if (_loginService == null)
                {
                    // Returns without touching the status label, so only the results box shows
                    // this failure.
                    AppendErrorText("Cannot simulate login state: LoginService not initialized\n");
                    return;
                }

                AppendHeaderText($"🔄 Simulating login state: {reason}\n");

                // Only the kill switch button passes a message in this control; every other reason
                // skips this line.
                if (customMessage != null)
                {
                    AppendToResults($"Custom message: {customMessage}\n");
                }

                // Add delay if enabled (for testing background window flashing)
                if (_enableDelayCheckBox.Checked)
                {
                    // With the default of 5 the loop below prints 5, 4, 3, 2, 1 and waits about
                    // five seconds in total before ShowLogin is called.
                    int delaySeconds = (int)_delaySecondsInput.Value;
                    AppendToResults($"⏱\uFE0F Delay enabled: Waiting {delaySeconds} seconds to simulate background process...\n");
                    AppendToResults($"💡 Switch to another application now to test flash window functionality!\n");

                    // Countdown with visual feedback
                    for (int i = delaySeconds; i > 0; i--)
                    {
                        AppendToResults($"⏳ {i}...\n");
                        // Awaiting the delay frees the UI thread between ticks, so the form stays
                        // responsive; nothing disables the buttons meanwhile, so a second click
                        // starts another simulation whose lines interleave with this one.
                        await System.Threading.Tasks.Task.Delay(1000);
                    }

                    AppendToResults($"🚀 Showing login form now...\n");
                }

                // Trigger the login service to show the specified state
                _loginService.ShowLogin(reason, customMessage);

                // Reached only if ShowLogin returned without throwing; it records that the call
                // was made, not what the login form displayed.
                AppendSuccessText($"✅ Successfully triggered login state: {reason}\n");
                AppendToResults("Check the login form to see the displayed message.\n");
                
                // The checkbox is read again here, so if it was toggled during the countdown this
                // hint follows its current state rather than the one that started the wait.
                if (_enableDelayCheckBox.Checked)
                {
                    AppendToResults("🎯 If you switched to another app, the login form should have flashed to get your attention!\n");
                }
                
                // A blank line separates this run from the next in the log.
                AppendToResults("\n");
            }
            catch (Exception ex)
            {
                // Logs only the exception message, and unlike the success path also sets a red
                // failure status.
                AppendErrorText($"Error simulating login state: {ex.Message}\n");
                UpdateStatus("Login state simulation failed", false);
            }
        }

        /// <summary>
        /// Handle clear login form button click
        /// </summary>
        private void ClearLoginFormButton_Click(object? sender, EventArgs e)
        {
            try
            {
                // Clears the form by asking the service for the NoReason state with no message;
                // while the service is unset the null-conditional call does nothing.
                _loginService?.ShowLogin(LoginReason.NoReason, null);
                AppendSuccessText("✅ Login form cleared\n");
                UpdateStatus("Login form cleared", true);
            }
            catch (Exception ex)
            {
                AppendErrorText($"Error clearing login form: {ex.Message}\n");
                UpdateStatus("Failed to clear login form", false);
            }
        }

        /// <summary>
        /// Handle clear results button click
        /// </summary>
        private void ClearResultsButton_Click(object? sender, EventArgs e)
        {
            // Empties only the log; the login form is not touched, and the status line is updated
            // next.
            _resultsTextBox.Clear();
            UpdateStatus("Results cleared", true);
        }

        /// <summary>
        /// Updates the status label
        /// </summary>
        /// <param name="message">Status message</param>
        /// <param name="success">Whether this is a success status</param>
        private void UpdateStatus(string message, bool success)
        {
            // Every status update also hides the progress bar, whatever the outcome.
            _statusLabel.Text = message;
            // Green marks success; red marks failure or the not-yet-ready state.
            _statusLabel.ForeColor = success ? Color.Green : Color.Red;
            _progressBar.Visible = false;
        }

        /// <summary>
        /// Updates UI state based on service availability
        /// </summary>
        private void UpdateUI()
        {
            // Readiness depends only on the login service; the feature manager is not needed
            // because the kill switch text has a fallback.
            bool servicesReady = _loginService != null;

            _simulateInitialLoginButton.Enabled = servicesReady;
            _simulateUserLogoutButton.Enabled = servicesReady;
            _simulateSessionExpiredButton.Enabled = servicesReady;
            _simulateNetworkErrorButton.Enabled = servicesReady;
            _simulateAuthFailedButton.Enabled = servicesReady;
            _simulateKillSwitchButton.Enabled = servicesReady;
            _simulateTokenRefreshFailedButton.Enabled = servicesReady;
            _simulateLoginInProgressButton.Enabled = servicesReady;
            _simulateConnectionTimeoutButton.Enabled = servicesReady;
            _clearLoginFormButton.Enabled = servicesReady;

            // Before initialization all simulation buttons and the clear-form button are disabled,
            // and the status shows a red waiting message.
            if (!servicesReady)
            {
                UpdateStatus("Waiting for initialization...", false);
                return;
            }

            UpdateStatus("Ready for login state simulation", true);
        }

        #region UI Helper Methods

        /// <summary>
        /// Thread-safe method to append text to results display
        /// </summary>
        /// <param name="text">Text to append</param>
        private void AppendToResults(string text)
        {
            // When called from another thread the method re-enters itself on the UI thread through
            // Invoke, which blocks until the append finishes, then returns so the control is never
            // touched off-thread.
            if (InvokeRequired)
            {
                Invoke(new Action<string>(AppendToResults), text);
                return;
            }

            // AppendText uses the current selection formatting, which the coloured helpers leave
            // reset to white.
            _resultsTextBox.AppendText(text);
            _resultsTextBox.ScrollToCaret();
        }

        /// <summary>
        /// Appends header text with cyan color
        /// </summary>
        /// <param name="text">Text to append</param>
        private void AppendHeaderText(string text)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(AppendHeaderText), text);
                return;
            }

            // Moving a zero-length selection to the end makes the colour and font set next apply
            // to the appended text rather than to existing text.
            _resultsTextBox.SelectionStart = _resultsTextBox.TextLength;
            _resultsTextBox.SelectionLength = 0;
            _resultsTextBox.SelectionColor = Color.Cyan;
            _resultsTextBox.SelectionFont = new Font("Consolas", 9, FontStyle.Bold);
            _resultsTextBox.AppendText(text);
            // Resetting colour and font after appending keeps later plain AppendToResults calls
            // from inheriting the cyan bold style.
            _resultsTextBox.SelectionColor = Color.White;
            _resultsTextBox.SelectionFont = new Font("Consolas", 9);
            _resultsTextBox.ScrollToCaret();
        }

        /// <summary>
        /// Appends success text with green color
        /// </summary>
        /// <param name="text">Text to append</param>
        private void AppendSuccessText(string text)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(AppendSuccessText), text);
                return;
            }

            // Same end-of-text selection step as the header helper, but only the colour changes,
            // so the text keeps the regular font restored by earlier calls.
            _resultsTextBox.SelectionStart = _resultsTextBox.TextLength;
            _resultsTextBox.SelectionLength = 0;
            _resultsTextBox.SelectionColor = Color.LimeGreen;
            _resultsTextBox.AppendText(text);
            // Restores white so the next plain append is not green.
            _resultsTextBox.SelectionColor = Color.White;
            _resultsTextBox.ScrollToCaret();
        }

        /// <summary>
        /// Appends error text with red color
        /// </summary>
        /// <param name="text">Text to append</param>
        private void AppendErrorText(string text)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(AppendErrorText), text);
                return;
            }

            _resultsTextBox.SelectionStart = _resultsTextBox.TextLength;
            _resultsTextBox.SelectionLength = 0;
            // Red marks errors; the font is not changed here.
            _resultsTextBox.SelectionColor = Color.Red;
            _resultsTextBox.AppendText(text);
            _resultsTextBox.SelectionColor = Color.White;
            _resultsTextBox.ScrollToCaret();
        }

        /// <summary>
        /// Uses the KillSwitch flag as the message when the feature manager is present and returns
        /// a non-null value; otherwise, including before Initialize, the fixed fallback text below
        /// is used.
        /// </summary>
        private string KillSwitchString => _featureManager?.GetFlag<string>(FeatureCatalog.Environment.KillSwitch)
            ?? "Service is temporarily unavailable. Please try again later.";

        #endregion
    }
}
