/*
 * Shows a remote machine's screen and sends keyboard, power, video and color-calibration commands
 * to it through a Connection2 object. Settings reach the control through public properties, set
 * either by the host or by Main from name=value arguments. start() then applies those settings,
 * shows the optional ADC and channel panels, and creates a new connection whose status and speed
 * events it subscribes to. Status events set the button states and decide, through
 * isConnectRequired and connectTryCount, whether start() runs again after a drop. Calls from other
 * threads reach the controls through runOnWindowThread, and a debug thread started by
 * double-clicking the control panel draws random blocks and feeds the speed display.
 */
namespace CSViewer
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using System.Net;
	using System.Threading;
	using System.Diagnostics;
	
	/// <summary>
	/// Summary description for CSViewer.
	/// </summary>
	public class Viewer : System.Windows.Forms.UserControl
	{
		#region ***** Event Handling *****
		#region ***** Scale Change Event Handler *****
		/// <summary>
		/// Backing delegate for ScaleChange, raised by hsbResizeScale_ValueChanged only after
		/// screenScale already holds the new value.
		/// </summary>
		private System.EventHandler ScaleChangeEventHandler;
		public event System.EventHandler ScaleChange
		{
			// Synchronized accessors lock the instance, so handlers added and removed from
			// different threads are not lost.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { ScaleChangeEventHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { ScaleChangeEventHandler -= value; }
		}
		#endregion
		#region ***** DrawModeChange Event Handler *****
		/// <summary>
		/// Backing delegate for DrawModeChange, raised with cmbQuality as sender so handlers can
		/// read the chosen quality index from it.
		/// </summary>
		private System.EventHandler DrawModeChangeEventHandler;
		/// <summary>
		/// The event happens when the draw mode changed to match screen ratio on screen scale change.
		/// </summary>
		public event System.EventHandler DrawModeChange
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { DrawModeChangeEventHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { DrawModeChangeEventHandler -= value; }
		}
		#endregion
		#endregion ***** Event Handling *****
		#region ***** Opertational Variables And Basic Methods *****
		// Operational variables
		protected int m_port;
		protected System.Net.IPAddress m_hostIP;
		protected int m_sslPort;
		/// <summary>
		/// Parsed value of the channels property; it is kept apart from m_channel_count, which
		/// numChannels sets.
		/// </summary>
		protected int m_channels;
		/// <summary>
		/// m_machine holds what Global.getIP returned for the given text; m_cookies backs both key
		/// and cookies, so whichever was set last is what start() passes to Connection2.
		/// </summary>
		protected string m_machine = null, m_cookies = null;
		/// <summary>
		/// m_outlets and m_hosts are sized MAX_CHANNEL+1 so that the outletN and hostN properties
		/// can index from 1; index 0 is never set through them.
		/// </summary>
		protected string[] m_outlets = null;
		protected string[] m_hosts = null;
		protected string m_color_calibration = null;
		/// <summary>
		/// laterInit compares this trimmed and lower-cased against "k1"; any other value combined
		/// with more than one channel sets up the channel selector.
		/// </summary>
		protected string m_product_type = "K1";
		/// <summary>
		/// Set through Goto, where 0 is stored as -1; conn_Connection_Done switches to this channel
		/// after each connection.
		/// </summary>
		protected int m_target_channel = -1;
		/// <summary>
		/// numChannels turns a value of 0 into 1, so a count of 0 never reaches laterInit's "more
		/// than one channel" test.
		/// </summary>
		protected int m_channel_count = 1, m_current_channel = 1;
		#endregion ***** End of Opertational Variables And Basic Methods *****



		/// <summary>
		/// Toggled by btnShiftScreen_Click, whose button text carries the same state.
		/// </summary>
		public bool isShiftScreen = false;
		/// ***** Screen And Connection Objects
		public Screen screen = null;

		/// <summary>
		/// Replaced on each start(); conn_drop disconnects and disposes it, then sets it to null,
		/// so code that writes to it must run only while a connection exists.
		/// </summary>
		public Connection2 conn = null;
		/// <summary>
		/// Created lazily by setMyKeyConfig and reused for every later configuration.
		/// </summary>
		public KeyBuilder keyBuilder = null;
		public ADCPanel ADCControlPanel = null;
		public ChannelCtrl ChannelSelector = null;
		private Button button1;
		/// <summary>
		/// Counts reconnects after drops whose message contains "not logged"; any other drop, or
		/// going past Global.MAX_CONNECTION_TRY, resets it to 0.
		/// </summary>
		public int connectTryCount = 0;
		/// ***** End Screen And Connection Objects

		/// ***** Operational Variables
		public Key_Seq[] keySeq = 
			{
				new Key_Seq("Ctrl-Alt-Del",new int[]{17,18,127}),
				new Key_Seq("Alt-F4",new int[]{18,115}),
				new Key_Seq("Windows (L)",new int[]{65511}),
				new Key_Seq("Windows (R)",new int[]{65512}),
				new Key_Seq("Apps",new int[]{61441}),
				new Key_Seq("Power",new int[]{61442}),
				new Key_Seq("Sleep",new int[]{61443}),
				new Key_Seq("Wake",new int[]{61444}),
				new Key_Seq("Alt-Enter",new int[]{18,10}),
				new Key_Seq("Alt-Space",new int[]{18,32}),
				new Key_Seq("Alt-Minus",new int[]{18,109}),
				new Key_Seq("Alt-ESC",new int[]{18,27}),
				new Key_Seq("Alt-Tab",new int[]{18,9}),
				new Key_Seq("Alt-Printscreen",new int[]{18,154}),
				new Key_Seq("Printscreen",new int[]{154}),
				new Key_Seq("Scroll Lock",new int[]{145}),
				new Key_Seq("Pause",new int[]{19}),
				new Key_Seq("Tab",new int[]{9}),
				new Key_Seq("Shift-Tab",new int[]{16,9}),
				new Key_Seq("Ctrl-Break",new int[]{17,19}),
				new Key_Seq("Ctrl-ESC",new int[]{17,27}),
				new Key_Seq("F1",new int[]{112}),
				new Key_Seq("Ctrl-Alt-F1",new int[]{17,18,112}),
				new Key_Seq("Ctrl-Alt-F2",new int[]{17,18,113}),
				new Key_Seq("Ctrl-Alt-F3",new int[]{17,18,114}),
				new Key_Seq("Ctrl-Alt-F4",new int[]{17,18,115}),
				new Key_Seq("Ctrl-Alt-F5",new int[]{17,18,116}),
				new Key_Seq("Ctrl-Alt-F6",new int[]{17,18,117}),
				new Key_Seq("Ctrl-Alt-F7",new int[]{17,18,118}),
				new Key_Seq("Ctrl-Alt-F8",new int[]{17,18,119}),
				new Key_Seq("Ctrl-Alt-F9",new int[]{17,18,120}),
				new Key_Seq("Ctrl-Alt-Back",new int[]{17,18,8}),
				new Key_Seq("Alt-F1",new int[]{18,112}),
				new Key_Seq("Alt-F2",new int[]{18,113}),
				new Key_Seq("Alt-F3",new int[]{18,114}),
				new Key_Seq("Alt-F4",new int[]{18,115}),
				new Key_Seq("Alt-F5",new int[]{18,116}),
				new Key_Seq("Alt-F6",new int[]{18,117}),
				new Key_Seq("Alt-F7",new int[]{18,118}),
				new Key_Seq("Alt-F8",new int[]{18,119}),
				new Key_Seq("Alt-F9",new int[]{18,120}),
				new Key_Seq("Alt-Back",new int[]{18,8}),
			};
		/// <summary>
		/// Filled from KeyBuilder.KeyDef; each entry's Codes holds pairs of key and flag, which
		/// sendMyKeySequence reads.
		/// </summary>
		public Key_Seq[] myKeySeq = null;
		/// <summary>
		/// Scroll value divided by 100, e.g. 75 gives 0.75; the scroll bar's minimum is 50.
		/// </summary>
		public double screenScale = 1.0;
		/// <summary>
		/// Derived in laterInit from color_calibration; it controls whether the ADC panel is
		/// visible and whether ADCCtrlInput applies replies.
		/// </summary>
		public bool showADCControls = false;
		/// <summary>
		/// Filled from bytes 7 and 8 of an ADC reply and sent back, masked to 8 bits, in
		/// ADCControlPanel_ColorAdjusted; they stay -1 until a reply arrives.
		/// </summary>
		public int ADCChn = -1, ADCIx = -1;
		/// <summary>
		/// start() builds a connection only while this is true, and conn_Connection_Fail restarts
		/// only while it is true; Disconnect, stop, Dispose and drops that are not retried clear
		/// it.
		/// </summary>
		public bool isConnectRequired = false;
		/// ***** End of Operational Variables

		/// ***** Functional Variables
		public bool isMouseOnRemoteScreen = false;
		/// <summary>
		/// Set true by the constructor and activate(), false by deactivate().
		/// </summary>
		public bool isActive = false;
		/// ***** End of Functional Variables

		// *** ADC: Analog-Digital Conversion
		public int ADCChannel = -1;
		/// ***** targetChannel is initional screen select channel
		public int targetChannel = -1;
		/// ***** END of Functional Variables

		public int percentChanged = 0;
		/// <summary>
		/// Current remote screen size; SetVideoMode compares the new size against these before
		/// updating them, and ScreenRect is built from them.
		/// </summary>
		public int screenWidth = Global.DEFAULT_WIDTH;
		public int screenHeight = Global.DEFAULT_HEIGHT;

		// ***** FTP Debug 
		public InterpolationMode ipMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
		public System.Drawing.Drawing2D.PixelOffsetMode poMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
		// ***** End Of FTP Debug
		public Thread genBlock;
		/// <summary>
		/// genB loops while this is true, so clearing it is how the generator thread ends.
		/// </summary>
		public bool genSwitch = false;
		private float speedSum = 0;
		private float averageSpeed = 0;
		/// <summary>
		/// Ten one-second byte counts; once all ten are filled, the next tick averages them and
		/// starts over.
		/// </summary>
		private float[] speedSamples = new float[10];
		private int sampleIndex = 0;

		/// <summary>
		/// Running frames-per-second value, averaged with each new second's count.
		/// </summary>
		float frameCount = 0;
		int framesThisSecond = 0;
		/// <summary>
		/// Constructor.
		/// </summary>
		public Viewer()
		{
			// Defaults are set before InitializeComponent so that the designer code sizes the
			// screen from screenWidth and screenHeight.
			m_target_channel = -1;
			m_channel_count = 1;
			m_current_channel = 1;
			m_product_type = "K1";
			// Sized so that indices 1 to MAX_CHANNEL are valid for the host and outlet properties.
			m_hosts = new string[Global.MAX_CHANNEL+1];
			m_outlets = new string[Global.MAX_CHANNEL+1];
			screenWidth = Global.DEFAULT_WIDTH;
			screenHeight = Global.DEFAULT_HEIGHT;
			// Initial these two buttons' setting
			showADCControls = isShiftScreen = false;
			// Start thread will set Connection to connectble
			isConnectRequired = true;
			
			// ***** FTP Debug 
			percentChanged = 0;

			// Creates the combo boxes, so the populateKeySeq and setMyKeyConfig calls must come
			// after it.
			InitializeComponent();

			// The title takes row 0, so combo row i+1 maps to keySeq[i].
			populateKeySeq(cmbSendKeys, keySeq, "-Send Keys-");
			setMyKeyConfig(Global.DEFAULT_CUSTOM_KEYS);
			m_outlets = new string[Global.MAX_CHANNEL+1];
			isActive = true;
			
		}

		#region Dispose and Main
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// isConnectRequired is cleared first so that a later start() call no longer builds a
			// connection.
			if ( disposing )
			{
				isConnectRequired = false;
				if ( components != null ) components.Dispose();
				if ( screen != null ) screen.Dispose();
				if ( conn != null )
				{
					// Errors from disposing the connection are swallowed so that base.Dispose
					// still runs.
					try
					{
						conn.Dispose();
						conn = null;
					}
					catch( Exception ) {}
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Debug routine for console debug and test.
		/// </summary>
		/// <param name="m"></param>
		[STAThread]
		public static void Main(string[] m)
		{			
			// Runs the control in its own form, with settings taken from the command line.
			Viewer v = new Viewer();
			// as the host page did from its <param> tags: name=value sets the public property of that name
			foreach(string a in m)
			{
				// Splitting into at most two parts keeps later '=' signs in the value:
				// "cookies=a=b" sets cookies to "a=b".
				string[] nv = a.Split(new char[]{'='},2);
				// Arguments without '=', or naming no public property of Viewer, are reported and
				// skipped; the others are converted to the property's type and set.
				System.Reflection.PropertyInfo p = nv.Length == 2 ? typeof(Viewer).GetProperty(nv[0]) : null;
				if(p == null)
					Console.Error.WriteLine("Unknown parameter: "+a);
				else
					p.SetValue(v,Convert.ChangeType(nv[1],p.PropertyType),null);
			}
			// The form's client size is taken from the control's designer size, 1412 by 1048, and
			// docking then makes the control fill the form.
			v.Dock =  DockStyle.Fill;
			Form f = new Form();
			f.ClientSize = v.Size;
			f.Controls.Add(v);
			// start() runs on Load, after every argument has been applied and the window exists,
			// so it reads the final settings.
			f.Load += delegate { v.start(); };
			Application.Run(f);
		}
		#endregion Dispose and Main

		#region ***** Component Auto Generated Part and Command Button's Handling Routine *****
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#region Component Designer generated code
		private System.Windows.Forms.Panel screenPanel;
		private System.Windows.Forms.Panel controlPanel;
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.Label ledNumLock;
		private System.Windows.Forms.Label ledCapsLock;
		private System.Windows.Forms.Label ledScrollLock;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ProgressBar speedBar;
		private System.Windows.Forms.Button btnReloadScreen;
		private System.Windows.Forms.Button btnResyncMouse;
		private System.Windows.Forms.Button btnReleaseCSA;
		private System.Windows.Forms.Button btnDetectVideo;
		private System.Windows.Forms.Button btnOptimizeVideo;
		private System.Windows.Forms.Button btnBlankScreen;
		private System.Windows.Forms.Button btnShiftScreen;
		private System.Windows.Forms.Button btnConnect;
		private System.Windows.Forms.ComboBox cmbPower;
		private System.Windows.Forms.ComboBox cmbSendKeys;
		private System.Windows.Forms.ComboBox cmbSendMyKeys;
		private System.Windows.Forms.CheckBox chkEncrypt;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label lblRemoteFocus;
		private System.Windows.Forms.HScrollBar hsbResizeScale;
		private System.Windows.Forms.GroupBox grpScale;
		private System.Windows.Forms.ComboBox cmbQuality;
		private System.Windows.Forms.Label lblSpeed;
		private System.Windows.Forms.StatusBar statusBar1;

		/// <summary>
		/// Builds the control tree: a left control panel with buttons, a scale group, the channel
		/// selector and the ADC panel, and a screen panel holding the top bar and the remote
		/// screen, which is sized from screenWidth and screenHeight.
		/// </summary>
		private void InitializeComponent()
		{
			// KVM Client Window composition
			screenPanel = new System.Windows.Forms.Panel();
			screen = new CSViewer.Screen( this );
			topPanel = new System.Windows.Forms.Panel();
			cmbPower = new System.Windows.Forms.ComboBox();
			cmbSendKeys = new System.Windows.Forms.ComboBox();
			cmbSendMyKeys = new System.Windows.Forms.ComboBox();
			statusBar1 = new System.Windows.Forms.StatusBar();
			ledCapsLock = new System.Windows.Forms.Label();
			ledNumLock = new System.Windows.Forms.Label();
			ledScrollLock = new System.Windows.Forms.Label();
			ChannelSelector = new ChannelCtrl();
			ADCControlPanel = new ADCPanel();
			controlPanel = new System.Windows.Forms.Panel();
			this.button1 = new System.Windows.Forms.Button();
			grpScale = new System.Windows.Forms.GroupBox();
			cmbQuality = new System.Windows.Forms.ComboBox();
			hsbResizeScale = new System.Windows.Forms.HScrollBar();
			lblSpeed = new System.Windows.Forms.Label();
			chkEncrypt = new System.Windows.Forms.CheckBox();
			groupBox2 = new System.Windows.Forms.GroupBox();
			lblRemoteFocus = new System.Windows.Forms.Label();
			btnConnect = new System.Windows.Forms.Button();
			btnShiftScreen = new System.Windows.Forms.Button();
			btnBlankScreen = new System.Windows.Forms.Button();
			btnOptimizeVideo = new System.Windows.Forms.Button();
			btnDetectVideo = new System.Windows.Forms.Button();
			btnReleaseCSA = new System.Windows.Forms.Button();
			label5 = new System.Windows.Forms.Label();
			speedBar = new System.Windows.Forms.ProgressBar();
			btnReloadScreen = new System.Windows.Forms.Button();
			btnResyncMouse = new System.Windows.Forms.Button();
			screenPanel.SuspendLayout();
			topPanel.SuspendLayout();
			controlPanel.SuspendLayout();
			grpScale.SuspendLayout();
			SuspendLayout();
			// 
			// screenPanel
			// 
			this.screenPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom
				| System.Windows.Forms.AnchorStyles.Right)));
			this.screenPanel.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.screenPanel.Controls.Add(this.screen);
			this.screenPanel.Controls.Add(this.topPanel);
			this.screenPanel.Location = new System.Drawing.Point(133, 0);
			this.screenPanel.Name = "screenPanel";
			this.screenPanel.Size = new System.Drawing.Size(1280, 1048);
			this.screenPanel.TabIndex = 0;
			// 
			// screen
			// 
			this.screen.KVMConnection = null;
			this.screen.Location = new System.Drawing.Point(0, 24);
			this.screen.Size = new System.Drawing.Size(screenWidth, screenHeight);
			this.screen.Name = "screen";
			this.screen.TabIndex = 0;
			this.screen.MouseOut += new System.EventHandler(this.screen_MouseOut);
			this.screen.MouseIn += new System.EventHandler(this.screen_MouseIn);
			// 
			// topPanel
			// 
			this.topPanel.BackColor = System.Drawing.SystemColors.Control;
			this.topPanel.Controls.Add(this.cmbPower);
			this.topPanel.Controls.Add(this.cmbSendKeys);
			this.topPanel.Controls.Add(this.cmbSendMyKeys);
			this.topPanel.Controls.Add(this.statusBar1);
			this.topPanel.Controls.Add(this.ledCapsLock);
			this.topPanel.Controls.Add(this.ledNumLock);
			this.topPanel.Controls.Add(this.ledScrollLock);
			this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Location = new System.Drawing.Point(0, 0);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(1280, 24);
			this.topPanel.TabIndex = 1;
			// 
			// cmbPower
			// 
			this.cmbPower.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbPower.Items.AddRange(new object[] {
															"-Power Control-",
															"Cycle Power",
															"Turn Power Off",
															"Turn Power On"});
			this.cmbPower.Location = new System.Drawing.Point(128, 0);
			this.cmbPower.Name = "cmbPower";
			this.cmbPower.Size = new System.Drawing.Size(120, 24);
			this.cmbPower.TabIndex = 2;
			this.cmbPower.SelectedValueChanged += new System.EventHandler(this.cmbPower_SelectedValueChanged);
			this.cmbPower.SelectedIndex = 0;
			// 
			// cmbSendKeys
			// 
			this.cmbSendKeys.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSendKeys.Location = new System.Drawing.Point(0, 0);
			this.cmbSendKeys.Name = "cmbSendKeys";
			this.cmbSendKeys.Size = new System.Drawing.Size(120, 24);
			this.cmbSendKeys.TabIndex = 1;
			this.cmbSendKeys.SelectedValueChanged += new System.EventHandler(this.cmbSendKeys_SelectedValueChanged);
			// 
			// cmbSendMyKeys
			// 
			this.cmbSendMyKeys.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSendMyKeys.DropDownWidth = 160;
			this.cmbSendMyKeys.Location = new System.Drawing.Point(256, 0);
			this.cmbSendMyKeys.Name = "cmbSendMyKeys";
			this.cmbSendMyKeys.Size = new System.Drawing.Size(120, 24);
			this.cmbSendMyKeys.TabIndex = 3;
			this.cmbSendMyKeys.SelectedValueChanged += new System.EventHandler(this.cmbSendMyKeys_SelectedValueChanged);
			// 
			// statusBar1
			// 
			this.statusBar1.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.statusBar1.Dock = System.Windows.Forms.DockStyle.None;
			this.statusBar1.Location = new System.Drawing.Point(528, 0);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(400, 24);
			this.statusBar1.TabIndex = 4;
			this.statusBar1.MouseHover += new System.EventHandler(this.statusBar1_MouseHover);
			this.statusBar1.MouseLeave += new System.EventHandler(this.statusBar1_MouseLeave);
			// 
			// ledCapsLock
			// 
			this.ledCapsLock.BackColor = System.Drawing.Color.LightGray;
			this.ledCapsLock.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.ledCapsLock.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.ledCapsLock.Location = new System.Drawing.Point(432, 2);
			this.ledCapsLock.Name = "ledCapsLock";
			this.ledCapsLock.Size = new System.Drawing.Size(40, 20);
			this.ledCapsLock.TabIndex = 5;
			this.ledCapsLock.Text = "Caps";
			this.ledCapsLock.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ledNumLock
			// 
			this.ledNumLock.BackColor = System.Drawing.Color.LightGray;
			this.ledNumLock.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.ledNumLock.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.ledNumLock.Location = new System.Drawing.Point(392, 2);
			this.ledNumLock.Name = "ledNumLock";
			this.ledNumLock.Size = new System.Drawing.Size(40, 20);
			this.ledNumLock.TabIndex = 6;
			this.ledNumLock.Text = "Num";
			this.ledNumLock.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ledScrollLock
			// 
			this.ledScrollLock.BackColor = System.Drawing.Color.LightGray;
			this.ledScrollLock.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.ledScrollLock.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.ledScrollLock.Location = new System.Drawing.Point(472, 2);
			this.ledScrollLock.Name = "ledScrollLock";
			this.ledScrollLock.Size = new System.Drawing.Size(40, 20);
			this.ledScrollLock.TabIndex = 7;
			this.ledScrollLock.Text = "Scroll";
			this.ledScrollLock.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// ChannelCtrl
			// 
			ChannelSelector.ChannelLocked = false;
			ChannelSelector.currentChannel = 0;
			this.ChannelSelector.Location = new System.Drawing.Point(2, 352);
			this.ChannelSelector.Name = "ChannelSelector";
			this.ChannelSelector.Size = new System.Drawing.Size(128, 80);
			this.ChannelSelector.TabIndex = 4;
			this.ChannelSelector.Visible = false;
			this.ChannelSelector.ChannelChanged += new CSViewer.ChannelEventHandler(this.ChannelSelector_ChannelChanged);
			// 
			// ADCPanel
			// 
			this.ADCControlPanel.BackColor = System.Drawing.SystemColors.Control;
			ADCControlPanel.BGain = 0x99;
			ADCControlPanel.BOffset = 0x20;
			ADCControlPanel.ColorOffset = 0;
			ADCControlPanel.GGain = 0x99;
			ADCControlPanel.GOffset = 0x20;
			this.ADCControlPanel.Location = new System.Drawing.Point(2, 520);
			ADCControlPanel.Message = "ADC # ?";
			this.ADCControlPanel.Name = "ADCControlPanel";
			ADCControlPanel.RGain = 0x99;
			ADCControlPanel.ROffset = 0x20;
			this.ADCControlPanel.Size = new System.Drawing.Size(128, 250);
			this.ADCControlPanel.TabIndex = 30;
			this.ADCControlPanel.ColorAdjusted += new ColorAdjustHandler(this.ADCControlPanel_ColorAdjusted);
			// 
			// controlPanel
			// 
			this.controlPanel.BackColor = System.Drawing.SystemColors.Control;
			this.controlPanel.Controls.Add(this.button1);
			this.controlPanel.Controls.Add(this.grpScale);
			this.controlPanel.Controls.Add(this.lblSpeed);
			this.controlPanel.Controls.Add(this.chkEncrypt);
			this.controlPanel.Controls.Add(this.groupBox2);
			this.controlPanel.Controls.Add(this.lblRemoteFocus);
			this.controlPanel.Controls.Add(this.btnConnect);
			this.controlPanel.Controls.Add(this.btnShiftScreen);
			this.controlPanel.Controls.Add(this.btnBlankScreen);
			this.controlPanel.Controls.Add(this.btnOptimizeVideo);
			this.controlPanel.Controls.Add(this.btnDetectVideo);
			this.controlPanel.Controls.Add(this.btnReleaseCSA);
			this.controlPanel.Controls.Add(this.label5);
			this.controlPanel.Controls.Add(this.speedBar);
			this.controlPanel.Controls.Add(this.btnReloadScreen);
			this.controlPanel.Controls.Add(this.btnResyncMouse);
			this.controlPanel.Controls.Add(ChannelSelector);
			this.controlPanel.Controls.Add(ADCControlPanel);
			this.controlPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.controlPanel.Location = new System.Drawing.Point(0, 0);
			this.controlPanel.Name = "controlPanel";
			this.controlPanel.Size = new System.Drawing.Size(132, 1048);
			this.controlPanel.TabIndex = 1;
			this.controlPanel.DoubleClick += new System.EventHandler(this.controlPanel_DoubleClick);
			// 
			// button1
			// 
			this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.button1.Location = new System.Drawing.Point(8, 968);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(120, 20);
			this.button1.TabIndex = 0;
			this.button1.Text = "Take Snapshot";
			this.button1.Visible = false;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// grpScale
			// 
			this.grpScale.Controls.Add(cmbQuality);
			this.grpScale.Controls.Add(hsbResizeScale);
			this.grpScale.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.grpScale.Location = new System.Drawing.Point(2, 440);
			this.grpScale.Name = "grpScale";
			this.grpScale.Size = new System.Drawing.Size(128, 72);
			this.grpScale.TabIndex = 1;
			this.grpScale.TabStop = false;
			this.grpScale.Text = "Scale(100%)";
			// 
			// cmbQuality
			// 
			this.cmbQuality.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbQuality.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmbQuality.Items.AddRange(new object[] {
															"Quality++,Speed--",
															"Quality+,Speed-",
															"Quality-,Speed+",
															"Quality--,Speed++"});
			this.cmbQuality.Location = new System.Drawing.Point(4, 40);
			this.cmbQuality.Name = "cmbQuality";
			this.cmbQuality.Size = new System.Drawing.Size(120, 23);
			this.cmbQuality.TabIndex = 15;
			this.cmbQuality.SelectedIndexChanged += new System.EventHandler(this.cmbQuality_SelectedIndexChanged);
			this.cmbQuality.SelectedIndex = 0;
			// 
			// hsbResizeScale
			// 
			this.hsbResizeScale.Location = new System.Drawing.Point(4, 16);
			this.hsbResizeScale.Maximum = 109;
			this.hsbResizeScale.Minimum = 50;
			this.hsbResizeScale.Name = "hsbResizeScale";
			this.hsbResizeScale.Size = new System.Drawing.Size(120, 16);
			this.hsbResizeScale.TabIndex = 14;
			this.hsbResizeScale.Value = 100;
			this.hsbResizeScale.ValueChanged += new System.EventHandler(this.hsbResizeScale_ValueChanged);
			// 
			// lblSpeed
			// 
			this.lblSpeed.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.lblSpeed.Location = new System.Drawing.Point(16, 336);
			this.lblSpeed.Name = "lblSpeed";
			this.lblSpeed.Size = new System.Drawing.Size(104, 16);
			this.lblSpeed.TabIndex = 26;
			this.lblSpeed.Text = "kb/s";
			this.lblSpeed.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// chkEncrypt
			// 
			this.chkEncrypt.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.chkEncrypt.Location = new System.Drawing.Point(16, 48);
			this.chkEncrypt.Name = "chkEncrypt";
			this.chkEncrypt.Size = new System.Drawing.Size(88, 24);
			this.chkEncrypt.TabIndex = 13;
			this.chkEncrypt.Text = "Encryptic";
			this.chkEncrypt.CheckedChanged += new System.EventHandler(this.chkEncrypt_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.groupBox2.Location = new System.Drawing.Point(8, 32);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(120, 44);
			this.groupBox2.TabIndex = 27;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Security";
			// 
			// lblRemoteFocus
			// 
			this.lblRemoteFocus.BackColor = System.Drawing.Color.LightGray;
			this.lblRemoteFocus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblRemoteFocus.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.lblRemoteFocus.Location = new System.Drawing.Point(2, 2);
			this.lblRemoteFocus.Name = "lblRemoteFocus";
			this.lblRemoteFocus.Size = new System.Drawing.Size(128, 20);
			this.lblRemoteFocus.TabIndex = 28;
			this.lblRemoteFocus.Text = " REMOTE FOCUS ";
			this.lblRemoteFocus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnConnect
			// 
			this.btnConnect.BackColor = System.Drawing.Color.LightGray;
			this.btnConnect.Enabled = false;
			this.btnConnect.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnConnect.Location = new System.Drawing.Point(4, 88);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Size = new System.Drawing.Size(122, 21);
			this.btnConnect.TabIndex = 5;
			this.btnConnect.Text = "Connect . . .";
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// btnShiftScreen
			// 
			this.btnShiftScreen.BackColor = System.Drawing.Color.LightGray;
			this.btnShiftScreen.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.btnShiftScreen.Location = new System.Drawing.Point(4, 264);
			this.btnShiftScreen.Name = "btnShiftScreen";
			this.btnShiftScreen.Size = new System.Drawing.Size(122, 21);
			this.btnShiftScreen.TabIndex = 12;
			this.btnShiftScreen.Text = "Shift Screen";
			this.btnShiftScreen.Click += new System.EventHandler(this.btnShiftScreen_Click);
			// 
			// btnBlankScreen
			// 
			this.btnBlankScreen.BackColor = System.Drawing.Color.LightGray;
			this.btnBlankScreen.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.btnBlankScreen.Location = new System.Drawing.Point(4, 240);
			this.btnBlankScreen.Name = "btnBlankScreen";
			this.btnBlankScreen.Size = new System.Drawing.Size(122, 21);
			this.btnBlankScreen.TabIndex = 11;
			this.btnBlankScreen.Text = "Blank Screen";
			this.btnBlankScreen.Click += new System.EventHandler(this.btnBlankScreen_Click);
			// 
			// btnOptimizeVideo
			// 
			this.btnOptimizeVideo.BackColor = System.Drawing.Color.LightGray;
			this.btnOptimizeVideo.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.btnOptimizeVideo.Location = new System.Drawing.Point(4, 216);
			this.btnOptimizeVideo.Name = "btnOptimizeVideo";
			this.btnOptimizeVideo.Size = new System.Drawing.Size(122, 21);
			this.btnOptimizeVideo.TabIndex = 10;
			this.btnOptimizeVideo.Text = "Optimize Video";
			this.btnOptimizeVideo.Click += new System.EventHandler(this.btnOptimizeVideo_Click);
			// 
			// btnDetectVideo
			// 
			this.btnDetectVideo.BackColor = System.Drawing.Color.LightGray;
			this.btnDetectVideo.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.btnDetectVideo.Location = new System.Drawing.Point(4, 192);
			this.btnDetectVideo.Name = "btnDetectVideo";
			this.btnDetectVideo.Size = new System.Drawing.Size(122, 21);
			this.btnDetectVideo.TabIndex = 8;
			this.btnDetectVideo.Text = "Redetect Video";
			this.btnDetectVideo.Click += new System.EventHandler(this.btnDetectVideo_Click);
			// 
			// btnReleaseCSA
			// 
			this.btnReleaseCSA.BackColor = System.Drawing.Color.LightGray;
			this.btnReleaseCSA.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnReleaseCSA.Location = new System.Drawing.Point(4, 168);
			this.btnReleaseCSA.Name = "btnReleaseCSA";
			this.btnReleaseCSA.Size = new System.Drawing.Size(122, 21);
			this.btnReleaseCSA.TabIndex = 9;
			this.btnReleaseCSA.Text = "Release Ctl-Shft-Alt";
			this.btnReleaseCSA.Click += new System.EventHandler(this.btnReleaseCSA_Click);
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.label5.Location = new System.Drawing.Point(8, 296);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(96, 16);
			this.label5.TabIndex = 29;
			this.label5.Text = "Transfer Speed";
			// 
			// speedBar
			// 
			this.speedBar.Location = new System.Drawing.Point(4, 320);
			this.speedBar.Maximum = 1000;
			this.speedBar.Name = "speedBar";
			this.speedBar.Size = new System.Drawing.Size(120, 16);
			this.speedBar.Step = 5;
			this.speedBar.TabIndex = 5;
			// 
			// btnReloadScreen
			// 
			this.btnReloadScreen.BackColor = System.Drawing.Color.LightGray;
			this.btnReloadScreen.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.btnReloadScreen.Location = new System.Drawing.Point(4, 144);
			this.btnReloadScreen.Name = "btnReloadScreen";
			this.btnReloadScreen.Size = new System.Drawing.Size(122, 21);
			this.btnReloadScreen.TabIndex = 7;
			this.btnReloadScreen.Text = "Reload Screen";
			this.btnReloadScreen.Click += new System.EventHandler(this.btnReloadScreen_Click);
			// 
			// btnResyncMouse
			// 
			this.btnResyncMouse.BackColor = System.Drawing.Color.LightGray;
			this.btnResyncMouse.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.btnResyncMouse.Location = new System.Drawing.Point(4, 120);
			this.btnResyncMouse.Name = "btnResyncMouse";
			this.btnResyncMouse.Size = new System.Drawing.Size(122, 21);
			this.btnResyncMouse.TabIndex = 6;
			this.btnResyncMouse.Text = "Resync Mouse";
			this.btnResyncMouse.Click += new System.EventHandler(this.btnResyncMouse_Click);
			// 
			// Viewer
			// 
			this.Controls.Add(this.controlPanel);
			this.Controls.Add(this.screenPanel);
			this.Name = "Viewer";
			this.Size = new System.Drawing.Size(1412, 1048);
			this.GotFocus += new System.EventHandler(this.Viewer_GotFocus);
			screenPanel.ResumeLayout(false);
			topPanel.ResumeLayout(false);
			controlPanel.ResumeLayout(false);
			grpScale.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion Component Designer generated code

		#region ***** Some Common Event Handler Methods *****
		/// <summary>
		/// Reads and writes the channel held by ChannelSelector; no separate field backs it.
		/// </summary>
		public int CurrentChannel
		{
			get { return ChannelSelector.currentChannel; }
			set { ChannelSelector.currentChannel = value; }
		}
		/// <summary>
		/// Proerty for numbers of channels
		/// </summary>
		public int NumberOfChannels { get { return m_channel_count; } }
		/// <summary>
		/// Get the screen rectangle
		/// </summary>
		public Rectangle ScreenRect { get { return new Rectangle(0,0,screenWidth,screenHeight); }}

		/// <summary>
		/// Port of the remote device.
		/// </summary>
		public int port
		{
			// Passed to Connection2 on each start().
			get { return m_port; }
			set { m_port = value; }
		}
		/// <summary>
		/// SSL port of the remote device.
		/// </summary>
		public int sslPort
		{
			get { return m_sslPort; }
			set { m_sslPort = value; }
		}
		/// <summary>
		/// Remote machine, resolved to its address when set.
		/// </summary>
		public string machine
		{
			get { return m_machine; }
			// Stores Global.getIP's result rather than the given text; start() connects to it and
			// laterInit builds the channel selector's page address from it.
			set { m_machine = Global.getIP(value); }
		}
		/// <summary>
		/// Session key, shares its storage with cookies.
		/// </summary>
		public string key
		{
			// Shares m_cookies with cookies; setting either one replaces the other.
			get { return m_cookies; }
			set { m_cookies = value; }
		}
		public string cookies
		{
			get { return m_cookies; }
			set { m_cookies = value; }
		}
		public string color_calibration
		{
			get { return m_color_calibration; }
			set { m_color_calibration = value; }
		}
		public string channels
		{
			get { return m_channels.ToString(); }
			// Null is ignored, and text that is not a short (for example "abc" or "40000") shows a
			// message box and leaves the previous value.
			set
			{
				if(value != null)
				{
					try
					{
						m_channels = short.Parse(value);
					}
					catch(Exception ex)
					{
						MessageBox.Show("Bad channels number setting.\n"+ex.Message);
					}
				}
			}
		}
		public int numChannels
		{
			get { return m_channel_count; }
			set
			{
				// Zero becomes 1, so numChannels=0 reads back as 1.
				m_channel_count = value;
				if(m_channel_count == 0)
					m_channel_count++;
			}
		}
		public int Goto
		{
			get { return m_target_channel; }
			set
			{
				// Zero becomes -1, the same value as the default, so Goto=0 means no target
				// channel.
				m_target_channel = value;
				if(m_target_channel == 0)
					m_target_channel--;
			}
		}
		public string productType
		{
			get { return m_product_type; }
			set { m_product_type = value; }
		}
		/// <summary>
		/// These index up to 16, so they rely on Global.MAX_CHANNEL being at least 16.
		/// </summary>
		public string outlet1 { get { return m_outlets[1]; } set { m_outlets[1] = value; } }
		public string outlet2 { get { return m_outlets[2]; } set { m_outlets[2] = value; } }
		public string outlet3 { get { return m_outlets[3]; } set { m_outlets[3] = value; } }
		public string outlet4 { get { return m_outlets[4]; } set { m_outlets[4] = value; } }
		public string outlet5 { get { return m_outlets[5]; } set { m_outlets[5] = value; } }
		public string outlet6 { get { return m_outlets[6]; } set { m_outlets[6] = value; } }
		public string outlet7 { get { return m_outlets[7]; } set { m_outlets[7] = value; } }
		public string outlet8 { get { return m_outlets[8]; } set { m_outlets[8] = value; } }
		public string outlet9 { get { return m_outlets[9]; } set { m_outlets[9] = value; } }
		public string outlet10 { get { return m_outlets[10]; } set { m_outlets[10] = value; } }
		public string outlet11 { get { return m_outlets[11]; } set { m_outlets[11] = value; } }
		public string outlet12 { get { return m_outlets[12]; } set { m_outlets[12] = value; } }
		public string outlet13 { get { return m_outlets[13]; } set { m_outlets[13] = value; } }
		public string outlet14 { get { return m_outlets[14]; } set { m_outlets[14] = value; } }
		public string outlet15 { get { return m_outlets[15]; } set { m_outlets[15] = value; } }
		public string outlet16 { get { return m_outlets[16]; } set { m_outlets[16] = value; } }
		public string host1 { get { return m_hosts[1]; } set { m_hosts[1] = value; } }
		public string host2 { get { return m_hosts[2]; } set { m_hosts[2] = value; } }
		public string host3 { get { return m_hosts[3]; } set { m_hosts[3] = value; } }
		public string host4 { get { return m_hosts[4]; } set { m_hosts[4] = value; } }
		public string host5 { get { return m_hosts[5]; } set { m_hosts[5] = value; } }
		public string host6 { get { return m_hosts[6]; } set { m_hosts[6] = value; } }
		public string host7 { get { return m_hosts[7]; } set { m_hosts[7] = value; } }
		public string host8 { get { return m_hosts[8]; } set { m_hosts[8] = value; } }
		public string host9 { get { return m_hosts[9]; } set { m_hosts[9] = value; } }
		public string host10 { get { return m_hosts[10]; } set { m_hosts[10] = value; } }
		public string host11 { get { return m_hosts[11]; } set { m_hosts[11] = value; } }
		public string host12 { get { return m_hosts[12]; } set { m_hosts[12] = value; } }
		public string host13 { get { return m_hosts[13]; } set { m_hosts[13] = value; } }
		public string host14 { get { return m_hosts[14]; } set { m_hosts[14] = value; } }
		public string host15 { get { return m_hosts[15]; } set { m_hosts[15] = value; } }
		public string host16 { get { return m_hosts[16]; } set { m_hosts[16] = value; } }

		/// <summary>
		/// The status bar widens to 800 while the pointer rests on it, so long messages can be
		/// read, and returns to 400 on leave.
		/// </summary>
		private void statusBar1_MouseHover(object sender, System.EventArgs e)
		{
			statusBar1.Width = 800;
		}

		private void statusBar1_MouseLeave(object sender, System.EventArgs e)
		{
			statusBar1.Width = 400;
		}
		/// <summary>
		/// Forwards the quality change to DrawModeChange subscribers.
		/// </summary>
		private void cmbQuality_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(DrawModeChangeEventHandler != null)
				DrawModeChangeEventHandler(cmbQuality,EventArgs.Empty);
		}
		/// <summary>
		/// The status and group title are updated first, and screenScale is set before the event so
		/// that subscribers read the new scale.
		/// </summary>
		protected void hsbResizeScale_ValueChanged(object sender, System.EventArgs e)
		{
			SetStatus("Resize to "+hsbResizeScale.Value+"%");
			grpScale.Text = "Scale("+hsbResizeScale.Value+"%)";
			screenScale = hsbResizeScale.Value/100f;
			if(ScaleChangeEventHandler != null)
				ScaleChangeEventHandler(this,EventArgs.Empty);
		}
		/// <summary>
		/// Sends the panel's current values as one ADC command; it needs an open conn.
		/// </summary>
		public void ADCControlPanel_ColorAdjusted(object sender, ColorAdjustEventArgs e)
		{
			// Gains and the color offset are masked to 8 bits and offsets to 6 bits (0 to 63), so
			// an ROffset of 0x45 is sent as 0x05; ADCIx -1 is sent as 0xFF.
			byte[] buf = Global.cmdADC((0xFF&ADCControlPanel.RGain),(0xFF&ADCControlPanel.GGain),(0xFF&ADCControlPanel.BGain),(0x3F&ADCControlPanel.ROffset),(0x3F&ADCControlPanel.GOffset),(0x3F&ADCControlPanel.BOffset),(0xFF&ADCControlPanel.ColorOffset),(0xFF&ADCIx),(0xFF&ADCChn),0);
			conn.Write(buf);
		}
		public void ChannelSelector_ChannelChanged(object sender, ChannelEventArgs e)
		{
			SetStatus("Channel switched to "+e.Channel);
		}
	
		/// <summary>
		/// Inner part of the event handler, do update speed bar interface.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void conn_SpeedReading(object sender, SpeedReadEventArgs e)
		{
			// Off the window thread the call is queued to run again on it and this call returns
			// without waiting.
			if(runOnWindowThread(new MethodInvoker(delegate { conn_SpeedReading(sender,e); }),false))
				return;
			// Speed bar units are Count divided by Global.HIGHEST_SPEED, capped at the bar's
			// maximum of 1000.
			int sped = (int)(e.Count/Global.HIGHEST_SPEED);
			int freq = (int)e.Frame;
			if(sped > 1000)
				speedBar.Value = 1000;
			else
				speedBar.Value = sped;
			// Shown in kilobytes: a Count of 12345 prints "12.3 kb/s"; the format's negative and
			// zero sections both print 0.0.
			float spd = e.Count/1000f;
			lblSpeed.Text = spd.ToString("#,##0.0;0.0;0.0") +" kb/s "+ freq +" f/s";
		}
		
		public void conn_StatusChanged(object sender, ConnectionEventArgs e)
		{
			// handed on, it runs later: by then the events of a connection dropped meanwhile are stale
			if(runOnWindowThread(new MethodInvoker(delegate { if(sender == conn) conn_StatusChanged(sender,e); }),false))
				return;
			// Runs on the window thread only for the current connection's events.
			switch(e.Status) 
			{
				case ConnStatus.CONNECTED:
					// conn_Connection_Done disables the connect button, and the next two lines
					// enable it again as "Disconnect".
					conn_Connection_Done(sender,null);
					btnConnect.Text="Disconnect";
					btnConnect.Enabled = true;
					break;
				case ConnStatus.DISCONNECTED:
					btnConnect.Text="Connect";
					btnConnect.Enabled = true;
					break;
				case ConnStatus.ERROR:
					SetStatus("Connection error:"+e.Message);
					break;
				case ConnStatus.FAILED:
					btnConnect.Text="Re-Connect";
					btnConnect.Enabled = true;
					break;
				case ConnStatus.DROPED:
					// The count is incremented only for "not logged" drops, because && skips it
					// otherwise; with a limit of 3, the fourth such drop stops retrying and resets
					// the count.
					if(e.Message.IndexOf("not logged") >= 0 && ++connectTryCount <= Global.MAX_CONNECTION_TRY)
					{
						isConnectRequired = true;
					}
					else
					{
						isConnectRequired = false;
						connectTryCount = 0;
					}
					// Restarts through start() when the decision above left isConnectRequired
					// true.
					conn_Connection_Fail(sender,null);
					// Shown only when no retry follows, after the "Disconnected." that
					// conn_Connection_Fail queued.
					if(!isConnectRequired)
						SetStatus("Disconnected: "+e.Message);
					break;
					

			}
		}

        /// <summary>
        /// Passive handler, focus will automaticlly go to remote screen when it is enabled 
        /// and when mouse on the remote screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Viewer_GotFocus(object sender, System.EventArgs e)
		{
            // The remote screen takes focus only while the pointer is over it.
            if (isMouseOnRemoteScreen)
				screen.Focus();
		}
		/// <summary>
		/// Passive method get focus when mouse enter remote screen.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void screen_MouseIn(object sender, System.EventArgs e)
		{
			// The flag is set even without a connection, so conn_Connection_Done can light the
			// focus LED once a connection is made.
			isMouseOnRemoteScreen = true;
			if(conn != null)
				if(conn.isGood)
				{
					lblRemoteFocus.BackColor = Global.ColorLEDOn;
					screen.Focus();
				}
		}
		/// <summary>
		/// Passive method release focus when mouse leved remote screen.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void screen_MouseOut(object sender, System.EventArgs e)
		{
			// Focus moves to the control panel so that the remote screen no longer holds it.
			isMouseOnRemoteScreen = false;
			lblRemoteFocus.BackColor = Global.ColorLEDOff;
			controlPanel.Focus();
		}
		
		/// <summary>
		/// Defalt event handler for conn object disconnection event, that will update UI interface.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void conn_Connection_Fail(object sender,System.EventArgs e)
		{
			// Dropping first leaves conn null, so the restart below creates a new connection from
			// a clean state.
			conn_drop();
			SetStatus("Disconnected.");
			SetElementActive(false);
			setConnectButtonConnectable(true);
			if(isConnectRequired) 
			{
				SetStatus("Start again.");
				start();
			}
		}
		/// <summary>
		/// Default event handler fo conn object connection built event, that will update user interface about re-connection.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void conn_Connection_Done(object sender,System.EventArgs e)
		{
			// The connecting message is removed whether or not the connection is usable.
			screen.SetScreenMessageOff();
			if(conn.isGood)
			{
				// Screen and selector receive the connection before ChannelSwitchTo is called.
				screen.KVMConnection = conn;
				ChannelSelector.KVMConnection = conn;
				ChannelSelector.ChannelSwitchTo(m_target_channel);
				// Records the target as current, including -1 when no target was set.
				m_current_channel = m_target_channel;
				SetElementActive(true);
				setConnectButtonConnectable(false);
				SetStatus("Connected.");
				if(isMouseOnRemoteScreen)
					lblRemoteFocus.BackColor = Global.ColorLEDOn;
			}
			else
			{
				SetStatus("Connection failed.");
			}
		}
		/// <summary>
		/// Do full screen refresh
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnReloadScreen_Click(object sender, System.EventArgs e)
		{
			if(conn != null)
			{
				// Asks for a full screen refresh.
				conn.Write(Global.cmdFullRefresh(true));
				SetStatus("Full screen loaded");
			}
		}
		/// <summary>
		/// Deflat handler for the check button that informed re-connection with SSL configuration.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkEncrypt_CheckedChanged(object sender, System.EventArgs e)
		{
			if(chkEncrypt.Checked)
				screen.SetScreenMessageOn("Try rebuild connection with SSL ...");
			else
				screen.SetScreenMessageOn("Try rebuild connection without SSL ...");
		}
		/// <summary>
		/// Deflac handler for shift screen button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnShiftScreen_Click(object sender, System.EventArgs e)
		{
			// The button text carries the state: "Shift Screen" and "Shift Screen off" contain no
			// "on", so they turn shifting on.
			if(btnShiftScreen.Text.IndexOf("on") > 0)
			{
				btnShiftScreen.Text = "Shift Screen off";
				btnShiftScreen.ForeColor = System.Drawing.Color.Black;
				isShiftScreen = false;
			} 
			else 
			{
				btnShiftScreen.Text = "Shift Screen on";
				btnShiftScreen.ForeColor = System.Drawing.Color.Red;
				isShiftScreen = true;
			}
			SetStatus(btnShiftScreen.Text);
		}
		/// <summary>
		/// Delfault handler for connect button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnConnect_Click(object sender, System.EventArgs e)
		{
			// Text that starts with "C" ("Connect . . .", "Connect") or "Re" ("Re-Connect") starts
			// a connection, and "Disconnect" drops it.
			if(btnConnect.Text.StartsWith("C") || btnConnect.Text.StartsWith("Re"))
			{
				isConnectRequired = true;
				start();
			}
			else if(btnConnect.Text.StartsWith("D"))
			{
				isConnectRequired = false;
				conn_drop();
				SetElementActive(false);
				setConnectButtonConnectable(true);
				SetStatus("Disconnected.");
			}
		}
		/// <summary>
		/// Dfault handler for blanck screen button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnBlankScreen_Click(object sender, System.EventArgs e)
		{
			SetScreenBlank();
		}
		/// <summary>
		/// Handler for optimized video. (video frame capture adjusting)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOptimizeVideo_Click(object sender, System.EventArgs e)
		{
			if(conn != null)
			{
				conn.Write(Global.cmdMiscCommand('a'));
				SetStatus("Video optimized");
			}
		}
		/// <summary>
		/// Hanler for redetect video. (video resolution)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnDetectVideo_Click(object sender, System.EventArgs e)
		{
			if(conn != null)
			{
				conn.Write(Global.cmdMiscCommand('d'));
				SetStatus("Video re-detected");
			}
		}
		/// <summary>
		/// Handler for release Ctrl-Alt-Shift keys.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnReleaseCSA_Click(object sender, System.EventArgs e)
		{
			if(conn != null)
			{
				conn.Write(Global.cmdMiscCommand('m'));
				SetStatus("Ctrl-Shift-Alt released");
			}
		}
		/// <summary>
		/// Handler for resynclonized mouse.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnResyncMouse_Click(object sender, System.EventArgs e)
		{
			if(conn != null)
			{
				conn.Write(Global.cmdMiscCommand('r'));
				SetStatus("Mouse re-synchronized");
			}
		}
		/// <summary>
		/// Hanlder for custom defined key sequence (from config)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbSendMyKeys_SelectedValueChanged(object sender, System.EventArgs e)
		{
			// Row 0 is the title, hence the minus one; resetting to row 0 fires this handler again
			// with -1, which sends nothing.
			int idx = cmbSendMyKeys.SelectedIndex-1;
			if(idx >= 0)
			{
				SetStatus("Sent custum key sequence: "+myKeySeq[idx].Name);
				sendMyKeySequence(myKeySeq[idx].Codes);
			}
			cmbSendMyKeys.SelectedIndex = 0;
		}
		/// <summary>
		/// Handler for emulates key sequence selector event - send it when selected.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbSendKeys_SelectedValueChanged(object sender, System.EventArgs e)
		{
			// Same row mapping and reset as the custom keys combo, here against keySeq.
			int idx = cmbSendKeys.SelectedIndex-1;
			if(idx >= 0)
			{
				SetStatus("Sent key sequence: "+keySeq[idx].Name);
				sendKeySequence(keySeq[idx].Codes);
			}
			cmbSendKeys.SelectedIndex = 0;
		}
		/// <summary>
		/// Handler for power selecter - and issue if plus
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbPower_SelectedValueChanged(object sender, System.EventArgs e)
		{
			// The title row, or channel 0 on a device with several channels, only resets the
			// selection; resetting fires this handler again, and it stops at the "-" test.
			string title = cmbPower.Text;
			if(title.StartsWith("-") ||
				( 1 < NumberOfChannels && ChannelSelector.currentChannel == 0))
				cmbPower.SelectedIndex = 0;
			else
			{
				// The outlet named in the prompt comes from the channel selector.
				string confirmation = "Are you sure to "+title.ToUpper()+" at outlet "+ChannelSelector.currentOutlet+"?";
				DialogResult dr;
				SetStatus("Confirming power-function of controlled device.");
				dr = MessageBox.Show(confirmation,"Power Control Confimation",
					MessageBoxButtons.YesNo,MessageBoxIcon.Question);
				if(DialogResult.No == dr)
					SetStatus("Power-function cancelled.");
				else if(DialogResult.Yes == dr)
				{
					// Stored before the power command is built; channel 0 or -1 becomes 1.
					Global.curChannel = Math.Max(1,CurrentChannel);
					// Chosen from the item text: "Cycle Power" starts with "Cycle", "Turn Power
					// Off" ends with "Off", and "Turn Power On" ends with "On".
					if(title.StartsWith("Cycle"))
					{
						SetStatus("Cycle power of controlled device.");
						conn.Write(Global.cmdPowerCycle());
					}
					else if(title.EndsWith("Off"))
					{
						SetStatus("Turn off power of controlled device.");
						conn.Write(Global.cmdPowerOff());
					}
					else if(title.EndsWith("On"))
					{
						SetStatus("Turn on power of conrtrolled device.");
						conn.Write(Global.cmdPowerOn());
					}
				}
				cmbPower.SelectedIndex = 0;
			}
		}
		#endregion ***** End of Some Common Event Handler Methods *****

		#region ***** Public methods for changing status and indicator user interface *****
		/// <summary>
		/// Change status of user interface indicator.
		/// </summary>
		/// <param name="status"></param>
		public void setLEDs(byte status)
		{
			// Other threads wait until the LEDs are updated.
			if(runOnWindowThread(new MethodInvoker(delegate { setLEDs(status); }),true))
				return;
			// Bit 1 is Scroll Lock, bit 2 Caps Lock and bit 4 Num Lock: status 6 lights Caps and
			// Num and clears Scroll.
			if((status&1) != 0)
				ledScrollLock.BackColor = Global.ColorLEDOn;
			else
				ledScrollLock.BackColor = Global.ColorLEDOff;
			if((status&2) != 0)
				ledCapsLock.BackColor = Global.ColorLEDOn;
			else
				ledCapsLock.BackColor = Global.ColorLEDOff;
			if((status&4) != 0)
				ledNumLock.BackColor = Global.ColorLEDOn;
			else
				ledNumLock.BackColor = Global.ColorLEDOff;
		}
		/// <summary>
		/// Set screen blank.
		/// </summary>
		public void SetScreenBlank()
		{
			screen.blankScreen();
			screen.SetScreenMessageOff();
		}
		#endregion


		// **********************************************
		// ********** Unremarked Interface - We don't know how to deal with **********
		//*************************************************
		/// <summary>
		/// Impossible inherited methods for call interface.
		/// </summary>
		public void GrabFocus()
		{
			lblSpeed.Focus();
		}
		/// <summary>
		/// Action - respond KVM client set video mode.
		/// </summary>
		/// <param name="w">Desired width.</param>
		/// <param name="h">Desired height.</param>
		public void SetVideoMode(int w,int h)
		{
			// Other threads wait until the resize is done.
			if(runOnWindowThread(new MethodInvoker(delegate { SetVideoMode(w,h); }),true))
				return;
			// Sizes are capped at Global.MAX_WIDTH and Global.MAX_HEIGHT before comparing.
			if(w > Global.MAX_WIDTH)
				w = Global.MAX_WIDTH;
			if(h > Global.MAX_HEIGHT)
				h = Global.MAX_HEIGHT;
			if(screenWidth != w || screenHeight != h)
			{
				if(screen != null)
				{
					// Clean buffer when switch to smaller screen.
					if(screenWidth >w || screenHeight > h)
						screen.blankScreen();
				}
				else
					screen = new Screen(this);
				// The connection's input buffer follows the new screen size; without a connection
				// start() is called, and it connects only if isConnectRequired is set.
				screen.Size = new Size(w,h);
				if(conn != null)
					conn.SetInBuffer(screen.Size);
				else
					start();
				// Stored last, because the shrink test above needs the old size.
				screenWidth = w;
				screenHeight = h;
			}
		}
		/// <summary>
		/// Action - request popup window.
		/// </summary>
		/// <param name="msg"></param>
		public void PopupMessage(string msg)
		{
			MessageBox.Show(msg);
		}
		/// <summary>
		/// Action - request popup window with title.
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="caption"></param>
		public void PopupMessage(string msg,string caption)
		{
			if(runOnWindowThread(new MethodInvoker(delegate { PopupMessage(msg,caption); }),true))
				return;
			MessageBox.Show(msg,caption);
		}
		/// <summary>
		/// Hands a call from another thread (the connection's, a timer's) to the window's thread, where
		/// Mono's controls must be used: they hang or crash otherwise. False on the window's thread.
		/// </summary>
		private bool runOnWindowThread(MethodInvoker call,bool wait)
		{
			// On the window thread the caller carries on itself.
			if(!InvokeRequired)
				return false;
			if(!IsHandleCreated)
				return true;	// the window is closed: nothing is left to show it on
			// With wait the caller blocks until the call has run; otherwise the call is queued and
			// the caller returns at once.
			if(wait)
				Invoke(call);
			else
				BeginInvoke(call);
			return true;
		}
		/// <summary>
		/// Action - set message of status bar.
		/// </summary>
		/// <param name="msg"></param>
		public void SetStatus(string msg)
		{
			// through the window's queue from every thread, so that the messages show in the order they were set
			if(IsHandleCreated)
				BeginInvoke(new MethodInvoker(delegate { statusBar1.Text = msg; }));
			else
				statusBar1.Text = msg;
		}
		/// <summary>
		/// Action - Show message of where supposed to be a remote screen.
		/// </summary>
		/// <param name="msg"></param>
		public void ShowMessage(string msg)
		{
			screen.SetScreenMessageOn(msg);
		}

		#region ***** Setup Methods *****
		//**************************************************
		//************ The following methods are setup methods. ***
		//**************************************************
		/// <summary>
		/// Start service. Connection recreation will be execute.
		/// </summary>
		public void start()
		{
			// Runs on every start, including restarts, so settings changed since the last start
			// take effect.
			laterInit();
			if(isConnectRequired)
			{
				screen.SetScreenMessageOn("Connecting . . .");
				SetElementActive(false);
				// The old connection is dropped before the new one exists, and queued events from
				// it then fail the sender == conn test in conn_StatusChanged.
				if(conn != null)
					conn_drop();
				conn = new Connection2(screen,this,m_machine,m_port,m_cookies);
				// Handlers are attached to each new connection; the dropped one keeps its own
				// subscriptions.
				conn.StatusChanged += new StatusChangedHandler(conn_StatusChanged);
				conn.SpeedReading += new SpeedReadingHandler(conn_SpeedReading);
			}
		}
		/// <summary>
		/// Stop service. 
		/// </summary>
		public void stop()
		{
			// Clearing the flag first makes later start() calls build nothing.
			isConnectRequired = false;
			conn_drop();
		}
		/// <summary>
		/// Activate service.
		/// </summary>
		public void activate()
		{
			isActive = true;
		}
		/// <summary>
		/// Deactivate service.
		/// </summary>
		public void deactivate()
		{
			
				isActive=false;
		}

		/// <summary>
		/// Implimentation of setting my key config. Accept string format of config as input.
		/// </summary>
		/// <param name="cfg"></param>
		public void setMyKeyConfig(string cfg)
		{
			// Other threads wait until the combo box has been rebuilt.
			if(runOnWindowThread(new MethodInvoker(delegate { setMyKeyConfig(cfg); }),true))
				return;
			int l = 0;
			try
			{
				// Any exception while building the keys returns before the combo box is touched.
				if(keyBuilder == null)
					keyBuilder = new KeyBuilder();
				keyBuilder.Source = cfg;
				myKeySeq = keyBuilder.KeyDef;
				if(myKeySeq != null)
					l = myKeySeq.Length;
			}
			catch(Exception) { return; }
			// Null or empty key definitions disable the custom keys combo.
			if(l > 0)
			{
				populateKeySeq(cmbSendMyKeys,myKeySeq,"-Send My Keys-");
				cmbSendMyKeys.Enabled = true;
			}
			else
				cmbSendMyKeys.Enabled = false;
			cmbSendMyKeys.Update();
			cmbSendMyKeys.SelectedIndex = 0;
		}
		/// <summary>
		/// ADC response handler.
		/// </summary>
		/// <param name="buf"></param>
		public void ADCCtrlInput(byte[] buf)
		{
			if(runOnWindowThread(new MethodInvoker(delegate { ADCCtrlInput(buf); }),true))
				return;
			// Replies are ignored while the ADC controls are hidden.
			if(showADCControls)
			{
				// Reply layout: bytes 0 to 2 are gains, 3 to 5 offsets, 6 a signed color offset
				// (0xFF reads as -1), 7 the ADC index and 8 the channel.
				ADCControlPanel.RGain = 0xFF & buf[0];
				ADCControlPanel.GGain = 0xFF & buf[1];
				ADCControlPanel.BGain = 0xFF & buf[2];
				ADCControlPanel.ROffset = buf[3];
				ADCControlPanel.GOffset = buf[4];
				ADCControlPanel.BOffset = buf[5];
				ADCControlPanel.ColorOffset = (sbyte)buf[6];
				ADCIx = buf[7];
				ADCChn = buf[8];
				// The index is shown counting from 1: ADCIx 0 shows "ADC #1".
				ADCControlPanel.Message = "ADC #"+(0>ADCIx?"?":(ADCIx+1).ToString());
			}
		}
		private void laterInit()
		{
			// Trimmed and compared case-insensitively, so " YES " turns the ADC panel on; null
			// turns it off.
			if(m_color_calibration != null)
				showADCControls = "yes" == m_color_calibration.Trim().ToLower();
			else
				showADCControls = false;
			ADCControlPanel.Visible = showADCControls;
			if(m_product_type.Trim().ToLower() != "k1" && m_channel_count > 1)
			{
				ChannelSelector.InitChannels(m_hosts,m_channel_count,m_outlets);
				// The selector's page address is built from the resolved machine address.
				ChannelSelector.URLBase = "http://"+m_machine+"/watchers.html";
				ChannelSelector.ChannelLocked = false;
				ChannelSelector.Update();
			}
			// Custom keys return to Global.DEFAULT_CUSTOM_KEYS on every start.
			setMyKeyConfig(Global.DEFAULT_CUSTOM_KEYS);
		}
		#endregion ***** End of setup methods *****
		#region ***** Private Rountines *****
		//**************************************************
		//******* The follwing methods are private methods. *******
		//**************************************************

		/// <summary>
		/// Drop connection and clear.
		/// </summary>
		private void conn_drop()
		{
			// Does nothing when there is no connection.
			if(conn != null)
			{
				try
				{
					// Errors from disconnect or Dispose are swallowed so that the references below
					// are still cleared.
					conn.disconnect("");
					conn.Dispose();
				}
				catch(Exception) {}
				// Screen and selector lose the connection together with conn.
				conn = screen.KVMConnection = null;
				ChannelSelector.KVMConnection = null;
				// Forces a collection and waits for finalizers before returning.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}
		/// <summary>
		/// Enable or disable the connect button.
		/// </summary>
		/// <param name="c"></param>
		private void setConnectButtonConnectable(bool c)
		{
			btnConnect.Enabled = c;
		}
		/// <summary>
		/// Active all elements in window.
		/// </summary>
		/// <param name="x"></param>
		private void SetElementActive(bool x)
		{
			// Callers that want another connect-button state call setConnectButtonConnectable
			// afterwards.
			btnConnect.Enabled = x;

			btnBlankScreen.Enabled = x;
			btnDetectVideo.Enabled = x;
			btnOptimizeVideo.Enabled = x;
			btnReleaseCSA.Enabled = x;
			btnReloadScreen.Enabled = x;
			btnResyncMouse.Enabled = x;
			
			btnShiftScreen.Enabled = x;

			cmbPower.Enabled = x;
			cmbSendKeys.Enabled = x;
			ChannelSelector.Enabled = x;
			ADCControlPanel.Enabled = x;
			cmbSendMyKeys.Enabled = x;
			// The encryption box stays disabled in both states.
			chkEncrypt.Enabled = false;
		}
		/// <summary>
		/// Populate selector - assigned key by Key_Seq object each command button (selecter button).
		/// </summary>
		/// <param name="cb">Selecter object.</param>
		/// <param name="ks">Noted key, then their will be translated into KVM command.</param>
		/// <param name="title">Title.</param>
		private void populateKeySeq(ComboBox cb,Key_Seq[] ks,string title)
		{
			// The title goes first, so combo row i+1 matches ks[i]; an empty array leaves only the
			// title.
			cb.Items.Clear();
			cb.Items.Add(title);
			for(int i=0;i<ks.Length;i++)
				cb.Items.Add(ks[i].Name);
			cb.Update();
			cb.SelectedIndex = 0;
		}

		/// <summary>
		/// Send key code with LIFO sequence.
		/// </summary>
		/// <param name="seq"></param>
		private void sendKeySequence(int[] seq)
		{
			// Keys are pressed in order and released in reverse: the "Ctrl-Alt-Del" entry presses
			// 17, 18, 127 and releases 127, 18, 17.
			for(int i=0;i<seq.Length;i++)
				conn.Write(Global.cmdKBEvent(seq[i],true));
			for(int i=seq.Length-1;i>=0;i--)
				conn.Write(Global.cmdKBEvent(seq[i],false));
		}
		/// <summary>
		/// Send my key sequence.
		/// </summary>
		/// <param name="seq"></param>
		private void sendMyKeySequence(int[] seq)
		{
			// Codes come in key and flag pairs, so the array length must be even; flag bit 1
			// presses and bit 2 releases, and flag 3 does both.
			int key,flag;
			for(int i=0;i<seq.Length;i+=2)
			{
				key = seq[i]; flag = seq[i+1];
				if((flag & 1)!= 0)
					conn.Write(Global.cmdKBEvent(key,true));
				if((flag & 2)!= 0)
					conn.Write(Global.cmdKBEvent(key,false));
			}
		}

		// ***** Screen Generator: For Debug Purpose
		private void controlPanel_DoubleClick(object sender, System.EventArgs e)
		{
			// Each double-click toggles the generator.
			genSwitch = !genSwitch;
			if(genSwitch)
			{
				genBlock = new Thread(new ThreadStart(genB));
				framesThisSecond = 0;
				genBlock.Start();
				// Spins until the new thread reports alive before returning.
				do{}while(!genBlock.IsAlive);
			}
			else
			{
				if(genBlock != null)
				{
					try
					{
						genBlock.Join();	// genB ends with genSwitch: an aborted drawing thread crashes Mono (seen)
						SetStatus("End of generating random color block.");
						// Resets the speed display to zero.
						conn_SpeedReading(null,new SpeedReadEventArgs(0,0));
					}
					catch(Exception) {}
				}
			}
		}
		/// <summary>
		/// Runs on its own thread, adding the bytes each generated block reports and reporting once
		/// per second.
		/// </summary>
		private void genB()
		{
			SetStatus("Start to generate random color block");
			long cnt = 0;
			DateTime start;
			start = DateTime.Now;
			while(genSwitch)
			{
				cnt += screen.GenScreenBlock();
				framesThisSecond++;
				if(DateTime.Now - start >= new System.TimeSpan(0,0,1))
				{
					int i;
					SpeedReadEventArgs e;
					// For the first ten seconds samples are stored; the eleventh tick averages
					// them without storing that second's count.
					if(sampleIndex < 10)
						speedSamples[sampleIndex++] = cnt;
					else
					{
						sampleIndex = 0;
						speedSum = 0;
						for(i=0;i<10;i++)
							speedSum += speedSamples[i];
						// The earlier average counts as one sample among eleven: with every second
						// at 5000, the first round gives 5000 and the next (5000+50000)/11, again
						// 5000.
						if(averageSpeed > 0)
							averageSpeed = (averageSpeed + speedSum) / 11;
						else
							averageSpeed = speedSum / 10;
						SetStatus("Everage speed - "+averageSpeed/1000+" kb/s. "+frameCount+" F/s");
					}
					start = DateTime.Now;
					// Halves toward the new count: 20 before and 30 this second gives 25.
					if(frameCount > 0.0)
						frameCount = (framesThisSecond + frameCount)/2;
					else
						frameCount = framesThisSecond;
					e = new SpeedReadEventArgs(cnt,frameCount);
					// conn_SpeedReading queues the display update to the window thread.
					conn_SpeedReading(null,e);
					cnt = 0; framesThisSecond = 0;
				}
			}
		}

		/// <summary>
		/// The snapshot button is created hidden.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("write the image to file");
			screen.takeSnapshot();
		}
		#endregion
		//*************************
		//************ Other Methods ***
		//*************************

		private void kvmToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Opens a modal form with a new ADC panel, owned by this control.
			Form f = new Form();
			f.Controls.Add(new ADCPanel());
			f.ShowDialog(this);
		}
		#region Color calibration dialog
		private void Viewer_Click(object sender, System.EventArgs e)
		{
			// Same dialog as kvmToolBar_ButtonClick.
			Form f = new Form();
			f.Controls.Add(new ADCPanel());
			f.ShowDialog(this);
		}
		#endregion
	}
	#endregion
}
