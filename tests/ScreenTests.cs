using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static CSViewer.Tests.Device;
using static CSViewer.Tests.Session;

namespace CSViewer.Tests
{
    public class ScreenTests
    {
        static readonly Color Red = Color.FromArgb(224, 0, 0), Green = Color.FromArgb(0, 224, 0),
            Blue = Color.FromArgb(0, 0, 192), Escape = Color.FromArgb(96, 96, 192);

        static Color At(Session s, int x, int y)
        {
            // The alpha is dropped so colours compare by RGB only.
            Color c = ((Bitmap)s.Viewer.conn.RemoteScreen).GetPixel(x, y);
            return Color.FromArgb(c.R, c.G, c.B);
        }

        // a raw rectangle of red at (10,20) 4x2, and an RLE row at (100,50): 4 green, the escape byte itself, blue
        static void Draw(Session s)
        {
            // Fields after the id are 16-bit big-endian; the first pair is 0 here and 1 for the
            // RLE rectangle.
            s.Peer.Send(Msg('R', 0, 0, 0, 10, 0, 20, 0, 4, 0, 2));
            // One byte per pixel: 8 bytes for 4x2.
            s.Peer.Send(0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07, 0x07);
            s.Peer.Send(Msg('R', 0, 1, 0, 100, 0, 50, 0, 6, 0, 1));
            s.Peer.Send(0, 0, 0, 8, 0xdb, 0, 4, 0x38, 0xdb, 0, 0, 0xc0);
            s.Peer.Send(Msg('j'));
            // Waits for the viewer's 'i' answer to 'j', after which the rectangles sent before it
            // are expected on the screen.
            Until(() => s.Peer.Got((byte)'i', 1, 0));
        }

        [Fact]
        public void VideoModeAndRawAndRleRectanglesMakeThePicture()
        {
            using (Session s = new Session())
            {
                // Width and height in two bytes each: 3*256+32 = 800 and 2*256+88 = 600.
                s.Peer.Send(Msg('N', 3, 32, 2, 88));
                Until(() => s.Viewer.screen.Size == new Size(800, 600) && s.Viewer.ScreenRect.Width == 800);
                Draw(s);
                Assert.Equal(Red, At(s, 10, 20));
                Assert.Equal(Red, At(s, 13, 21));
                // The red rectangle covers x 10 to 13, so x 14 is outside it.
                Assert.NotEqual(Red, At(s, 14, 21));
                Assert.Equal(Green, At(s, 100, 50));
                Assert.Equal(Green, At(s, 103, 50));
                Assert.Equal(Escape, At(s, 104, 50));
                Assert.Equal(Blue, At(s, 105, 50));

                s.Peer.Send(Msg('x'));
                Until(() => s.Status == "There is no video detected.");
            }
        }

        [Fact]
        public void BlankScreenClearsThePicture()
        {
            using (Session s = new Session())
            {
                Draw(s);
                s.Get<Button>("btnBlankScreen").PerformClick();
                Assert.Equal(Color.FromArgb(0, 0, 0), At(s, 10, 20));
            }
        }

        [Fact]
        public void SnapshotWritesThePictureToAFile()
        {
            using (Session s = new Session())
            {
                Draw(s);
                s.Viewer.screen.takeSnapshot();
                Until(() => s.Status.StartsWith("Snapshot written to "));
                string file = s.Status.Substring("Snapshot written to ".Length);
                using (Bitmap b = new Bitmap(file))
                {
                    Assert.Equal(s.Viewer.ScreenRect.Size, b.Size);
                    // Only the low 24 bits are compared, leaving out alpha; (12,21) lies inside
                    // the red rectangle.
                    Assert.Equal(Color.FromArgb(224, 0, 0).ToArgb() & 0xffffff, b.GetPixel(12, 21).ToArgb() & 0xffffff);
                }
                File.Delete(file);
            }
        }

        [Fact]
        public void KeysGoToTheDeviceAndShiftScreenTurnsArrowsIntoShifts()
        {
            using (Session s = new Session())
            {
                Control screen = s.Viewer.screen;
                Call(screen, typeof(Control), "OnKeyDown", new KeyEventArgs(Keys.A));
                Call(screen, typeof(Control), "OnKeyUp", new KeyEventArgs(Keys.A));
                Until(() => s.Peer.Got(Key(0x41, true)) && s.Peer.Got(Key(0x41, false)));

                s.Get<Button>("btnShiftScreen").PerformClick();
                Call(screen, typeof(Control), "OnKeyDown", new KeyEventArgs(Keys.Left));
                Until(() => s.Peer.Got((byte)'r', 1, (byte)'<'));
                // With shift screen on, the arrow becomes the 'r' command and no key 37 is sent.
                Assert.False(s.Peer.Got(Key(37, true)));
            }
        }

        [Fact]
        public void MouseGoesToTheDeviceInRemotePixelsAtTheScale()
        {
            using (Session s = new Session())
            {
                Control screen = s.Viewer.screen;
                Call(screen, typeof(Control), "OnMouseEnter", EventArgs.Empty);
                Assert.Equal(Global.ColorLEDOn, s.Get<Label>("lblRemoteFocus").BackColor);

                s.Get<HScrollBar>("hsbResizeScale").Value = 50;
                Call(screen, typeof(Control), "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 100, 40, 0));
                Call(screen, typeof(Control), "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 100, 40, 0));
                // At scale 50 the window shows half size, so (100,40) becomes (200,80); the right
                // button gives 2 on press and 0 on release.
                Until(() => s.Peer.Got((byte)'M', 5, 0, 200, 0, 80, 2, (byte)'M', 5, 0, 200, 0, 80, 0));

                Call(screen, typeof(Control), "OnMouseLeave", EventArgs.Empty);
                Assert.Equal(Global.ColorLEDOff, s.Get<Label>("lblRemoteFocus").BackColor);
            }
        }

        [Fact]
        public void QualityListSetsTheInterpolation()
        {
            using (Session s = new Session(null, false))
            {
                s.Get<ComboBox>("cmbQuality").SelectedIndex = 3;
                Assert.Equal(System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor, s.Viewer.ipMode);
                s.Get<ComboBox>("cmbQuality").SelectedIndex = 0;
                Assert.Equal(System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic, s.Viewer.ipMode);
            }
        }

        [Fact]
        public void DoubleClickOnTheControlPanelStartsAndStopsTheBlockGenerator()
        {
            using (Session s = new Session())
            {
                Panel panel = s.Get<Panel>("controlPanel");
                Call(panel, typeof(Control), "OnDoubleClick", EventArgs.Empty);
                double kbs = 0;
                // The first word of the label is read with the current culture and may hold group
                // separators.
                Until(() => double.TryParse(s.Get<Label>("lblSpeed").Text.Split(' ')[0], NumberStyles.Any, null, out kbs) && kbs > 1000);
                Call(panel, typeof(Control), "OnDoubleClick", EventArgs.Empty);
                Until(() => s.Status == "End of generating random color block.");
                Assert.False(s.Viewer.genBlock.IsAlive);
            }
        }
    }
}
