using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// Captures only the foreground window's rectangle, not the whole screen.
    /// </summary>
    internal class ScreenshotInformation : Information
    {
        private string FilePath { get; set; }
        private ImageFormat ImageFormat { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenshotInformation"/> class.
        /// Image is generated during crash to capture the application state/screen.
        /// </summary>
        /// <param name="filePath">The image file path.</param>
        /// <param name="imgFormat">The image format - Generally Png</param>
        public ScreenshotInformation(string filePath, ImageFormat imgFormat)
        {                     
            FilePath = filePath;
            ImageFormat = imgFormat;
        }

        /// <summary>
        /// Generate the image of the foreground window.
        /// </summary>
        /// <returns>Always null; the image is written to the file path</returns>
        public override Data Generate()
        {
            try
            {
                IntPtr hWnd = ProxyToNative.GetForegroundWindow();
                Generic.Rect bounds = new Generic.Rect();
                // The result is ignored; on failure bounds stay all zeros, and a 0x0 Bitmap throws
                // into the catch.
                ProxyToNative.GetWindowRect(hWnd, ref bounds);

                // Width and height come from the edges; for example, Left 100 and Right 900 give a
                // width of 800.
                Rectangle rect = new Rectangle(bounds.Left, bounds.Top, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top);
                
                using (Bitmap b = new Bitmap(rect.Width, rect.Height))
                {
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        // Copies the screen pixels, so overlapping windows appear in the image
                        // too.
                        g.CopyFromScreen(new Point(rect.Left, rect.Top), Point.Empty, rect.Size);
                    }
                    b.Save(FilePath, ImageFormat);
                }
            }
            catch (Exception)
            {
                //Failed to create Screenshot
            }
            // The image goes straight to disk; the null return makes the caller's serialize step a
            // no-op.
            return null;
        }
    }
}
