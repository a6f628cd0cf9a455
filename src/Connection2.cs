/*
 * Keeps a TCP session with a remote device, decodes the screen rectangles it sends into a
 * ScreenBuffer and passes its other messages to the Viewer. The constructor sets up colour model,
 * buffers and speed timer and posts startConnecting to the viewer; BuildConnection then connects
 * on a worker thread, sends the hex-decoded cookie and opening requests, and starts run on a
 * reading thread. run reads one-byte code and length headers followed by the payload and
 * dispatches on the code. Write is used both by the reading thread and by ChannelCtrl, and
 * disconnect or Dispose close the shared socket so run can end.
 */
using System;
using System.Timers;
using System.Threading;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Text;
using System.IO;

namespace CSViewer
{
    
    public partial class SpeedReadEventArgs : EventArgs
    {
        private long m_Count;	
		private float m_Frame;
		public SpeedReadEventArgs(long c, float f){
			m_Count = c;
			m_Frame = f;
		}
		public long Count 	{ get {return m_Count;}}
		public float Frame 	{ get {return m_Frame;}}
    }

    public partial class ConnectionEventArgs : EventArgs
    {
        private ConnStatus m_status;	
        private string m_message;
        public ConnectionEventArgs(ConnStatus cs) { m_status = cs;}
        public ConnectionEventArgs(ConnStatus cs, string msg) { m_status = cs; m_message = msg;}
        public ConnStatus Status 	{ get {return m_status;}}
        public string Message   	{ get {return m_message;}}
    }
    
    public class Connection2 : IDisposable
    {
        /// <summary>
        /// Raised once per timer interval with the bytes read and frames counted since the previous
        /// tick.
        /// </summary>
        private event SpeedReadingHandler SpeedReadingEvent;
        public event SpeedReadingHandler SpeedReading
        {
            add { SpeedReadingEvent += value; }
            remove { SpeedReadingEvent -= value; }
        }
        /// <summary>
        /// Reports connecting, connected, failed, dropped, error and disconnected states.
        /// </summary>
        private event StatusChangedHandler StatusChangedEvent;
        public event StatusChangedHandler StatusChanged
        {
            add { StatusChangedEvent += value; }
            remove { StatusChangedEvent -= value; }
        }

        /// <summary>
        /// s and ss refer to the same socket: sin reads from it and owns it, sout writes to it.
        /// </summary>
        Socket s=null;
        Socket ss=null;
        public NetworkStream sin=null;
        public NetworkStream sout=null;
        
        private Screen screen;
        private Viewer viewer;

        private string cookie;
        private string host;
        private string trace;
        private int port;
        
        public bool isGood;

        private long m_BytesRate;
        private float m_FrameRate;
        private System.Timers.Timer m_speedSensor;
        
        /// <summary>
        /// Receive buffer for one rectangle's pixel payload, allocated at a fixed 0x140000 bytes by
        /// SetInBuffer.
        /// </summary>
        public byte[] m_videoBuffer;
        public byte[] m_videoBuffer2;

        public System.Threading.Thread DecodeThread;
        public System.Threading.Thread readingThread;
        public System.Threading.ManualResetEvent DecodeStart;
        public System.Threading.ManualResetEvent DecodeDone;
        public bool usePrimary;

        public static ReaderWriterLock rwLock = new ReaderWriterLock();

        /// <summary>
        /// Colour-model identifiers compared by setColorModel; the constructor sets them to 1 and
        /// 2.
        /// </summary>
        int RGB332;
        int RGB565;
 
        public byte[] pixels;

        /// <summary>
        /// Bytes per source pixel in video data, set to 1 in the constructor to match RGB332.
        /// </summary>
        private int bytePerPixel;
        /// <summary>
        /// Pixel value that starts an RLE escape in decodeRLE; chosen per colour model.
        /// </summary>
        private int RLE_ESC;

        private Size screenSize;
        private ScreenBuffer screenBuffer;

        /// <summary>
        /// Grows by every rectangle written through updateVideo, via Rectangle.Union.
        /// </summary>
        private Rectangle invalidScreenRectangle;

        public System.Drawing.Image RemoteScreen { get {return screenBuffer.RemoteScreen;} }

