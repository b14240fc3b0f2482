/*
 * About dialog that shows the product name and version, links to the website, and checks for
 * updates. On its first activation it asks the install manager whether an update exists. The
 * answer turns the build-information label into either a clickable update trigger or a fixed
 * status message. Clicking that label either schedules an update for the next restart, when
 * updates are supported, or opens the download page in the browser.
 */
#region

using System.ComponentModel;
using System.Diagnostics;
using Raldevan.Assistant.Properties;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Views;
using Raldevan.Interop;

#endregion

namespace Raldevan.Assistant.Forms;

public class AboutBoxForm : BaseForm, IAboutBoxFormView
{
    private readonly IInstallManager _installManager;
    /// <summary>
    /// Set before the first update check and never reset, so each form instance queries for updates
    /// at most once.
    /// </summary>
    private bool _checkForUpdateStarted;
    
    #region Instance Variables

    private IContainer? components;
    private PictureBox logoPictureBox = null!;
    private Label labelRaldevanAssistant = null!;
    private Label labelVersion = null!;
    private Label labelWebSite = null!;
    private Label labelBuildInformationTitle = null!;
    private Label buildInformationLabel = null!;
    private Label LabelCopyRight = null!;
    private Label distributionType = null!;

    #endregion

    public AboutBoxForm( IStatusManager statusManager,
                         IInstallManager installManager,
                         IVersionInformation verInfo,
                         IStaThreadManager staThreadManager )
        : base(statusManager, null, staThreadManager, null)
    {
        _installManager       = installManager;
        InitializeComponent();
        Text                  = "About " + verInfo.Product;
        labelVersion.Text     = "Version " + verInfo.AboutBoxVersion;
        // Assigned after InitializeComponent, so it overrides the designer's CenterParent.
        StartPosition         = FormStartPosition.CenterScreen;
    }
    
    
#region Methods
    public void ShowModal()
    {
        ShowDialog();
    }
    
    protected override void OnFormClosing( FormClosingEventArgs e )
    {
        // Base handlers get a fresh args object with CloseReason.None and Cancel false rather than
        // e, so they never see the real close reason.
        var closingArgs = new FormClosingEventArgs( CloseReason.None, false );
        base.OnFormClosing( closingArgs );
    }

    private void AboutBoxForm_Paint( object sender, PaintEventArgs e )
    {
        // The logo size goes through the same scaling helper as its position, and its X and Y are
        // read back as width and height.
        var logoSize = CalculateScaledPoint( 51, 37 );
        DrawImage( e, Resources.WhiteLogo, CalculateScaledPoint( 54, 53 ), logoSize.X, logoSize.Y, false );
    }

    private void labelWebSite_Click( object? sender, EventArgs e )
    {
        // UseShellExecute must be true for Process.Start to hand a URL to the default browser;
        // with it false, starting a URL fails.
        var psi = new ProcessStartInfo { FileName        = "https://www.raldevan.example/",
                                         UseShellExecute = true };
        Process.Start( psi );

    }

