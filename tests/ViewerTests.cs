using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;
using static CSViewer.Tests.Device;
using static CSViewer.Tests.Session;

namespace CSViewer.Tests
{
    public class ViewerTests
    {
        [Fact]
        public void DeviceButtonsSendTheirCommands()
        {
            using (Session s = new Session())
            {
                foreach (string b in new[] { "btnResyncMouse", "btnReleaseCSA", "btnDetectVideo", "btnOptimizeVideo", "btnReloadScreen" })
                    s.Get<Button>(b).PerformClick();
                // All five buttons' commands are matched as one unbroken sequence, so the click
                // order matters.
                Until(() => s.Peer.Got((byte)'r', 1, (byte)'r', (byte)'r', 1, (byte)'m', (byte)'r', 1, (byte)'d',
                    (byte)'r', 1, (byte)'a', (byte)'i', 1, 1));
            }
        }

        [Fact]
        public void LedsFollowTheDevice()
        {
            using (Session s = new Session())
            {
                // 5 sets bits 0 and 2, Num Lock and Scroll Lock, with Caps Lock off.
                s.Peer.Send(Msg('L', 5));
                Until(() => s.Get<Label>("ledNumLock").BackColor == Global.ColorLEDOn);
                Assert.Equal(Global.ColorLEDOn, s.Get<Label>("ledScrollLock").BackColor);
                Assert.Equal(Global.ColorLEDOff, s.Get<Label>("ledCapsLock").BackColor);
                // 2 sets only bit 1, Caps Lock.
                s.Peer.Send(Msg('L', 2));
                Until(() => s.Get<Label>("ledCapsLock").BackColor == Global.ColorLEDOn);
                Assert.Equal(Global.ColorLEDOff, s.Get<Label>("ledNumLock").BackColor);
            }
        }

        [Fact]
        public void AlertAndSystemMessagesPopUp()
        {
            using (Session s = new Session())
            {
                var alert = Answer("Alert", DialogResult.OK);
                s.Peer.Send(Msg('A', "Disk almost full"));
                Until(() => alert() == "Disk almost full");
                var system = Answer("System", DialogResult.OK);
                s.Peer.Send(Msg('S', "Firmware ready"));
                Until(() => system() == "Firmware ready");
            }
        }

        [Fact]
        public void TransferSpeedShowsKilobytesAndFramesPerSecond()
        {
            using (Session s = new Session())
            {
                s.Peer.Send(Msg('j'));
                // Speed uses digits with dots or commas; the frame count must be at least 1.
                Until(() => Regex.IsMatch(s.Get<Label>("lblSpeed").Text, @"^[\d.,]+ kb/s [1-9]\d* f/s$"));
            }
        }
    }
}
