// Stand-in for the tray icon of the Hardcodet.NotifyIcon.Wpf package, which is not served here:
// a FrameworkElement that owns a System.Windows.Forms.NotifyIcon, with only the members the
// client uses.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using Forms = System.Windows.Forms;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// The symbol of a balloon; the values are those of Forms.ToolTipIcon.
    /// </summary>
    public enum BalloonIcon
    {
        None,
        Info
    }

    /// <summary>
    /// An icon in the notification area: a right click opens ContextMenu, a left click runs
    /// LeftClickCommand.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private readonly Forms.NotifyIcon notifyIcon = new Forms.NotifyIcon();

        public TaskbarIcon()
        {
            notifyIcon.MouseClick += NotifyIconMouseClick;
        }

        /// <summary>
        /// The icon shown in the notification area; the tray shows nothing while it is null.
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get { return notifyIcon.Icon; }
            set
            {
                notifyIcon.Icon = value;
                notifyIcon.Visible = value != null;
            }
        }

        public ICommand LeftClickCommand { get; set; }

        private void NotifyIconMouseClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
                // The menu's own window is brought to the front so that a click elsewhere closes it.
                var source = PresentationSource.FromVisual(ContextMenu) as HwndSource;
                if (source != null)
                {
                    SetForegroundWindow(source.Handle);
                }
            }
            else if (e.Button == Forms.MouseButtons.Left && LeftClickCommand != null && LeftClickCommand.CanExecute(null))
            {
                LeftClickCommand.Execute(null);
            }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            notifyIcon.ShowBalloonTip(0, title, message, (Forms.ToolTipIcon)symbol);
        }

        /// <summary>
        /// Hides the balloon by taking the icon out of the notification area and putting it back.
        /// </summary>
        public void HideBalloonTip()
        {
            if (notifyIcon.Visible)
            {
                notifyIcon.Visible = false;
                notifyIcon.Visible = true;
            }
        }

        public void Dispose()
        {
            notifyIcon.Dispose();
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);
    }
}
