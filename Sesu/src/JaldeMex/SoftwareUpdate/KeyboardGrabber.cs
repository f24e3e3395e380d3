using System;
using System.Windows.Input;
using System.Windows.Interop;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Grabs the special key (Ctrl+Alt+Shift+S) system-wide, so it also reaches the application
    /// while its window is hidden. The hot key is registered on the main window when the first
    /// handler subscribes.
    /// </summary>
    internal static class KeyboardGrabber
    {
        private const int HotKeyId = 0x5345;

        private static EventHandler _specialKeyPressed;
        private static HwndSource _source;

        /// <summary>
        /// Raised on the UI thread each time the special key is pressed.
        /// </summary>
        public static event EventHandler SpecialKeyPressed
        {
            add
            {
                RegisterHotKey();
                _specialKeyPressed += value;
            }
            remove { _specialKeyPressed -= value; }
        }

        private static void RegisterHotKey()
        {
            if (_source != null || MainWindow.Instance == null)
            {
                return;
            }

            IntPtr handle = MainWindow.Instance.GetWindowHandle();
            _source = HwndSource.FromHwnd(handle);
            _source.AddHook(WndProc);
            if (!NativeMethods.RegisterHotKey(handle, HotKeyId, NativeMethods.ModControl | NativeMethods.ModAlt | NativeMethods.ModShift, (uint)KeyInterop.VirtualKeyFromKey(Key.S)))
            {
                Global.Log.Warn("KeyboardGrabber: the special key could not be registered");
            }
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WmHotKey && wParam.ToInt32() == HotKeyId)
            {
                var handler = _specialKeyPressed;
                if (handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
