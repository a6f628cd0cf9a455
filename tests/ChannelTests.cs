using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static CSViewer.Tests.Device;
using static CSViewer.Tests.Session;

namespace CSViewer.Tests
{
    public class ChannelTests
    {
        static void FourChannels(Session s)
        {
            Viewer v = s.Viewer;
            v.productType = "KX";
            v.numChannels = 4;
            v.host1 = "alpha"; v.host2 = "beta"; v.host3 = "gamma"; v.host4 = "delta";
            v.outlet1 = "A1"; v.outlet2 = "A2"; v.outlet3 = "A3"; v.outlet4 = "A4";
        }

        // the device confirms a switch to channel ch with 'c'
        static void SwitchTo(Session s, int ch)
        {
            // Channels are 1-based here; the byte on the wire is ch - 1.
            s.Peer.Send(Msg('c', (byte)(ch - 1), 0));
            Until(() => s.Viewer.CurrentChannel == ch);
        }

        [Fact]
        public void SingleChannelConnectsAndPowersChannelOne()
        {
            using (Session s = new Session())
            {
                Func<string> text = Answer("Power Control Confimation", DialogResult.Yes);
                s.Get<ComboBox>("cmbPower").SelectedIndex = 3;
                Until(() => s.Peer.Got((byte)'P', 2, 20, 1));
                // With no outlet name set, nothing stands between "outlet" and "?".
                Assert.Equal("Are you sure to TURN POWER ON at outlet ?", text());
            }
        }

        [Fact]
        public void ChannelListGoesToTheChosenChannelAndFollowsTheDevice()
        {
            using (Session s = new Session(FourChannels))
            {
                ComboBox list = Get<ComboBox>(s.Viewer.ChannelSelector, "cmbChannel");
                Assert.True(s.Viewer.ChannelSelector.Visible);
                // Entry 0 is a placeholder, so index 3 is channel 3 and goes out as byte 2.
                Assert.Equal(new[] { "-Choose one-", "1: alpha", "2: beta", "3: gamma", "4: delta" }, list.Items.Cast<string>());
                list.SelectedIndex = 3;
                Until(() => s.Peer.Got((byte)'g', 1, 2));
                // The channel changes only once the device answers with 'c'.
                Assert.Equal(0, s.Viewer.CurrentChannel);
                SwitchTo(s, 3);
                Assert.Equal("3: gamma", list.Text);
            }
        }

        [Fact]
        public void SettingTheChannelShowsItAndAShorterListStartsUnselected()
        {
            using (Session s = new Session(FourChannels))
            {
                ComboBox list = Get<ComboBox>(s.Viewer.ChannelSelector, "cmbChannel");
                s.Viewer.CurrentChannel = 3;
                Assert.Equal("3: gamma", list.Text);
                Assert.Equal(3, s.Viewer.CurrentChannel);
                // Leaves time for a 'g' to arrive; setting the channel from code must send none.
                Pump(300);
                Assert.False(s.Peer.Got((byte)'g', 1, 2));
                s.Viewer.ChannelSelector.InitChannels(new[] { null, "alpha", "beta" }, 2, new string[3]);
                Assert.Equal(0, s.Viewer.CurrentChannel);
            }
        }

        [Fact]
        public void LockAndUnlockFollowTheDevicesReplies()
        {
            using (Session s = new Session(FourChannels))
            {
                SwitchTo(s, 2);
                Button lockButton = Get<Button>(s.Viewer.ChannelSelector, "btnLock");
                lockButton.PerformClick();
                Until(() => s.Peer.Got((byte)'r', 1, (byte)'L'));
                s.Peer.Send(Msg('r', (byte)'l', 1));
                // Lock state follows the device's 'r' reply, not the click.
                Until(() => s.Viewer.ChannelSelector.ChannelLocked && lockButton.Text == "Unlock");
                lockButton.PerformClick();
                Until(() => s.Peer.Got((byte)'r', 1, (byte)'U'));
                s.Peer.Send(Msg('r', (byte)'u', 1));
                Until(() => !s.Viewer.ChannelSelector.ChannelLocked);
            }
        }

