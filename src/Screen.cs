using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

namespace CSViewer
{
    /// <summary>
    /// The remote screen: shows the device's picture at the viewer's scale and sends the keyboard
    /// and the mouse on it to the device.
    /// </summary>
    public class Screen : System.Windows.Forms.UserControl
    {
        // cmbQuality's entries, from best quality to best speed
        private static readonly InterpolationMode[] ipModes = {
            InterpolationMode.HighQualityBicubic, InterpolationMode.HighQualityBilinear,
            InterpolationMode.Bilinear, InterpolationMode.NearestNeighbor };
        private static readonly PixelOffsetMode[] poModes = {
            PixelOffsetMode.HighQuality, PixelOffsetMode.HighQuality,
            PixelOffsetMode.HighSpeed, PixelOffsetMode.HighSpeed };

        private Viewer viewer;
        private Connection2 m_conn = null;
        private string m_message = null;
        private int m_buttons = 0;
        private Random m_random = new Random();
        private Bitmap m_idle = null;           // the picture while no connection holds one
        private int m_repaintPending = 0;

        public event EventHandler MouseIn;
        public event EventHandler MouseOut;

        public Screen(Viewer v)
        {
            viewer = v;
            BackColor = Color.Black;
            Cursor = Global.LOCAL_CURSOR;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            viewer.ScaleChange += new EventHandler(viewer_ScaleChange);
            viewer.DrawModeChange += new EventHandler(viewer_DrawModeChange);
        }

        public Connection2 KVMConnection
        {
            get { return m_conn; }
            set { m_conn = value; repaint(); }
        }
        public bool VideoError
        {
            get { return Global.VideoError; }
            set { Global.VideoError = value; }
        }
        public int PercentChanged
        {
            get { return viewer.percentChanged; }
            set { viewer.percentChanged = value; }
        }

        public void SetScreenMessageOn(string msg)
        {
            m_message = msg;
            repaint();
        }
        public void SetScreenMessageOff()
        {
            m_message = null;
            repaint();
        }

        public void blankScreen()
        {
            fillBlock(Color.FromArgb(Global.ColorBlank, Global.ColorBlank, Global.ColorBlank),
                new Rectangle(0, 0, Global.MAX_WIDTH, Global.MAX_HEIGHT));
        }

        /// <summary>
        /// Decodes one rectangle of the device into the picture, through the connection.
        /// </summary>
        public bool updateRectangle(int mode, byte[] buf, Rectangle r)
        {
            Connection2 conn = m_conn;
            return conn != null && conn.updateVideo(mode, buf, r);
        }

        /// <summary>
        /// End of a frame: shows the picture.
        /// </summary>
        public void updateRectangle()
        {
            repaint();
        }

        /// <summary>
        /// Draws a block of a random colour at a random place; returns its size in bytes.
        /// </summary>
        public int GenScreenBlock()
        {
            Rectangle sr = viewer.ScreenRect;
            int w = m_random.Next(8, 128), h = m_random.Next(8, 128);
            Rectangle r = new Rectangle(m_random.Next(sr.Width - w), m_random.Next(sr.Height - h), w, h);
            fillBlock(Color.FromArgb(m_random.Next(256), m_random.Next(256), m_random.Next(256)), r);
            return w * h * 3;
        }

        /// <summary>
        /// Writes the remote picture to a file.
        /// </summary>
        public void takeSnapshot()
        {
            Image img = picture();
            if (img == null) return;
            string file = "snapshot-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png";
            lock (Connection2.rwLock)
            {
                using (Bitmap b = ((Bitmap)img).Clone(viewer.ScreenRect, PixelFormat.Format32bppRgb))
                    b.Save(file, ImageFormat.Png);
            }
            viewer.SetStatus("Snapshot written to " + file);
        }

        private Image picture()
        {
            Connection2 conn = m_conn;
            return conn != null ? conn.RemoteScreen : m_idle;
        }

