using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CSViewer;
using Xunit;

namespace CSViewer.Tests
{
    /// <summary>One connection the viewer made to the test's listener: what it sent, and a way to answer.</summary>
    public class Peer
    {
        readonly TcpClient client;
        readonly List<byte> received = new List<byte>();

        public Peer(TcpClient c)
        {
            client = c;
            // Collects everything the viewer sends. The read fails or returns 0 once either side
            // closes, and that ends the thread.
            Thread t = new Thread(delegate ()
            {
                byte[] b = new byte[65536];
                int n;
                try { while ((n = client.GetStream().Read(b, 0, b.Length)) > 0) lock (received) received.AddRange(b.Take(n)); }
                catch (Exception) { }
            });
            t.IsBackground = true;
            t.Start();
        }

        public byte[] Received { get { lock (received) return received.ToArray(); } }

        /// <summary>
        /// True if seq appears contiguously anywhere in all bytes received so far, not only in the
        /// latest ones; an empty seq is always found.
        /// </summary>
        public bool Got(params byte[] seq)
        {
            byte[] r = Received;
            for (int i = 0; i + seq.Length <= r.Length; i++)
                if (seq.SequenceEqual(r.Skip(i).Take(seq.Length))) return true;
            return false;
        }

        public void Send(params byte[] b) { client.GetStream().Write(b, 0, b.Length); }

        public void Close() { client.Close(); }

        /// <summary>Ends the stream as a device that closes cleanly does, with nothing more to send.</summary>
        public void EndSending() { client.Client.Shutdown(SocketShutdown.Send); }
    }

    /// <summary>A listener on 127.0.0.1 in the device's place.</summary>
    public class Device : IDisposable
    {
        readonly TcpListener listener;
        readonly List<Peer> peers = new List<Peer>();
        public byte[] Greeting;     // sent at once to each connection

        /// <summary>
        /// Port 0 lets the system pick a free port; read it back through Port.
        /// </summary>
        public Device(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread t = new Thread(delegate ()
            {
                try
                {
                    for (;;)
                    {
                        // The loop ends when Stop makes AcceptTcpClient throw.
                        Peer p = new Peer(listener.AcceptTcpClient());
                        // The greeting goes out before the peer is counted, so Count only rises
                        // after the greeting has been sent.
                        if (Greeting != null) p.Send(Greeting);
                        lock (peers) peers.Add(p);
                    }
                }
                catch (Exception) { }
            });
            t.IsBackground = true;
            t.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
        public int Count { get { lock (peers) return peers.Count; } }
        /// <summary>
        /// Throws while no connection has been made yet.
        /// </summary>
        public Peer Last { get { lock (peers) return peers[peers.Count - 1]; } }

        public void Dispose()
        {
            listener.Stop();
            lock (peers) foreach (Peer p in peers) p.Close();
        }

        /// <summary>
        /// The length is a single byte, so the payload must stay under 256 bytes.
        /// </summary>
        public static byte[] Msg(char id, params byte[] payload)
        {
            return new byte[] { (byte)id, (byte)payload.Length }.Concat(payload).ToArray();
        }
        public static byte[] Msg(char id, string text) { return Msg(id, Encoding.UTF8.GetBytes(text)); }

        public static byte[] Key(int key, bool down) { return Msg('K', 0, (byte)key, (byte)(down ? 1 : 0)); }

        public static byte[] Config(string keylist)
        {
            byte[] text = Encoding.UTF8.GetBytes(keylist);
            // The list text follows a 16-bit big-endian length outside the one-byte frame; 300
            // bytes gives 0x01, 0x2C.
            return Msg('O', 0, 0, (byte)(text.Length >> 8), (byte)text.Length).Concat(text).ToArray();
        }

        /// <summary>A port that nothing listens on.</summary>
        public static int FreePort()
        {
            // The port is released before return, so it can be taken again before the test uses
            // it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    /// <summary>The viewer in a window, set up as its host page and Main do, against a Device.</summary>
    public class Session : IDisposable
    {
        public readonly Device Device = new Device();
        public readonly Viewer Viewer = new Viewer();
        readonly Form form = new Form();

        public Session(Action<Session> settings = null, bool connect = true)
        {
            Viewer.machine = "127.0.0.1";
            Viewer.port = Device.Port;
            Viewer.cookies = "0a1b2c3d";
            // Runs after the defaults, so it can override them, and before start().
            if (settings != null) settings(this);
            form.ClientSize = Viewer.Size;
            form.Controls.Add(Viewer);
            form.Show();
            Viewer.start();
            // Tests assume one live connection unless they ask for none.
            if (connect) Until(() => Status == "Connected." && Device.Count == 1);
        }

        public Peer Peer { get { return Device.Last; } }
        public string Status { get { return Get<StatusBar>("statusBar1").Text; } }

        public T Get<T>(string field) { return Get<T>(Viewer, field); }

        public static T Get<T>(object o, string field)
        {
            // Reaches private fields by name; GetField gives null for a wrong name, which throws
            // here.
            return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public static void Call(object o, Type t, string method, params object[] args)
        {
            // Invoke dispatches virtually, so passing typeof(Control) still runs the override on
            // o.
            t.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        /// <summary>Runs the window's messages until cond holds; fails after 10 s.</summary>
        public static void Until(Func<bool> cond)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!cond() && DateTime.Now < end)
            {
                // The viewer's UI updates arrive as window messages on this thread, so they must
                // be pumped or cond never changes.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checked once more so the failure shows the final state.
            Assert.True(cond());
        }

        /// <summary>
        /// For checks that something does not happen: runs messages for the full time.
        /// </summary>
        public static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>Answers the next message box with this caption, on whichever thread shows it; gives its text.</summary>
        public static Func<string> Answer(string caption, DialogResult answer)
        {
            string text = null;
            // A message box blocks the thread that shows it, so a timer polls the open forms
            // instead.
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = 50;
            t.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption);
                if (box == null) return;
                t.Stop();
                text = Get<string>(box, "msgbox_text");
                // Set on the box's own thread, which may not be this one.
                box.BeginInvoke(new MethodInvoker(delegate { box.DialogResult = answer; }));
            };
            t.Start();
            return () => text;
        }

        public void Dispose()
        {
            // The viewer is stopped before its window and the listener go away.
            Viewer.stop();
            form.Dispose();
            Device.Dispose();
        }
    }
}
