// STAND-IN for the KVM-over-IP device that CSViewer connects to; no such device can be had here.
// It listens on 127.0.0.1, checks the viewer's cookie, and speaks the device's side of the protocol
// (see CSViewer.Global and Connection2.run): a computed picture of coloured bands and a moving block,
// sent as raw and RLE rectangles of 8-bit RGB332 pixels, the keylist config, keyboard LEDs, channels,
// lock/unlock and the ADC values. It prints each message it receives. Lines typed on its input send
// what no request triggers:
//   alert <text> | system <text> | hangup <text> | novideo | mode <width> <height> | percent <n>
// Usage: mono KvmDevice.exe <port> <cookie in hex>
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class Device
{
    static string cookie;
    static Session current;

    static void Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: KvmDevice <port> <cookie in hex>");
            Environment.Exit(2);
        }
        cookie = args[1].ToLowerInvariant();
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("KVM device stand-in listening on 127.0.0.1:" + args[0]);
        Thread input = new Thread(ReadInput);
        input.IsBackground = true;
        input.Start();
        for (;;)
        {
            Session s = new Session(listener.AcceptTcpClient());
            Thread t = new Thread(s.Run);
            t.IsBackground = true;
            t.Start();
        }
    }

    static void ReadInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Session s = current;
            if (s == null) Console.WriteLine("no viewer connected");
            else s.Command(line.Trim());
        }
    }

    class Session
    {
        // RGB332 as the viewer decodes it: red in bits 0-2, green in 3-5, blue in 6-7; 0xdb is the RLE escape
        static readonly byte[] palette = { 0x07, 0x38, 0xC0, 0x3F, 0xC7, 0xF8, 0xDB, 0x00 };
        const byte ESC = 0xdb;
        const string keylist = "[keylist]\n[newitem]\"Ctrl-Alt-Del (device)\"\n[down] CONTROL ALT DELETE [up] DELETE ALT CONTROL [end]\n"
            + "[newitem]\"Num Lock\"\n[type] NUM_LOCK [end]\n[newitem]\"Caps Lock\"\n[type] CAPS_LOCK [end]\n";

        TcpClient client;
        NetworkStream ns;
        BlockingCollection<bool> requests = new BlockingCollection<bool>();
        volatile int width = 1024, height = 768, channel = 0;
        int leds = 0, blockX = 100, blockY = 100, dx = 8, dy = 6, frames = 0;
        byte[] adc = { 153, 153, 153, 32, 32, 32, 0, 0, 0, 0 };

        public Session(TcpClient c)
        {
            client = c;
            ns = c.GetStream();
        }

        public void Run()
        {
            try
            {
                byte[] got = ReadExactly(cookie.Length / 2);
                if (BitConverter.ToString(got).Replace("-", "").ToLowerInvariant() != cookie)
                {
                    Console.WriteLine("wrong cookie " + BitConverter.ToString(got) + ": hanging up");
                    Send('H', Encoding.UTF8.GetBytes("Error: user not logged in"));
                    client.Client.Shutdown(SocketShutdown.Send);
                    client.ReceiveTimeout = 5000;
                    while (ns.Read(got, 0, got.Length) > 0) { }
                    return;
                }
                Console.WriteLine("viewer logged in");
                current = this;
                Thread sender = new Thread(SendFrames);
                sender.IsBackground = true;
                sender.Start();
                SendMode();
                for (;;)
                {
                    int id = ns.ReadByte(), len = ns.ReadByte();
                    if (id < 0 || len < 0) break;
                    Handle((char)id, ReadExactly(len));
                }
            }
            catch (IOException) { }
            finally
            {
                requests.CompleteAdding();
                client.Close();
                if (current == this) current = null;
                Console.WriteLine("viewer disconnected");
            }
        }

        byte[] ReadExactly(int n)
        {
            byte[] b = new byte[n];
            for (int i = 0; i < n; )
            {
                int r = ns.Read(b, i, n - i);
                if (r <= 0) throw new IOException("closed");
                i += r;
            }
            return b;
        }

        void Handle(char id, byte[] p)
        {
            switch (id)
            {
                case 'V': Console.WriteLine("version 0x" + p[0].ToString("x2")); break;
                case 'i':
                    Console.WriteLine("update request (" + (p[0] != 0 ? "full" : "changes") + ")");
                    requests.Add(p[0] != 0);
                    break;
                case 'O':
                    Console.WriteLine("config request");
                    byte[] text = Encoding.UTF8.GetBytes(keylist);
                    byte[] o = new byte[6 + text.Length];
                    o[0] = (byte)'O'; o[1] = 4;
                    o[2] = (byte)(text.Length >> 24); o[3] = (byte)(text.Length >> 16);
                    o[4] = (byte)(text.Length >> 8); o[5] = (byte)text.Length;
                    text.CopyTo(o, 6);
                    Write(o);
                    break;
                case 'K':
                    int key = (p[0] << 8) | p[1];
                    Console.WriteLine("key " + key + " (0x" + key.ToString("x") + ") " + (p[2] != 0 ? "down" : "up"));
                    int bit = key == 145 ? 1 : key == 20 ? 2 : key == 144 ? 4 : 0;
                    if (p[2] != 0 && bit != 0)
                    {
                        leds ^= bit;
                        Send('L', new byte[] { (byte)leds });
                    }
                    break;
                case 'M':
                    Console.WriteLine("mouse x=" + ((p[0] << 8) | p[1]) + " y=" + ((p[2] << 8) | p[3]) + " buttons=" + p[4]);
                    break;
                case 'P':
                    string what = p[0] == 18 ? "cycle" : p[0] == 19 ? "off" : p[0] == 20 ? "on" : p[0] == 21 ? "off all" : "?";
                    Console.WriteLine("power " + what + " (key " + p[0] + ") channel " + p[1]);
                    break;
                case 'r':
                    Console.WriteLine("misc command '" + (char)p[0] + "'");
                    if (p[0] == 'L') Send('r', new byte[] { (byte)'l', 1 });
                    if (p[0] == 'U') Send('r', new byte[] { (byte)'u', 1 });
                    break;
                case 'g':
                    Console.WriteLine("goto channel " + (p[0] + 1));
                    channel = p[0];
                    Send('c', new byte[] { p[0], 0 });
                    requests.Add(true);
                    break;
                case 'D':
                    Console.WriteLine("ADC gain " + p[0] + "," + p[1] + "," + p[2] + " offset " + p[3] + "," + p[4] + "," + p[5]
                        + " color " + (sbyte)p[6] + " adc " + p[7] + " channel " + p[8] + " flags " + p[9]);
                    if (p[7] == 0xff && p[9] == 0xff)
                    {
                        adc[8] = p[8];
                        Send('D', adc);
                    }
                    else
                    {
                        Array.Copy(p, adc, 7);
                        adc[8] = p[8];
                    }
                    break;
                case 'X': Console.WriteLine("logoff"); break;
                default: Console.WriteLine("message '" + id + "' length " + p.Length); break;
            }
        }

        public void Command(string line)
        {
            string[] w = line.Split(new char[] { ' ' }, 2);
            string arg = w.Length > 1 ? w[1] : "";
            switch (w[0])
            {
                case "alert": Send('A', Encoding.UTF8.GetBytes(arg)); break;
                case "system": Send('S', Encoding.UTF8.GetBytes(arg)); break;
                case "hangup": Send('H', Encoding.UTF8.GetBytes(arg)); break;
                case "novideo": Send('x', new byte[0]); break;
                case "percent": Send('p', new byte[] { byte.Parse(arg) }); break;
                case "mode":
                    string[] wh = arg.Split(' ');
                    width = int.Parse(wh[0]);
                    height = int.Parse(wh[1]);
                    SendMode();
                    break;
                default: Console.WriteLine("commands: alert <text>, system <text>, hangup <text>, novideo, mode <w> <h>, percent <n>"); break;
            }
        }

        void SendMode()
        {
            Send('N', new byte[] { (byte)(width >> 8), (byte)width, (byte)(height >> 8), (byte)height });
        }

        void Send(char id, byte[] payload)
        {
            byte[] m = new byte[2 + payload.Length];
            m[0] = (byte)id;
            m[1] = (byte)payload.Length;
            payload.CopyTo(m, 2);
            Write(m);
        }

        void Write(byte[] b)
        {
            try
            {
                lock (ns) ns.Write(b, 0, b.Length);
            }
            catch (Exception) { }
        }

        // answers update requests; those waiting together get one frame, a request for changes after a pause
        void SendFrames()
        {
            try
            {
                for (;;)
                {
                    bool full = requests.Take(), more;
                    while (requests.TryTake(out more)) full |= more;
                    if (!full) Thread.Sleep(100);
                    SendFrame(full);
                }
            }
            catch (InvalidOperationException) { }
        }

        byte Pixel(int x, int y)
        {
            if (x >= blockX && x < blockX + 64 && y >= blockY && y < blockY + 64) return 0xFF;
            return palette[(x * 8 / width + y * 6 / height + channel) % palette.Length];
        }

        void SendFrame(bool full)
        {
            if (full)
            {
                for (int y = 0; y < height; y += 64)
                    SendRect(0, y, width, Math.Min(64, height - y), (y / 64) % 2);
            }
            else
            {
                blockX = Math.Min(blockX, width - 64);
                blockY = Math.Min(blockY, height - 64);
                int ox = blockX, oy = blockY;
                if (blockX + dx < 0 || blockX + dx + 64 > width) dx = -dx;
                if (blockY + dy < 0 || blockY + dy + 64 > height) dy = -dy;
                blockX += dx;
                blockY += dy;
                int x = Math.Max(0, Math.Min(ox, blockX)), y = Math.Max(0, Math.Min(oy, blockY));
                SendRect(x, y, Math.Min(width - x, 64 + Math.Abs(dx)), Math.Min(height - y, 64 + Math.Abs(dy)), frames % 2);
            }
            frames++;
            Send('j', new byte[0]);
        }

        void SendRect(int x, int y, int w, int h, int mode)
        {
            MemoryStream data = new MemoryStream();
            byte[] row = new byte[w];
            for (int j = 0; j < h; j++)
            {
                if (mode == 0)
                {
                    for (int i = 0; i < w; i++) row[i] = Pixel(x + i, y + j);
                    data.Write(row, 0, w);
                }
                else
                {
                    for (int i = 0; i < w; )
                    {
                        byte p = Pixel(x + i, y + j);
                        int n = 1;
                        while (i + n < w && n < 0xffff && Pixel(x + i + n, y + j) == p) n++;
                        if (n >= 4)
                            data.Write(new byte[] { ESC, (byte)(n >> 8), (byte)n, p }, 0, 4);
                        else
                            for (int k = 0; k < n; k++)
                                if (p == ESC) data.Write(new byte[] { ESC, 0, 0 }, 0, 3);
                                else data.WriteByte(p);
                        i += n;
                    }
                }
            }
            MemoryStream m = new MemoryStream();
            m.Write(new byte[] { (byte)'R', 10, 0, (byte)mode, (byte)(x >> 8), (byte)x, (byte)(y >> 8), (byte)y,
                (byte)(w >> 8), (byte)w, (byte)(h >> 8), (byte)h }, 0, 12);
            if (mode == 1)
            {
                long n = data.Length;
                m.Write(new byte[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n }, 0, 4);
            }
            data.WriteTo(m);
            Write(m.ToArray());
        }
    }
}
