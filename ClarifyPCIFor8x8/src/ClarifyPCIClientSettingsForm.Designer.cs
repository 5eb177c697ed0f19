using System.Drawing;

namespace ClarifyPCIFor8x8;

partial class ClarifyPCIClientSettingsForm
{
    private System.ComponentModel.IContainer components = null;
    private Label emailAddressLabel;
    private TextBox emailAddressTextBox;
    private Button saveButton;
    private Button pauseButton;
    private Button resumeButton;
    private Label statusLabel;
    private NotifyIcon notifyIcon;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        emailAddressLabel = new Label { Text = "Email address", Location = new Point(12, 15), AutoSize = true };
        emailAddressTextBox = new TextBox { Location = new Point(110, 12), Width = 230 };
        saveButton = new Button { Text = "Save", Location = new Point(350, 10) };
        pauseButton = new Button { Text = "Pause", Location = new Point(110, 45) };
        resumeButton = new Button { Text = "Resume", Location = new Point(195, 45) };
        statusLabel = new Label { Location = new Point(12, 85), Width = 410 };
        notifyIcon = new NotifyIcon(components) { Text = "ClarifyPCIFor8x8", Visible = true };

        saveButton.Click += saveButton_Click;
        pauseButton.Click += pauseButton_Click;
        resumeButton.Click += resumeButton_Click;
        notifyIcon.DoubleClick += notifyIcon_DoubleClick;

        ClientSize = new Size(440, 115);
        Controls.AddRange(new Control[] { emailAddressLabel, emailAddressTextBox, saveButton, pauseButton, resumeButton, statusLabel });
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        Text = "ClarifyPCI for 8x8 Settings";
    }
}
