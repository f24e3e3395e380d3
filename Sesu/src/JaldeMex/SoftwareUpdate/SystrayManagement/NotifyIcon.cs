using System;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace JaldeMex.SoftwareUpdate.SystrayManagement
{
    /// <summary>
    /// Whether the tray icon is shown.
    /// </summary>
    public enum NotifyIconVisibility
    {
        Visible,
        AlwaysHidden
    }

    /// <summary>
    /// The tray icon of the application: a Windows Forms NotifyIcon driven with WPF types (the
    /// icon image, the context menu and the mouse event).
    /// </summary>
    public class NotifyIcon
    {
        /// <summary>
        /// Windows Forms refuses tooltip texts longer than this.
        /// </summary>
        private const int MaxTextLength = 63;

        private readonly System.Windows.Forms.NotifyIcon _notifyIcon = new System.Windows.Forms.NotifyIcon();
        private NotifyIconVisibility _iconVisibility = NotifyIconVisibility.AlwaysHidden;
        private BitmapFrame _icon;
        private string _text = string.Empty;

        public NotifyIcon()
        {
            _notifyIcon.MouseUp += HandlerNotifyIconMouseUp;
        }

        /// <summary>
        /// Raised when the icon is clicked with the left mouse button.
        /// </summary>
        public event MouseButtonEventHandler MouseLeftButtonUp;

        public NotifyIconVisibility IconVisibility
        {
            get { return _iconVisibility; }
            set
            {
                _iconVisibility = value;
                _notifyIcon.Visible = value == NotifyIconVisibility.Visible;
            }
        }

        /// <summary>
        /// The image shown in the tray; null shows no image.
        /// </summary>
        public BitmapFrame Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                _notifyIcon.Icon = value == null ? null : ToDrawingIcon(value);
            }
        }

        /// <summary>
        /// The tooltip; the tray shows at most its first 63 characters.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                _notifyIcon.Text = _text.Length > MaxTextLength ? _text.Substring(0, MaxTextLength) : _text;
            }
        }

        /// <summary>
        /// The menu opened by a right click on the icon.
        /// </summary>
        public System.Windows.Controls.ContextMenu ContextMenu { get; set; }

        private void HandlerNotifyIconMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                var handler = MouseLeftButtonUp;
                if (handler != null)
                {
                    handler(this, new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left) { RoutedEvent = UIElement.MouseLeftButtonUpEvent });
                }
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
            }
        }

        private static System.Drawing.Icon ToDrawingIcon(BitmapFrame image)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(image);
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                using (var bitmap = new System.Drawing.Bitmap(stream))
                {
                    return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
                }
            }
        }
    }
}
