using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace CSViewer
{
    /// <summary>
    /// The picture of the remote screen, written by the reading thread and painted by the window.
    /// </summary>
    public class ScreenBuffer
    {
        // a 24-bit bitmap shows black on a window under Mono; a 32-bit one written as 24-bit draws right
        private Bitmap m_image;

        public ScreenBuffer(Size sz)
        {
            m_image = new Bitmap(sz.Width, sz.Height, PixelFormat.Format32bppRgb);
        }

        public Image RemoteScreen { get { return m_image; } }

        /// <summary>
        /// Copies pixels, three bytes each (blue, green, red), row by row into the rectangle r.
        /// </summary>
        public void CopyBlock(byte[] pixels, Rectangle r)
        {
            // Parts of r outside the picture are dropped; if nothing is left, no lock is taken.
            Rectangle c = Rectangle.Intersect(r, new Rectangle(Point.Empty, m_image.Size));
            if (c.Width <= 0 || c.Height <= 0) return;
            // the Monitor that Screen holds while it draws the picture
            lock (Connection2.rwLock)
            {
                BitmapData bd = m_image.LockBits(c, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                for (int y = 0; y < c.Height; y++)
                {
                    // The source keeps r's full width: with r.X = -2 and r.Width = 10, clipped row
                    // y starts at byte (y*10 + 2)*3.
                    int from = ((c.Y - r.Y + y) * r.Width + (c.X - r.X)) * 3;
                    // Rows are copied one by one because Stride can be larger than Width*3.
                    Marshal.Copy(pixels, from, new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), c.Width * 3);
                }
                m_image.UnlockBits(bd);
            }
        }
    }
}
