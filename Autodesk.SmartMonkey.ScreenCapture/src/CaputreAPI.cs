/*
 * Lets the user drag a rectangle over a nearly transparent overlay that spans every screen, then
 * copies that part of the screen into a BitmapSource. Start builds the overlay and wires its mouse
 * and key handlers, which all share the start point taken on the left press. The move handler
 * redraws the red selection, and the release handler settles, clamps and converts the rectangle to
 * screen coordinates, closes the overlay and defers the copy. Clamp caps the width and height, and
 * Copy grabs the pixels with GDI+ and frees the GDI handle it creates.
 */
namespace Autodesk.SmartMonkey.ScreenCapture
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using System.Windows.Threading;

    public class OnScreenCaputredEventArgs : EventArgs
    {
        public BitmapSource Image { get; set; }
    }

    /// <summary>
    /// Screen capture: Start covers the screens with a transparent window; the rectangle dragged on it is copied
    /// from the screen and handed on by OnScreenCaputred. Escape or a right click cancels.
    /// </summary>
    public class CaputreAPI
    {
        public event EventHandler<OnScreenCaputredEventArgs> OnScreenCaputred;

        /// <param name="warningPixel">the largest width or height a selection may take</param>
        /// <param name="lastSize">the size a click without dragging selects; empty for none</param>
        public void Start(int warningPixel, Size? lastSize)
        {
            // Alpha 1 keeps the overlay all but invisible while still hit-testable; with
            // AllowsTransparency a fully transparent background would let clicks pass through to
            // the windows below.
            Window window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0)),
                Topmost = true,
                ShowInTaskbar = false,
                Cursor = Cursors.Cross,
                Left = SystemParameters.VirtualScreenLeft,
                Top = SystemParameters.VirtualScreenTop,
                Width = SystemParameters.VirtualScreenWidth,
                Height = SystemParameters.VirtualScreenHeight
            };
            Canvas canvas = new Canvas();
            Rectangle selection = new Rectangle { Stroke = Brushes.Red, StrokeThickness = 1 };
            canvas.Children.Add(selection);
            window.Content = canvas;
            // Captured by the handlers below and reset on each left press, so every drag measures
            // from its own press point.
            Point start = new Point();

            // Capturing the mouse keeps move and release events coming to this window even when
            // the pointer leaves it mid-drag.
            window.MouseLeftButtonDown += (sender, e) => { start = e.GetPosition(canvas); window.CaptureMouse(); };
            window.MouseMove += (sender, e) =>
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                    return;
                // new Rect(Point, Point) normalizes the corners, so dragging up or left still
                // gives a positive size: start (100,100) and pointer (40,70) give X 40, Y 70, 60
                // by 30.
                Rect rect = Clamp(new Rect(start, e.GetPosition(canvas)), warningPixel);
                Canvas.SetLeft(selection, rect.X);
                Canvas.SetTop(selection, rect.Y);
                selection.Width = rect.Width;
                selection.Height = rect.Height;
            };
            window.MouseLeftButtonUp += (sender, e) =>
            {
                window.ReleaseMouseCapture();
                Rect rect = new Rect(start, e.GetPosition(canvas));
                // A click without a drag gives a size under 1 pixel; with lastSize 200 by 150 the
                // selection becomes 200 by 150, anchored at the click point.
                if (rect.Width < 1 && rect.Height < 1 && lastSize.HasValue && !lastSize.Value.IsEmpty)
                    rect = new Rect(start, lastSize.Value);
                // Only the size is capped and X and Y stay: with warningPixel 500, a selection of
                // 800 by 300 becomes 500 by 300 with the same top-left corner.
                rect = Clamp(rect, warningPixel);
                // Both corners in device pixels, so a scaled screen gives the whole selection.
                Point screenTopLeft = window.PointToScreen(rect.TopLeft);
                Point screenBottomRight = window.PointToScreen(rect.BottomRight);
                // A click with no usable lastSize leaves the rectangle under 1 pixel, so the
                // overlay just closes and no event is raised.
                window.Close();
                if (rect.Width >= 1 && rect.Height >= 1)
                {
                    // Copied once the closed overlay is no longer drawn on the screen.
                    window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                        OnScreenCaputred?.Invoke(this, new OnScreenCaputredEventArgs { Image = Copy(screenTopLeft, (Size)(screenBottomRight - screenTopLeft)) })));
                }
            };
            window.MouseRightButtonUp += (sender, e) => window.Close();
            window.KeyDown += (sender, e) => { if (e.Key == Key.Escape) window.Close(); };
            window.Show();
            window.Activate();
        }

        private static Rect Clamp(Rect rect, int warningPixel)
        {
            // warningPixel must not be negative, because Rect throws on a negative width or
            // height.
            return new Rect(rect.X, rect.Y, Math.Min(rect.Width, warningPixel), Math.Min(rect.Height, warningPixel));
        }

        private static BitmapSource Copy(Point screenTopLeft, Size size)
        {
            // The device-pixel size is truncated to whole pixels for the bitmap.
            using (var bitmap = new System.Drawing.Bitmap((int)size.Width, (int)size.Height))
            {
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    // Copies from the overlay's former screen position into the bitmap's origin,
                    // for the bitmap's full size.
                    graphics.CopyFromScreen((int)screenTopLeft.X, (int)screenTopLeft.Y, 0, 0, bitmap.Size);
                }
                // GetHbitmap creates a new GDI bitmap, and the finally block frees it even when
                // the conversion throws.
                IntPtr handle = bitmap.GetHbitmap();
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(handle);
                }
            }
        }

        /// <summary>
        /// gdi32's DeleteObject releases the GDI handle that GetHbitmap returned.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr handle);
    }
}