        private GetRedIntensity getR;
        private GetGreenIntensity getG;
        private GetBlueIntensity getB;

        public Connection2(Screen scr, Viewer v, string host, int port, string cookie)
        {
            screen = scr;
            viewer = v;
            this.host = host;
            this.port = port;
            this.cookie = cookie;
            trace = host+":"+port;
            RGB332 = 1;
            RGB565 = 2;
            bytePerPixel = 1;
            setColorModel(RGB332);
            setNewScreen(new Size(Global.MAX_WIDTH, Global.MAX_HEIGHT));
            SetInBuffer(screenSize);
            CreateSpeedSensor();
            // connect from the viewer's message loop, once its caller has subscribed to the events
            viewer.BeginInvoke(new MethodInvoker(startConnecting));
        }

        /// <summary>
        /// Selects the colour extractors and RLE escape for a model; any other value leaves the
        /// previous settings in place.
        /// </summary>
        private void setColorModel(int cm)
        {
            if(RGB332==cm)
            {
                getR = new GetRedIntensity(getR_RGB332);
                getG = new GetGreenIntensity(getG_RGB332);
                getB = new GetBlueIntensity(getB_RGB332);
                RLE_ESC = Global.RLE_ESCAPE;
            }
            if(RGB565==cm)
            {
                getR = new GetRedIntensity(getR_RGB565);
                getG = new GetGreenIntensity(getG_RGB565);
                getB = new GetBlueIntensity(getB_RGB565);
                RLE_ESC = 0xdbdb;
            }
        }
        /// <summary>
        /// RGB332 extraction moves each field to the top bits of an 8-bit intensity: red from bits
        /// 0-2, green from bits 3-5, blue from bits 6-7; e.g. 0x07 gives red 0xE0, green 0, blue 0.
        /// </summary>
        private byte getR_RGB332(int pix)
        {
            return (byte)(((pix&7)<<5)&0xff);
        }
        private byte getG_RGB332(int pix)
        {
            return (byte)(((pix&0x38)<<2)&0xff);
        }
        private byte getB_RGB332(int pix)
        {
            return (byte)((pix&0xC0)&0xff);
        }
        /// <summary>
        /// RGB565 takes red from bits 0-4, green from bits 5-10 and blue from bits 11-15, each
        /// shifted to the top of a byte; 0xFFFF gives 0xF8, 0xFC, 0xF8.
        /// </summary>
        private byte getR_RGB565(int pix)
        {
            return (byte)(((pix&0x1f)<<3)&0xff);
        }
        private byte getG_RGB565(int pix)
        {
            return (byte)(((pix&0x7e0)>>3)&0xff);
        }
        private byte getB_RGB565(int pix)
        {
            return (byte)(((pix&0xf800)>>8)&0xff);
        }

        private void setNewScreen(Size sz)
        {
            screenSize = sz;
            screenBuffer = new ScreenBuffer(sz);
        }
        /// <summary>
        /// Runs BuildConnection on a new thread so the caller, the viewer's message loop or the
        /// reading thread after an error, is not blocked by the socket connect.
        /// </summary>
        private void startConnecting()
        {
            Thread t = new Thread(new ThreadStart(BuildConnection));
            t.Start();
        }