        [Fact]
        public void ViewUserOpensTheWatchersPageOfTheChannel()
        {
            string dir = Path.Combine(Path.GetTempPath(), "csviewer-browser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string seen = Path.Combine(dir, "url");
            // A script named iexplore.exe, put first on PATH, records the address it is started
            // with; the ':' separator ties this test to Unix.
            File.WriteAllText(Path.Combine(dir, "iexplore.exe"), "#!/bin/sh\necho \"$1\" > " + seen + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, "iexplore.exe")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                using (Session s = new Session(FourChannels))
                {
                    SwitchTo(s, 3);
                    Get<Button>(s.Viewer.ChannelSelector, "btnViewUser").PerformClick();
                    Until(() => File.Exists(seen) && File.ReadAllText(seen).Length > 0);
                    Assert.Equal("http://127.0.0.1/watchers.html?3", File.ReadAllText(seen).Trim());
                }
            }
            finally
            {
                // PATH is process-wide, so it is put back even when the test fails.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PowerGoesToTheCurrentChannelAndNamesItsOutlet()
        {
            using (Session s = new Session(FourChannels))
            {
                SwitchTo(s, 3);
                Func<string> text = Answer("Power Control Confimation", DialogResult.Yes);
                s.Get<ComboBox>("cmbPower").SelectedIndex = 2;
                // Index 2 sends power key 19 (off) and index 3 sends key 20 (on), each with the
                // 1-based channel.
                Until(() => s.Peer.Got((byte)'P', 2, 19, 3));
                Assert.Equal("Are you sure to TURN POWER OFF at outlet 3: A3?", text());
            }
        }

        [Fact]
        public void ColourCalibrationPanelIsFilledByTheDeviceAndSendsItsValues()
        {
            using (Session s = new Session(x => { FourChannels(x); x.Viewer.color_calibration = "yes"; }))
            {
                ADCPanel panel = s.Viewer.ADCControlPanel;
                Assert.True(panel.Visible && panel.Parent != null);
                SwitchTo(s, 2);
                // After a switch the viewer asks for that channel's ADC values, with the ADC byte
                // and the flags both 0xff and the channel zero-based.
                Until(() => s.Peer.Got((byte)'D', 10, 0, 0, 0, 0, 0, 0, 0, 0xff, 1, 0xff));
                // A negative colour offset travels as a two's-complement byte: -5 is 0xfb and -7
                // is 0xf9.
                s.Peer.Send(Msg('D', 100, 110, 120, 10, 20, 30, unchecked((byte)-5), 0, 1, 0));
                Until(() => panel.RGain == 100 && panel.ColorOffset == -5);
                Assert.Equal("ADC #1", panel.Message);

                Get<HScrollBar>(panel, "hSB_Color").Value = -7;
                Until(() => s.Peer.Got((byte)'D', 10, 100, 110, 120, 10, 20, 30, 0xf9, 0, 1, 0));

                SwitchTo(s, 3);
                Until(() => s.Peer.Got((byte)'D', 10, 0, 0, 0, 0, 0, 0, 0, 0xff, 2, 0xff));
                s.Peer.Send(Msg('D', 100, 110, 120, 10, 20, 30, 0xf9, 0, 2, 0));
                // The LED message after the 'D' gives something visible to wait on before the
                // offset is checked.
                s.Peer.Send(Msg('L', 4));
                Until(() => s.Get<Label>("ledNumLock").BackColor == Global.ColorLEDOn);
                Assert.Equal(-7, panel.ColorOffset);

                s.Get<Button>("btnConnect").PerformClick();
                Until(() => s.Status == "Disconnected.");
                Assert.False(panel.Enabled);
            }
        }
    }
}