        private void fillBlock(Color c, Rectangle r)
        {
            if (picture() == null)
                m_idle = new Bitmap(Global.MAX_WIDTH, Global.MAX_HEIGHT, PixelFormat.Format32bppRgb);
            lock (Connection2.rwLock)
            {
                using (Graphics g = Graphics.FromImage(picture()))
                using (SolidBrush b = new SolidBrush(c))
                    g.FillRectangle(b, r);
            }
            repaint();
        }

        // other threads ask the window's thread to repaint, once for as many asks as come meanwhile
        private void repaint()
        {
            if (!InvokeRequired)
                Invalidate();
            else if (Interlocked.Exchange(ref m_repaintPending, 1) == 0)
                BeginInvoke(new MethodInvoker(delegate { m_repaintPending = 0; Invalidate(); }));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            Image img = picture();
            if (img != null)
            {
                Rectangle src = viewer.ScreenRect;
                g.InterpolationMode = viewer.ipMode;
                g.PixelOffsetMode = viewer.poMode;
                lock (Connection2.rwLock)
                {
                    g.DrawImage(img, new Rectangle(0, 0, (int)(src.Width * viewer.screenScale),
                        (int)(src.Height * viewer.screenScale)), src, GraphicsUnit.Pixel);
                }
            }
            if (m_message != null)
            {
                using (Font f = new Font(Global.MESSAGE_FONT, Global.MESSAGE_SIZE, Global.MESSAGE_STYLE))
                using (SolidBrush b = new SolidBrush(Global.MESSAGE_COLOR))
                using (StringFormat sf = new StringFormat())
                {
                    sf.Alignment = sf.LineAlignment = StringAlignment.Center;
                    g.DrawString(m_message, f, b, ClientRectangle, sf);
                }
            }
        }

        private void viewer_ScaleChange(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void viewer_DrawModeChange(object sender, EventArgs e)
        {
            int i = ((ComboBox)sender).SelectedIndex;
            viewer.ipMode = ipModes[i];
            viewer.poMode = poModes[i];
            Invalidate();
        }

        // the arrows, tab and the like go to the device, not to the focus
        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            sendKey(e, true);
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            sendKey(e, false);
        }

        private void sendKey(KeyEventArgs e, bool down)
        {
            Connection2 conn = m_conn;
            if (conn == null || !viewer.isActive) return;
            e.Handled = true;
            if (viewer.isShiftScreen)
            {
                byte[] shift = null;
                switch (e.KeyCode)
                {
                    case Keys.Left: shift = Global.cmdShiftLeft(); break;
                    case Keys.Right: shift = Global.cmdShiftRight(); break;
                    case Keys.Up: shift = Global.cmdShiftUp(); break;
                    case Keys.Down: shift = Global.cmdShiftDown(); break;
                }
                if (shift != null)
                {
                    if (down) conn.Write(shift);
                    return;
                }
            }
            conn.Write(Global.cmdKBEvent(Global.csKeyTojava(e.KeyCode), down));
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            if (MouseIn != null) MouseIn(this, e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (MouseOut != null) MouseOut(this, e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            sendMouse(e);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            m_buttons |= buttonBits(e.Button);
            sendMouse(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            m_buttons &= ~buttonBits(e.Button);
            sendMouse(e);
        }

        private static int buttonBits(MouseButtons mb)
        {
            return ((mb & MouseButtons.Left) != 0 ? 1 : 0) | ((mb & MouseButtons.Right) != 0 ? 2 : 0)
                | ((mb & MouseButtons.Middle) != 0 ? 4 : 0);
        }

        private void sendMouse(MouseEventArgs e)
        {
            Connection2 conn = m_conn;
            if (conn == null || !viewer.isActive) return;
            conn.Write(Global.cmdMouseEvent((int)(e.X / viewer.screenScale), (int)(e.Y / viewer.screenScale), m_buttons));
        }
    }
}