        private void BuildConnection()
        {
            // When the viewer no longer wants a connection nothing happens, not even a status
            // event.
            if(!viewer.isConnectRequired) return;
            StatusChangedEvent(this, new ConnectionEventArgs(ConnStatus.CONNECTING));
			connect();
			if(isGood) 
			{
				StatusChangedEvent(this, new ConnectionEventArgs(ConnStatus.CONNECTED));
				// The speed timer runs only while connected; disconnect stops it.
				m_speedSensor.Start();
				startReading();
			}
			else 
				StatusChangedEvent(this, new ConnectionEventArgs(ConnStatus.FAILED));
        }
        
        
        private void connect() 
        {
            
			Byte[] protocolVersion = Global.cmdProtocolVersion(Global.PROTOCOL_VERSION);
			Byte[] newRequest = Global.cmdFullRefresh(true);

			try 
			{
                IPAddress hostAddress = IPAddress.Parse(host);
                IPEndPoint endpoint = new IPEndPoint(hostAddress, port);
                s = ss = null;
                
				// A single socket serves both directions; the input stream owns it, so closing sin
				// closes the socket.
				s = ss = new Socket(endpoint.AddressFamily,SocketType.Stream, ProtocolType.Tcp);
			
				// NoDelay sends the small command packets at once instead of batching them.
				s.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay,1);
				viewer.SetStatus("Connect to Socket "+endpoint.Address+": "+endpoint.Port +"(in/out)");
				s.Connect(endpoint);
				viewer.SetStatus("done.");
				sin = new NetworkStream(s, FileAccess.Read, true);
			
				ss.SetSocketOption(SocketOptionLevel.Tcp,SocketOptionName.NoDelay,1);
				// DontLinger lets Close return without waiting for unsent data.
				ss.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.DontLinger, 1);
				ss.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.SendBuffer, 4096*4);
				sout = new NetworkStream(ss, FileAccess.Write);

