/*
 * Reads primary screen size and a visual's device scale from WPF.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace JaldeMex.BrandIdentity.Common.Helpers
{
    public static class ScreenHelper
    {
        public static Size GetScreenSize(bool includeTaskbar = false)
        {
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            double workingHeight = SystemParameters.WorkArea.Height;

            // Width is always the full screen width; height excludes the taskbar's area unless
            // includeTaskbar is true.
            return new Size(screenWidth, includeTaskbar ? screenHeight : workingHeight);
        }

        public static Size GetDpi(Visual reference)
        {
            PresentationSource source = PresentationSource.FromVisual(reference);

            // A visual not shown in a window has no source; it gets the scale of the default dpi.
            if (source == null)
            {
                return new Size(1.0, 1.0);
            }

            // M11 and M22 scale device-independent units to device pixels horizontally and
            // vertically, e.g. 1.5 at 144 dpi.
            return new Size(source.CompositionTarget.TransformToDevice.M11, source.CompositionTarget.TransformToDevice.M22);
        }
    }
}
