// Stand-in for the Windows toast notifications of CommunityToolkit.WinUI.Notifications, which is
// not served here and needs Windows: just the members that the program calls. A toast is a small
// window holding its texts; a click on it closes it and raises OnActivated.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CommunityToolkit.WinUI.Notifications
{
    public static class ToastNotificationManagerCompat
    {
        /// <summary>
        /// Raised with the toast's text when the user clicks a toast.
        /// </summary>
        public static event Action<string> OnActivated;

        internal static void Activate(string toastText)
        {
            OnActivated?.Invoke(toastText);
        }
    }

    public class ToastContentBuilder
    {
        private readonly List<string> _texts = new List<string>();

        public ToastContentBuilder AddText(string text)
        {
            _texts.Add(text);
            return this;
        }

        /// <summary>
        /// Shows the toast at the bottom right of the screen, on the calling (UI) thread.
        /// </summary>
        public void Show()
        {
            var toast = new Form
            {
                Text = "ClarifyPCIFor8x8",
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.Manual,
                Size = new Size(320, 90),
            };
            Rectangle screen = Screen.PrimaryScreen.WorkingArea;
            toast.Location = new Point(screen.Right - toast.Width, screen.Bottom - toast.Height);
            var text = new Label { Text = string.Join(Environment.NewLine, _texts), Dock = DockStyle.Fill };
            toast.Controls.Add(text);

            EventHandler activate = (sender, e) =>
            {
                toast.Close();
                ToastNotificationManagerCompat.Activate(text.Text);
            };
            toast.Click += activate;
            text.Click += activate;
            toast.Show();
        }
    }
}