				// The session opens with the cookie as raw bytes, then the protocol version, the
				// 'r' misc command and a full refresh request, in this order.
				byte[] c = formatBinary(cookie);
				Write(c, 0, c.Length);
				Write(protocolVersion, 0, protocolVersion.Length);
				Write(Global.cmdMiscCommand('r'));
				Write(newRequest);
                // The device counts channels from 0, so viewer channel 1 is requested as 0.
                if (viewer.showADCControls && viewer.CurrentChannel>0)
                    sendADCStatRequest((byte)(viewer.CurrentChannel-1));
				isGood = true;
			} 
			catch(Exception e) 
			{
				viewer.SetStatus("Connection Error("+trace+") --- "+e.Message);
				// isGood false makes BuildConnection report FAILED and skip the reading thread.
				if(s!=null) s.Close();
				isGood = false;
			}
        }
        /// <summary>
        /// Starts run at above-normal priority and spins until the thread has left the Unstarted
        /// state.
        /// </summary>
        private void startReading()
        {
            readingThread = new System.Threading.Thread(new ThreadStart(this.run));
            readingThread.Priority = ThreadPriority.AboveNormal;
            readingThread.Start();
            while((readingThread.ThreadState & ThreadState.Unstarted)!=0) Thread.Sleep(1);
        }


        /// <summary>
        /// Turns a hex string into bytes two digits at a time, e.g. "0aff" gives 0x0A, 0xFF; an odd
        /// trailing digit is dropped, and a non-hex pair throws a FormatException that connect
        /// catches.
        /// </summary>
        private byte[] formatBinary(String cookie) 
        {
            byte[] cb = new byte[cookie.Length/2];
            for(int i=0;i<cb.Length;i++) 
            {
                cb[i] = byte.Parse(cookie.Substring(i<<1, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return cb;
        }
        /// <summary>
        /// ReadByte returns -1 when the peer has closed the stream; the exception ends run through
        /// its catch block.
        /// </summary>
        private byte readByte() 
        {
            int c;
            if((c=sin.ReadByte())==-1) throw new EndOfStreamException("Connection closed by the device");
            m_BytesRate++;
            return (byte)c;
        }
        /// <summary>
        /// Loops until length bytes have arrived, since Read may return fewer; a 0 read means the
        /// peer closed. Priority is raised to Highest for the transfer and DoEvents runs between
        /// reads. On a SocketException the bytes read so far are returned, which callers treat as a
        /// short read.
        /// </summary>
        protected int readBytes(byte[] buf, int length)
        {
            int rn = 0, total = 0, remain = length;
            try
            {
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Highest;
                for(;remain>0; total += rn, remain -= rn, Application.DoEvents()) 
                    if((rn = sin.Read(buf, total, remain))==0) throw new EndOfStreamException("Connection closed by the device");
                m_BytesRate += length;
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                return length;
            }
            catch(SocketException)
            {
                m_BytesRate += total;
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                return total;
            }
        }
        /// <summary>
        /// Big-endian 16-bit value: bytes 0x01 0x40 give 320.
        /// </summary>
        private int getShort(byte[] b, int offset) 
        {
            int h = b[offset];
            int l = b[offset+1];
            return ((h&0xff)<<8)|(l&0xff);
        }
        /// <summary>
        /// Big-endian 32-bit value from four bytes.
        /// </summary>
        private int getInt(byte[] b, int offset) 
        {
            int value;
            int d = 0xff;
            value = ((d&b[offset])<<24);
            value |= ((d&b[offset+1])<<16);
            value |= ((d&b[offset+2])<<8);
            value |= d&b[offset+3];
            return value;
        }

        /// <summary>
        /// Reads X, Y, width and height as big-endian 16-bit fields from payload bytes 2-9, byte 1
        /// being the mode, and returns the pixel count: 16 by 8 gives 128.
        /// </summary>
        private int getVideoRect(ref Rectangle r, byte[] b) 
        {
            int d = 0xff;
            r.X = ((b[2]&d)<<8)|(b[3]&d);
            r.Y = ((b[4]&d)<<8)|(b[5]&d);
            r.Width = ((b[6]&d)<<8)|(b[7]&d);
            r.Height = ((b[8]&d)<<8)|(b[9]&d);
            return r.Width*r.Height;
        }

        private bool isValidCmd(byte c) 
        {
            byte[] cmd = {(byte)'D', (byte)'A', (byte)'c', (byte)'O',
                      (byte)'R', (byte)'H', (byte)'L', (byte)'x',
                      (byte)'p', (byte)'S', (byte)'j', (byte)'V',
                      (byte)'r', (byte)'N'};
            for(int i=0;i<cmd.Length;i++) if (c==cmd[i]) return true;
            return false;
        }

        protected void sendADCStatRequest(byte chn)
        {
            if (viewer.showADCControls)
              Write(Global.cmdADC(0, 0, 0, 0, 0, 0, 0, 0xff, chn, 0xff));
        }

        /// <summary>
        /// Drains whatever the input has buffered and then asks for a full refresh.
        /// </summary>
        private void resyncReading()
        {
            while(this.sin.DataAvailable) { readByte(); m_BytesRate++;}
            Write(Global.cmdFullRefresh(true));
        }
        private string debugHexOutput(byte[] b)
        {
            string s  = "";
            for(int i=0;i<b.Length;i++) s += " "+(Convert.ToString(b[i], 16));
            return s;
        }

        /// <summary>
        /// The timer is created stopped; BuildConnection starts it after a successful connect.
        /// </summary>
        private void CreateSpeedSensor() 
        {
			m_BytesRate = 0;
			m_speedSensor = new System.Timers.Timer(Global.SPEED_SAMPLE_INTERVAL);
            m_speedSensor.Elapsed += new System.Timers.ElapsedEventHandler(m_speedSensor_Elapsed);
            m_speedSensor.AutoReset = true;
        }

        /// <summary>
        /// Mode 0 means raw pixels and any other mode RLE; either way the result is a 3-byte BGR
        /// block of r.Width*r.Height pixels copied into the screen buffer. Returns false only when
        /// RLE data ends inside an escape.
        /// </summary>
        internal bool updateVideo(int m, byte[] b, Rectangle r )
        {
            byte[] pixels = new byte[r.Width*r.Height*3];
            if(m==0)
            {
                if(this.bytePerPixel!=3)
                    pixelColorMapping(ref pixels, b);
                else
                    pixels = b;
            }
            else 
            {
                if(!decodeRLE(ref pixels, b)) 
                {
                    pixels=null;return false;
                }
            }
            screenBuffer.CopyBlock(pixels, r);
            pixels = null;
            invalidScreenRectangle = Rectangle.Union(this.invalidScreenRectangle, r);
            return true;
        }

        private void pixelColorMapping(ref byte[] pixels, byte[] src)
        {
            int si=0, di=0;
            // Stops when the source pixels or the destination space run out, so a short source
            // leaves the remaining pixels zero.
            while((src.Length-si>=bytePerPixel)&&(pixels.Length-di>=3))
            {
                setData(ref pixels, di, getData(src, si, bytePerPixel));
                si+=bytePerPixel; di+=3;
            }
        }

        /// <summary>
        /// A pixel equal to RLE_ESC starts an escape: a 2-byte big-endian count n follows. With n 0
        /// the result is one pixel holding the escape value itself; otherwise one pixel value
        /// follows and is repeated n times. With 1-byte pixels, ESC 00 05 07 decodes to five pixels
        /// of value 7.
        /// </summary>
        private bool decodeRLE(ref byte[] dest, byte[] src)
        {
            int si=0, srcLen=src.Length;
            int d, di = 0, destLen=dest.Length;
            int escLen = (bytePerPixel+2);

            // Decoding stops once the destination cannot hold another pixel; leftover source bytes
            // are ignored.
            while(si<srcLen && destLen>=3+di)
            {
                d = getData(src, si, bytePerPixel);
                si+=bytePerPixel;
                if(d!=RLE_ESC)
                {
                    setData(ref dest, di, d);
                    di+=3;
                }
                else
                {
                    // Fewer than a count plus one pixel left after the escape makes the whole
                    // rectangle fail.
                    if((srcLen-si)<escLen) return false;
                    int n = getData(src, si, 2); si+=2;
                    if(0==n)
                    {
                        setData(ref dest, di, RLE_ESC);
                        di += 3;
                    }
                    else
                    {
                        d=getData(src, si, bytePerPixel);
                        si+=bytePerPixel;
                        setData(ref dest, di, d, n);
                        di+=n*3;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes one pixel in blue, green, red order.
        /// </summary>
        private void setData(ref byte[] dest, int off, int d)
        {
             dest[off] = getB(d);
             dest[off+1] = getG(d);
             dest[off+2] = getR(d);
        }

        /// <summary>
        /// Writes the pixel repeat times, stopping early at the end of dest.
        /// </summary>
        private void setData(ref byte[] dest, int off, int d, int repeat)
        {
            byte r = getR(d), g = getG(d), b = getB(d);
            int i = off, n = dest.Length;
            for (int j = 0; j < repeat && i<n; j++)
            {
                dest[i++] = b;
                dest[i++] = g;
                dest[i++] = r;
            }

        }

        /// <summary>
        /// Reads a big-endian value of bpp bytes by recursing one byte at a time: bpp 2 on 0x12
        /// 0x34 gives 0x1234.
        /// </summary>
        private int getData(byte[] src, int off, int bpp)
        {
            int d = src[off];
            if(bpp==1) return d;
            else return (d<<8)|getData(src, off+1, bpp-1);
        }

        public void SetInBuffer(Size size)
        {
            m_videoBuffer = new byte[0x140000];
        }
       
        /// <summary>
        /// Sends a logoff first, then closes streams and sockets with each close guarded, so
        /// calling it on a half-closed connection goes through. A message starting with "Disco" or
        /// "Stop" also clears isConnectRequired, so no reconnect follows.
        /// </summary>
        public void disconnect(String statusMsg) 
        {
			Write(Global.cmdLogoff());
            m_speedSensor.Stop();
            if(sin!=null)
            {
                try{sin.Close();}catch{}
                sin=null;
            }
            if(sout!=null)
            {
                try{sout.Close();}catch{}
                sout=null;
            }
            if(s!=null) 
            {
                try
                {
                    s.Shutdown(SocketShutdown.Both);
                    s.Close();
                }catch(Exception){}
                s=null;
            }
            if(ss!=null) 
            {
                try
                {
                    ss.Shutdown(SocketShutdown.Both);
                    ss.Close();
                }catch(Exception){}
                ss=null;
            }
            isGood=false;
            if(viewer!=null) 
            {
                viewer.SetStatus("Disconnected: "+statusMsg);
                StatusChangedEvent(this, new ConnectionEventArgs(ConnStatus.DISCONNECTED));
                if (statusMsg!=null && 
                     (statusMsg.StartsWith("Disco")||statusMsg.StartsWith("Stop")))
                    viewer.isConnectRequired = false;
            }
            System.GC.Collect();
            // not on the reading thread: Mono wakes one waiter of two, and Dispose joins that thread
            if(Thread.CurrentThread!=readingThread)
                System.GC.WaitForPendingFinalizers();
        }

        public bool Write(byte[] msg) 
        {
            return this.Write(msg, 0, msg.Length);
        }
        /// <summary>
        /// Writes and flushes at once; returns false when there is no stream, and reports a failed
        /// write as ERROR with the stack trace instead of throwing.
        /// </summary>
        public bool Write(byte[] b, int idx, int len) 
        {
            if(sout==null) return false;
            try 
            {
                sout.Write(b, idx, len);
                sout.Flush();
                return true;
            }
            catch (Exception e) 
            {
				StatusChangedEvent(this, new ConnectionEventArgs(ConnStatus.ERROR,e.StackTrace));
                return false;
            }
        }

        /// <summary>
        /// Reading loop on its own thread: asks for the device configuration, then handles one
        /// command per iteration until sin is cleared or the viewer stops wanting a connection.
        /// </summary>
        public void run() 
        {
            byte[] temp = new byte[256];
            Byte[] fullRefreshWithMsg = Global.cmdFullRefresh(true);
            Rectangle r = new Rectangle(0,0,0,0);

			Write(Global.cmdConfigRequest());

            while(sin!=null && viewer.isConnectRequired)
            {
                try
                {
                    byte cmd = readByte(); 
                    int cmdLen = readByte();
                    
                    // A rejected header is reported and its payload is not read, so the following
                    // bytes are taken as the next header.
                    if(cmdLen>temp.Length||!this.isValidCmd(cmd)) 
                    { 
                        viewer.SetStatus("Error: cmd="+cmd+" len="+cmdLen);
                        continue;
                    }
                        
                    if(cmdLen>0)
                    {
                        int rl = readBytes(temp, cmdLen);
                        if (cmdLen!=rl) 
                        { 
                            viewer.SetStatus("Error: short read "+rl+"/"+cmdLen);
                            continue;
                        }
                    }
                    switch (cmd) 
                    {
                        case (byte)'D':
                            // ADC data is passed on only with exactly 10 payload bytes.
                            if (cmdLen==10) viewer.ADCCtrlInput(temp);
                            break;
                        case (byte)'A':
                            viewer.PopupMessage(Encoding.UTF8.GetString(temp, 0, cmdLen),"Alert");
                            break;
                        case (byte)'S':
                            viewer.PopupMessage(Encoding.UTF8.GetString(temp, 0, cmdLen),"System");
                            break;
                        case (byte)'L':
                            viewer.setLEDs(temp[0]);
                            break;
                        // The device ends the session; a reconnect is wanted only when its message
                        // contains "not logged in".
                        case (byte)'H':       
                            String msg = Encoding.UTF8.GetString(temp, 0, cmdLen);
                            if (msg.IndexOf("not logged in")>=0)
                                viewer.isConnectRequired = true;
                            else viewer.isConnectRequired = false;
                            disconnect(msg);
                            ConnectionEventArgs cea = new ConnectionEventArgs(ConnStatus.DROPED, msg);
                            StatusChangedEvent(this, cea);
                            break;
                        case (byte)'O':
							// The payload starts with a 32-bit length, and the configuration text
							// after it is read separately into its own buffer.
							int n = getInt(temp, 0);
							byte[] buf = new byte[n];
							if(n==readBytes(buf,n)) 
							{
								string str = Encoding.UTF8.GetString(buf, 0, n);
								viewer.setMyKeyConfig(str);
								viewer.SetStatus("config info = "+str);
							}
							buf = null;
							break;
                        case (byte)'R':
                            // Mode 0 takes width*height as the data length; mode 1 reads a further
                            // 4-byte big-endian length. Any other mode drops the command without
                            // reading its data.
                            int mode = temp[1];
                            if(mode!=1 && mode!=0) break;
                            int len = getVideoRect(ref r, temp);
							if(mode==1)
							{
								readBytes(temp, 4);
								len = getInt(temp, 0);
							}

                            if(len>0) 
                            {
                                cmdLen = this.readBytes(m_videoBuffer, len);
                                // A failed decode sets VideoError, which the next 'j' passes to
                                // cmdFullRefresh and then clears.
                                if(cmdLen==len) 
                                    if(!screen.updateRectangle(mode,m_videoBuffer,r)) screen.VideoError=true;
                            }
                            break;
                        case (byte)'N':
                            // New resolution as two 16-bit values; a full refresh is requested at
                            // once.
                            int w = getShort(temp, 0);
                            int h = getShort(temp, 2);
                            viewer.SetVideoMode(w,h);
                            Write(fullRefreshWithMsg);
                            break;
                        case (byte)'j':
                            // End of a frame: it is counted for the speed reading, the screen is
                            // repainted and the next refresh is requested.
                            m_FrameRate+=1.0f;
                            screen.updateRectangle();
                            Write(Global.cmdFullRefresh(screen.VideoError));
                            screen.VideoError = false;
                            break;
                        case (byte)'c':
                            // The device reports the active channel from 0; a change blanks the
                            // screen and moves the selector without sending anything. A number
                            // above NumberOfChannels resets CurrentChannel to 0, and the optional
                            // second byte sets the lock display.
                            if (viewer.CurrentChannel != temp[0]+1)
                            {
                                viewer.SetScreenBlank();
                                if (viewer.NumberOfChannels < temp[0]+1)
                                viewer.CurrentChannel = 0;
                                else 
                                {
                                    viewer.ChannelSelector.ChannelSwitchTo(temp[0]+1);
                                    if (viewer.showADCControls && viewer.ADCChn != (viewer.CurrentChannel-1))
                                    {
                                        sendADCStatRequest(temp[0]);
                                    }
                                }
                                bool locked = false;
                                if (cmdLen>1) locked = temp[1]!=0;
                                viewer.ChannelSelector.ChannelLocked = locked;
                            }
                            break;
                        case (byte)'p':
                            screen.PercentChanged+=temp[0];
                            break;
                        case (byte)'x':
                            // The screen is blanked only on the first report, but each report asks
                            // for another refresh.
                            if (!Global.noVideo)
                            {
                                Global.noVideo = true;
                                viewer.SetScreenBlank();
                            }
                            viewer.SetStatus("There is no video detected.");
                            Write(fullRefreshWithMsg);
                            break;
                        case (byte)'r':
                            // Reply to a lock ('l') or unlock ('u') request; a refused lock is
                            // shown on the viewer's thread through BeginInvoke.
                            if (temp[0]==(byte)'l')
                            {
                                if (temp[1]!=0) viewer.ChannelSelector.ChannelLocked = true;
                                else viewer.BeginInvoke(new MethodInvoker(delegate { MessageBox.Show("Could not lock channel.", "Error"); }));
                            }
                            else if (temp[0]==(byte)'u')
                                viewer.ChannelSelector.ChannelLocked = false;
                            break;
                        default:
                            break;
                    }
                }
                catch(Exception e) 
                {
                    // After a read error while a connection is still wanted, the connection is
                    // closed and rebuilt on a new thread; this loop then ends either way.
                    if(viewer.isConnectRequired) 
                    {
                        disconnect("Rx Error: "+e.Message);                        
                        StatusChangedEvent(this, new ConnectionEventArgs(ConnStatus.ERROR,e.Message));
                        startConnecting();
                    }
                    else disconnect("");
                    break;
                }
            }
            
        }
    
        public void m_speedSensor_Elapsed(Object sender, ElapsedEventArgs e) 
        {
            // Reports the counts for the last interval and resets them; runs on a timer thread
            // while the reading thread keeps adding.
            SpeedReadingEvent(this, new SpeedReadEventArgs(m_BytesRate, m_FrameRate));
			m_BytesRate = 0;
			m_FrameRate = 0;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            // closing the connection lets the reading thread leave run() by itself: wait for it, never abort it
            if((this.sin!=null)||(this.sout!=null))
            {
                viewer.isConnectRequired = false;	// a destroyed connection is not connected again
                disconnect("Destroy connection");
            }
            // Joining from the reading thread itself would block forever, hence the thread check.
            if((readingThread!=null)&&(readingThread.IsAlive)&&(readingThread!=Thread.CurrentThread))
            {
                readingThread.Join();
            }
        }

        /// <summary>
        /// Per-colour-model extractors, chosen by setColorModel and used by setData.
        /// </summary>
        private delegate byte GetBlueIntensity(int pix);
        private delegate byte GetGreenIntensity(int pix);
        private delegate byte GetRedIntensity(int pix);
    }
}