    async void buildInformationLabel_Click( object? sender, EventArgs e )
    {
        try
        {
            if ( _installManager.IsUpdateSupported() )
            {
                // The label is made non-clickable and its handler detached before awaiting, so
                // repeated clicks cannot start a second apply.
                buildInformationLabel.Text = "Relaunch to update...";
                buildInformationLabel.Font = new Font(buildInformationLabel.Font, buildInformationLabel.Font.Style & ~FontStyle.Underline);
                buildInformationLabel.Cursor = Cursors.Default;
                buildInformationLabel.Click -= buildInformationLabel_Click;

                try
                {
                    // Any exception from the apply step is caught here, leaving the label showing
                    // the relaunch text.
                    await _installManager.ApplyUpdateAsync(applyOnRestart: true);
                }
                catch
                {
                }
                return;
            }

            // Without in-app update support, the user is sent to the download page instead.
            var psi = new ProcessStartInfo
            {
                FileName        = "https://download.raldevan.example/installer/windows/index.html",
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        catch ( Exception ex )
        {
            // _logger comes from the base form and may be null, hence the null-conditional call.
            _logger?.Error("Failed to check for updates", ex, "buildInformationLabel_Click");
        }
    }

    private async void AboutBoxForm_Activated(object? sender, EventArgs e)
    {
        try
        {
            // Avoid concurrent update checks if Activated fires multiple times
            if (_checkForUpdateStarted)
                return;

            // The flag is set before the await, so an Activated event fired during the check
            // returns early.
            _checkForUpdateStarted = true;
            var (available, version, url) = await _installManager.IsUpdateAvailableAsync();
            if (available)
            {
                // The label stays underlined and clickable, so a click goes to
                // buildInformationLabel_Click.
                buildInformationLabel.Text = "Update Available: " + version;
            }
            else
            {
                buildInformationLabel.Text = "You're up to date";
                buildInformationLabel.Font = new Font(buildInformationLabel.Font,
                                                buildInformationLabel.Font.Style & ~FontStyle.Underline);
                buildInformationLabel.Cursor = Cursors.Default;
                buildInformationLabel.Click -= buildInformationLabel_Click;
            }
        }
        catch (Exception ex)
        {
            _logger?.Error("Failed to check for updates on activate", ex, "AboutBoxForm_Activated");
            // A failed check disables the label the same way as the up-to-date case, so a click
            // cannot follow an unknown state.
            buildInformationLabel.Text = "Unable to check for updates";
            buildInformationLabel.Font =
                new Font(buildInformationLabel.Font, buildInformationLabel.Font.Style & ~FontStyle.Underline);
            buildInformationLabel.Cursor = Cursors.Default;
            buildInformationLabel.Click -= buildInformationLabel_Click;
        }
        finally
        {
            // The early return above is inside the try, so this finally runs on every activation
            // and refreshes the distribution type each time.
            distributionType.Text = $"Distribution Type: {_installManager.GetInstallationType()}";
        }
    }

#endregion

#region " Windows Form Designer generated code "

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components is not null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.logoPictureBox = new PictureBox();
        this.labelRaldevanAssistant = new Label();
        this.labelVersion = new Label();
        this.labelWebSite = new Label();
        this.labelBuildInformationTitle = new Label();
        this.buildInformationLabel = new Label();
        this.LabelCopyRight = new Label();
        this.distributionType = new Label();
        ((ISupportInitialize)this.logoPictureBox).BeginInit();
        this.SuspendLayout();

        // logoPictureBox
        this.logoPictureBox.BackColor = Color.Transparent;
        this.logoPictureBox.Dock = DockStyle.Bottom;
        this.logoPictureBox.Image = Resources.Illo__Left;

        this.logoPictureBox.Location = new Point(0, 366);
        this.logoPictureBox.Margin = new Padding(0);
        this.logoPictureBox.Name = "logoPictureBox";
        this.logoPictureBox.Size = new Size(796, 344);
        this.logoPictureBox.TabIndex = 12;
        this.logoPictureBox.TabStop = false;

        // labelRaldevanAssistant
        this.labelRaldevanAssistant.Anchor = AnchorStyles.Top;
        this.labelRaldevanAssistant.AutoSize = true;
        this.labelRaldevanAssistant.BackColor = Color.Transparent;
        this.labelRaldevanAssistant.Font = new Font("Segoe UI", 18F);
        this.labelRaldevanAssistant.ForeColor = Color.White;

        this.labelRaldevanAssistant.Location = new Point(262, 74);
        this.labelRaldevanAssistant.Margin = new Padding(0);
        this.labelRaldevanAssistant.Name = "labelRaldevanAssistant";
        this.labelRaldevanAssistant.Size = new Size(355, 73);
        this.labelRaldevanAssistant.TabIndex = 0;
        this.labelRaldevanAssistant.Text = "Raldevan Assistant";
        this.labelRaldevanAssistant.TextAlign = ContentAlignment.MiddleLeft;
        this.labelRaldevanAssistant.UseCompatibleTextRendering = true;
        this.labelRaldevanAssistant.UseMnemonic = false;

        // labelVersion
        this.labelVersion.AutoSize = true;
        this.labelVersion.BackColor = Color.Transparent;
        this.labelVersion.Font = new Font("Segoe UI", 10F);
        this.labelVersion.ForeColor = Color.FromArgb(174, 174, 174);

        this.labelVersion.Location = new Point(274, 138);
        this.labelVersion.Margin = new Padding(0);
        this.labelVersion.Name = "labelVersion";
        this.labelVersion.Size = new Size(100, 42);
        this.labelVersion.TabIndex = 1;
        this.labelVersion.Text = "Version";
        this.labelVersion.TextAlign = ContentAlignment.MiddleLeft;
        this.labelVersion.UseCompatibleTextRendering = true;

        // labelWebSite
        this.labelWebSite.AutoSize = true;
        this.labelWebSite.BackColor = Color.Transparent;
        this.labelWebSite.Cursor = Cursors.Hand;
        this.labelWebSite.Font = new Font("Segoe UI", 10F, FontStyle.Underline);
        this.labelWebSite.ForeColor = Color.FromArgb(174, 174, 174);

        this.labelWebSite.Location = new Point(274, 180);
        this.labelWebSite.Margin = new Padding(0);
        this.labelWebSite.Name = "labelWebSite";
        this.labelWebSite.Size = new Size(200, 42);
        this.labelWebSite.TabIndex = 2;
        this.labelWebSite.Text = "Official Website";
        this.labelWebSite.TextAlign = ContentAlignment.MiddleLeft;
        this.labelWebSite.UseCompatibleTextRendering = true;
        this.labelWebSite.Click += labelWebSite_Click;

        // labelBuildInformationTitle
        this.labelBuildInformationTitle.AutoSize = true;
        this.labelBuildInformationTitle.BackColor = Color.Transparent;
        this.labelBuildInformationTitle.Font = new Font("Segoe UI", 14F);
        this.labelBuildInformationTitle.ForeColor = Color.White;

        this.labelBuildInformationTitle.Location = new Point(262, 256);
        this.labelBuildInformationTitle.Margin = new Padding(0);
        this.labelBuildInformationTitle.Name = "labelBuildInformationTitle";
        this.labelBuildInformationTitle.Size = new Size(308, 58);
        this.labelBuildInformationTitle.TabIndex = 3;
        this.labelBuildInformationTitle.Text = "Build Information";
        this.labelBuildInformationTitle.TextAlign = ContentAlignment.MiddleLeft;
        this.labelBuildInformationTitle.UseCompatibleTextRendering = true;

        // buildInformationLabel
        this.buildInformationLabel.AutoSize = true;
        this.buildInformationLabel.BackColor = Color.Transparent;
        this.buildInformationLabel.Cursor = Cursors.Hand;
        this.buildInformationLabel.Font = new Font("Segoe UI", 10F, FontStyle.Underline);
        this.buildInformationLabel.ForeColor = Color.FromArgb( 174, 174, 174);

        this.buildInformationLabel.Location = new Point(274, 306);
        this.buildInformationLabel.Margin = new Padding(0);
        this.buildInformationLabel.Name = "buildInformationLabel";
        this.buildInformationLabel.Size = new Size(247, 42);
        this.buildInformationLabel.TabIndex = 4;
        this.buildInformationLabel.Text = "Check for updates...";
        this.buildInformationLabel.TextAlign = ContentAlignment.MiddleLeft;
        this.buildInformationLabel.UseCompatibleTextRendering = true;
        this.buildInformationLabel.Click += buildInformationLabel_Click;

        // LabelCopyRight
        this.LabelCopyRight.AutoSize = true;
        this.LabelCopyRight.BackColor = Color.Transparent;
        this.LabelCopyRight.Font = new Font("Segoe UI", 9.0F);
        this.LabelCopyRight.ForeColor = Color.FromArgb( 174, 174, 174);

        this.LabelCopyRight.Location = new Point(274, 410);
        this.LabelCopyRight.Margin = new Padding(0);
        this.LabelCopyRight.Name = "LabelCopyRight";
        this.LabelCopyRight.Size = new Size(377, 38);
        this.LabelCopyRight.TabIndex = 5;
        this.LabelCopyRight.Text = "© 2024 Raldevan. All rights reserved.";
        this.LabelCopyRight.TextAlign = ContentAlignment.MiddleLeft;
        this.LabelCopyRight.UseCompatibleTextRendering = true;

        // distributionType
        this.distributionType.AutoSize = true;
        this.distributionType.BackColor = Color.Transparent;
        this.distributionType.Font = new Font("Segoe UI", 10F);
        this.distributionType.ForeColor = Color.FromArgb(174, 174, 174);

        this.distributionType.Location = new Point(274, 356);
        this.distributionType.Margin = new Padding(0);
        this.distributionType.Name = "distributionType";
        this.distributionType.Size = new Size(309, 42);
        this.distributionType.TabIndex = 14;
        this.distributionType.Text = "Distribution Type: debug";
        this.distributionType.TextAlign = ContentAlignment.MiddleLeft;
        this.distributionType.UseCompatibleTextRendering = true;

        // AboutBoxForm
        this.AutoScaleDimensions = new SizeF(192F, 192F);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.BackColor = Color.Black;
        this.ClientSize = new Size(796, 710);
        this.Controls.Add(this.distributionType);
        this.Controls.Add(this.LabelCopyRight);
        this.Controls.Add(this.buildInformationLabel);
        this.Controls.Add(this.labelBuildInformationTitle);
        this.Controls.Add(this.labelWebSite);
        this.Controls.Add(this.labelVersion);
        this.Controls.Add(this.labelRaldevanAssistant);
        this.Controls.Add(this.logoPictureBox);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.Margin = new Padding(8, 6, 8, 6);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "AboutBoxForm";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "";
        this.Activated += AboutBoxForm_Activated;
        this.Paint += AboutBoxForm_Paint;
        ((ISupportInitialize)this.logoPictureBox).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

#endregion

    #region IView Interface


    /// <summary>
    /// Explicit interface member that exposes the control's Visible state to the view interface.
    /// </summary>
    bool IAboutBoxFormView.Visible => Visible;
    #endregion
}
