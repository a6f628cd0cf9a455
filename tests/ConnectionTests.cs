using System;
using System.Windows.Forms;
using Xunit;
using static CSViewer.Tests.Device;
using static CSViewer.Tests.Session;

namespace CSViewer.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectingSendsTheCookieTheVersionAndAFullRefresh()
        {
            using (Session s = new Session())
            {
                // The cookie "0a1b2c3d" goes out as four bytes read from its hex digits, ahead of
                // the rest of the opening.
                Until(() => s.Peer.Got(0x0a, 0x1b, 0x2c, 0x3d, (byte)'V', 1, 0x70, (byte)'r', 1, (byte)'r', (byte)'i', 1, 1));
                Until(() => s.Peer.Got((byte)'O', 0));
                Assert.Equal("Disconnect", s.Get<Button>("btnConnect").Text);
                Assert.True(s.Get<Button>("btnReloadScreen").Enabled);
            }
        }

        [Fact]
        public void NotLoggedInIsTriedThreeTimesMoreThenStops()
        {
            // Every connection is greeted with a hang-up message, so no attempt ever reaches
            // "Connected."; without waiting, the session would fail.
            using (Session s = new Session(x => x.Device.Greeting = Msg('H', "Error: user not logged in"), false))
            {
                // Four connections: the first attempt and three retries.
                Until(() => s.Device.Count == 4 && s.Status.Contains("not logged in"));
                // Waits long enough for a fifth attempt to show if the retries did not stop.
                Pump(1500);
                Assert.Equal(4, s.Device.Count);
                Assert.Equal("Connect", s.Get<Button>("btnConnect").Text);
                Assert.False(s.Get<ComboBox>("cmbSendKeys").Enabled);
            }
        }

        [Fact]
        public void HangUpShowsTheReasonAndConnectStartsAgain()
        {
            using (Session s = new Session())
            {
                // Unlike a closed stream, a hang-up message is not followed by a new connection.
                s.Peer.Send(Msg('H', "Session closed by administrator"));
                Until(() => !s.Get<Button>("btnBlankScreen").Enabled);
                // Gives any automatic reconnect time to appear before checking that only one
                // connection was made.
                Pump(500);
                Assert.Equal("Disconnected: Session closed by administrator", s.Status);
                Button connect = s.Get<Button>("btnConnect");
                Assert.Equal("Connect", connect.Text);
                Assert.Equal(1, s.Device.Count);
                connect.PerformClick();
                Until(() => s.Device.Count == 2 && s.Status == "Connected.");
            }
        }

        [Fact]
        public void DisconnectLogsOffAndConnectStartsAgain()
        {
            using (Session s = new Session())
            {
                Peer first = s.Peer;
                Button connect = s.Get<Button>("btnConnect");
                connect.PerformClick();
                // Logging off sends 'X' on the old connection; the next click must open a new one.
                Until(() => first.Got((byte)'X', 0) && s.Status == "Disconnected." && connect.Text == "Connect");
                connect.PerformClick();
                Until(() => s.Device.Count == 2 && s.Status == "Connected.");
            }
        }

        [Fact]
        public void DeviceClosingTheConnectionIsConnectedAgainEvenInAMessage()
        {
            using (Session s = new Session())
            {
                // Ends the stream between messages.
                s.Peer.EndSending();
                Until(() => s.Device.Count == 2 && s.Status == "Connected.");
                // Announces a 10-byte payload but sends only two before the stream ends, so the
                // cut comes inside a message.
                s.Peer.Send((byte)'A', 10, (byte)'a', (byte)'b');
                s.Peer.EndSending();
                Until(() => s.Device.Count == 3 && s.Status == "Connected.");
            }
        }

        [Fact]
        public void DisposingTheConnectionLogsOffAndDoesNotConnectAgain()
        {
            using (Session s = new Session())
            {
                Peer first = s.Peer;
                // Disposing alone, without the window closing, must still log off and stop
                // retrying.
                s.Viewer.conn.Dispose();
                Pump(1000);
                Assert.True(first.Got((byte)'X', 0));
                Assert.Equal(1, s.Device.Count);
            }
        }

        [Fact]
        public void ClosingTheWindowLogsOffEndsTheReadingAndDoesNotConnectAgain()
        {
            using (Session s = new Session())
            {
                Connection2 conn = s.Viewer.conn;
                object unhandled = null;
                // Catches exceptions on any thread while the window shuts down, since those would
                // not fail the test otherwise.
                UnhandledExceptionEventHandler died = (o, e) => unhandled = e.ExceptionObject;
                AppDomain.CurrentDomain.UnhandledException += died;
                s.Viewer.FindForm().Close();
                // Checked at once, with no pumping, so Close itself must have ended the reading
                // thread.
                Assert.False(conn.readingThread.IsAlive);
                Pump(1000);
                AppDomain.CurrentDomain.UnhandledException -= died;
                Assert.Null(unhandled);
                Assert.True(s.Peer.Got((byte)'X', 0));
                Assert.Equal(1, s.Device.Count);
            }
        }

        [Fact]
        public void NoDeviceShowsTheErrorAndReConnectWorksOnceItListens()
        {
            // Nothing listens here yet, so the first attempt fails.
            int port = FreePort();
            using (Session s = new Session(x => x.Viewer.port = port, false))
            {
                Button connect = s.Get<Button>("btnConnect");
                Until(() => connect.Text == "Re-Connect" && s.Status.StartsWith("Connection Error(127.0.0.1:" + port + ")"));
                // Starts listening on that same port only after the failure has been shown.
                using (Device d = new Device(port))
                {
                    connect.PerformClick();
                    Until(() => d.Count == 1 && s.Status == "Connected.");
                }
            }
        }
    }
}
