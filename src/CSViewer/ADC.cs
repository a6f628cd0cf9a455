/*
 * A small panel of seven horizontal scroll bars, each paired with a label that shows its integer
 * value. The bars are red, green and blue gain (start 153), red, green and blue offset (start 32),
 * and one color offset (start 0). When any bar's value changes, its handler copies the value into
 * the label and raises ColorAdjusted with an Adjust code for that bar and the new value. The
 * properties and SetValues move the bars from code. Because setting a different Value raises
 * ValueChanged, those calls fire ColorAdjusted too.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
namespace CSViewer
{
	/**
	 *先源代碼方式上下兩個不同的offset,confuse PIN 那上面是用哪個。
	 * date:2005/10/29
	 * 
	 * Revise:2006/05/24
	 * 因爲想減少一個PIN;所以嘗試把兩個offset switch到一個hsb control中。
	 * 
	 */
	/// <summary>
	/// Summary description for ADCPanel.
	/// </summary>
	public class ADCPanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		/// <summary>
		/// Maximum 269 with LargeChange 15 means dragging or paging stops at 269 - 15 + 1 = 255, so
		/// users reach 0..255, while code may still set values up to 269.
		/// </summary>
		private System.Windows.Forms.HScrollBar hSB_R_Gain;
		private System.Windows.Forms.HScrollBar hSB_G_Gain;
		private System.Windows.Forms.HScrollBar hSB_B_Gain;
		/// <summary>
		/// With Maximum 67 and LargeChange 5, users can reach at most 67 - 5 + 1 = 63.
		/// </summary>
		private System.Windows.Forms.HScrollBar hSB_R_Offset;
		private System.Windows.Forms.HScrollBar hSB_G_Offset;
		private System.Windows.Forms.HScrollBar hSB_B_Offset;
		/// <summary>
		/// LargeChange is left at its default of 10, so users reach -63..63 on this bar.
		/// </summary>
		private System.Windows.Forms.HScrollBar hSB_Color;
		private System.Windows.Forms.Label lbl_R_Gain;
		private System.Windows.Forms.Label lbl_G_Gain;
		private System.Windows.Forms.Label lbl_B_Gain;
		private System.Windows.Forms.Label lbl_R_Offset;
		private System.Windows.Forms.Label lbl_G_Offset;
		private System.Windows.Forms.Label lbl_B_Offset;
		private System.Windows.Forms.Label lbl_Color;
		private System.Windows.Forms.Label lblMsg;
		
		/// <summary>
		/// Backing delegate for ColorAdjusted. It is null while nobody subscribes, which is why
		/// every handler checks it before invoking.
		/// </summary>
		private ColorAdjustHandler ColorAdjustedEvent;
		
		/// <summary>
		/// The Synchronized accessors lock the instance, so add and remove from different threads
		/// do not lose handlers.
		/// </summary>
		public event ColorAdjustHandler ColorAdjusted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {ColorAdjustedEvent += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { ColorAdjustedEvent -= value;}
		}
		private System.ComponentModel.Container components = null;
		
		public ADCPanel()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.hSB_R_Gain = new System.Windows.Forms.HScrollBar();
			this.hSB_G_Gain = new System.Windows.Forms.HScrollBar();
			this.hSB_B_Gain = new System.Windows.Forms.HScrollBar();
			this.hSB_R_Offset = new System.Windows.Forms.HScrollBar();
			this.hSB_G_Offset = new System.Windows.Forms.HScrollBar();
			this.hSB_B_Offset = new System.Windows.Forms.HScrollBar();
			this.hSB_Color = new System.Windows.Forms.HScrollBar();
			this.lbl_R_Gain = new System.Windows.Forms.Label();
			this.lbl_G_Gain = new System.Windows.Forms.Label();
			this.lbl_B_Gain = new System.Windows.Forms.Label();
			this.lbl_R_Offset = new System.Windows.Forms.Label();
			this.lbl_G_Offset = new System.Windows.Forms.Label();
			this.lbl_B_Offset = new System.Windows.Forms.Label();
			this.lbl_Color = new System.Windows.Forms.Label();
			this.lblMsg = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// hSB_R_Gain
			// 
			this.hSB_R_Gain.BackColor = System.Drawing.Color.Red;
			this.hSB_R_Gain.LargeChange = 15;
			this.hSB_R_Gain.Location = new System.Drawing.Point(10, 22);
			this.hSB_R_Gain.Maximum = 269;
			this.hSB_R_Gain.Name = "hSB_R_Gain";
			this.hSB_R_Gain.Size = new System.Drawing.Size(80, 16);
			this.hSB_R_Gain.TabIndex = 0;
			this.hSB_R_Gain.Value = 153;
			this.hSB_R_Gain.ValueChanged += new System.EventHandler(this.hSB_R_Gain_ValueChanged);
			// 
			// hSB_G_Gain
			// 
			this.hSB_G_Gain.BackColor = System.Drawing.Color.Green;
			this.hSB_G_Gain.LargeChange = 15;
			this.hSB_G_Gain.Location = new System.Drawing.Point(10, 39);
			this.hSB_G_Gain.Maximum = 269;
			this.hSB_G_Gain.Name = "hSB_G_Gain";
			this.hSB_G_Gain.Size = new System.Drawing.Size(80, 16);
			this.hSB_G_Gain.TabIndex = 1;
			this.hSB_G_Gain.Value = 153;
			this.hSB_G_Gain.ValueChanged += new System.EventHandler(this.hSB_G_Gain_ValueChanged);
			// 
			// hSB_B_Gain
			// 
			this.hSB_B_Gain.BackColor = System.Drawing.Color.Blue;
			this.hSB_B_Gain.LargeChange = 15;
			this.hSB_B_Gain.Location = new System.Drawing.Point(10, 56);
			this.hSB_B_Gain.Maximum = 269;
			this.hSB_B_Gain.Name = "hSB_B_Gain";
			this.hSB_B_Gain.Size = new System.Drawing.Size(80, 16);
			this.hSB_B_Gain.TabIndex = 2;
			this.hSB_B_Gain.Value = 153;
			this.hSB_B_Gain.ValueChanged += new System.EventHandler(this.hSB_B_Gain_ValueChanged);
			// 
			// hSB_R_Offset
			// 
			this.hSB_R_Offset.BackColor = System.Drawing.Color.Red;
			this.hSB_R_Offset.LargeChange = 5;
			this.hSB_R_Offset.Location = new System.Drawing.Point(12, 100);
			this.hSB_R_Offset.Maximum = 67;
			this.hSB_R_Offset.Name = "hSB_R_Offset";
			this.hSB_R_Offset.Size = new System.Drawing.Size(80, 16);
			this.hSB_R_Offset.TabIndex = 3;
			this.hSB_R_Offset.Value = 32;
			this.hSB_R_Offset.ValueChanged += new System.EventHandler(this.hSB_R_Offset_ValueChanged);
			// 
			// hSB_G_Offset
			// 
			this.hSB_G_Offset.BackColor = System.Drawing.Color.Green;
			this.hSB_G_Offset.LargeChange = 5;
			this.hSB_G_Offset.Location = new System.Drawing.Point(12, 117);
			this.hSB_G_Offset.Maximum = 67;
			this.hSB_G_Offset.Name = "hSB_G_Offset";
			this.hSB_G_Offset.Size = new System.Drawing.Size(80, 16);
			this.hSB_G_Offset.TabIndex = 4;
			this.hSB_G_Offset.Value = 32;
			this.hSB_G_Offset.ValueChanged += new System.EventHandler(this.hSB_G_Offset_ValueChanged);
			// 
			// hSB_B_Offset
			// 
			this.hSB_B_Offset.BackColor = System.Drawing.Color.Blue;
			this.hSB_B_Offset.LargeChange = 5;
			this.hSB_B_Offset.Location = new System.Drawing.Point(12, 134);
			this.hSB_B_Offset.Maximum = 67;
			this.hSB_B_Offset.Name = "hSB_B_Offset";
			this.hSB_B_Offset.Size = new System.Drawing.Size(80, 16);
			this.hSB_B_Offset.TabIndex = 5;
			this.hSB_B_Offset.Value = 32;
			this.hSB_B_Offset.ValueChanged += new System.EventHandler(this.hSB_B_Offset_ValueChanged);
			// 
			// hSB_Color
			// 
			this.hSB_Color.Cursor = System.Windows.Forms.Cursors.Default;
			this.hSB_Color.Location = new System.Drawing.Point(12, 181);
			this.hSB_Color.Maximum = 72;
			this.hSB_Color.Minimum = -63;
			this.hSB_Color.Name = "hSB_Color";
			this.hSB_Color.Size = new System.Drawing.Size(80, 16);
			this.hSB_Color.TabIndex = 6;
			this.hSB_Color.ValueChanged += new System.EventHandler(this.hSB_Color_ValueChanged);
			// 
			// lbl_R_Gain
			// 
			this.lbl_R_Gain.BackColor = System.Drawing.Color.Transparent;
			this.lbl_R_Gain.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbl_R_Gain.ForeColor = System.Drawing.Color.Red;
			this.lbl_R_Gain.Location = new System.Drawing.Point(92, 22);
			this.lbl_R_Gain.Name = "lbl_R_Gain";
			this.lbl_R_Gain.Size = new System.Drawing.Size(28, 16);
			this.lbl_R_Gain.TabIndex = 7;
			this.lbl_R_Gain.Text = "153";
			// 
			// lbl_G_Gain
			// 
			this.lbl_G_Gain.BackColor = System.Drawing.Color.Transparent;
			this.lbl_G_Gain.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbl_G_Gain.ForeColor = System.Drawing.Color.Green;
			this.lbl_G_Gain.Location = new System.Drawing.Point(92, 39);
			this.lbl_G_Gain.Name = "lbl_G_Gain";
			this.lbl_G_Gain.Size = new System.Drawing.Size(28, 16);
			this.lbl_G_Gain.TabIndex = 8;
			this.lbl_G_Gain.Text = "153";
			// 
			// lbl_B_Gain
			// 
			this.lbl_B_Gain.BackColor = System.Drawing.Color.Transparent;
			this.lbl_B_Gain.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbl_B_Gain.ForeColor = System.Drawing.Color.Blue;
			this.lbl_B_Gain.Location = new System.Drawing.Point(92, 56);
			this.lbl_B_Gain.Name = "lbl_B_Gain";
			this.lbl_B_Gain.Size = new System.Drawing.Size(28, 16);
			this.lbl_B_Gain.TabIndex = 9;
			this.lbl_B_Gain.Text = "153";
			// 
			// lbl_R_Offset
			// 
			this.lbl_R_Offset.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbl_R_Offset.ForeColor = System.Drawing.Color.Red;
			this.lbl_R_Offset.Location = new System.Drawing.Point(96, 100);
			this.lbl_R_Offset.Name = "lbl_R_Offset";
			this.lbl_R_Offset.Size = new System.Drawing.Size(24, 16);
			this.lbl_R_Offset.TabIndex = 10;
			this.lbl_R_Offset.Text = "32";
			// 
			// lbl_G_Offset
			// 
			this.lbl_G_Offset.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbl_G_Offset.ForeColor = System.Drawing.Color.Green;
			this.lbl_G_Offset.Location = new System.Drawing.Point(96, 117);
			this.lbl_G_Offset.Name = "lbl_G_Offset";
			this.lbl_G_Offset.Size = new System.Drawing.Size(24, 16);
			this.lbl_G_Offset.TabIndex = 11;
			this.lbl_G_Offset.Text = "32";
			// 
			// lbl_B_Offset
			// 
			this.lbl_B_Offset.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbl_B_Offset.ForeColor = System.Drawing.Color.Blue;
			this.lbl_B_Offset.Location = new System.Drawing.Point(96, 136);
			this.lbl_B_Offset.Name = "lbl_B_Offset";
			this.lbl_B_Offset.Size = new System.Drawing.Size(24, 16);
			this.lbl_B_Offset.TabIndex = 12;
			this.lbl_B_Offset.Text = "32";
			// 
			// lbl_Color
			// 
			this.lbl_Color.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));

			this.lbl_Color.Location = new System.Drawing.Point(96, 181);
			this.lbl_Color.Name = "lbl_Color";
			this.lbl_Color.Size = new System.Drawing.Size(28, 16);
			this.lbl_Color.TabIndex = 13;
			this.lbl_Color.Text = "0";
			// 
			// lblMsg
			// 
			this.lblMsg.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.lblMsg.Location = new System.Drawing.Point(8, 212);
			this.lblMsg.Name = "lblMsg";
			this.lblMsg.Size = new System.Drawing.Size(108, 16);
			this.lblMsg.TabIndex = 14;
			this.lblMsg.Text = "ADC # ?";
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.groupBox3);
			this.panel1.Controls.Add(this.groupBox2);
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Controls.Add(this.lblMsg);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(128, 240);
			this.panel1.TabIndex = 15;
			// 
			// groupBox3
			// 
			this.groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.groupBox3.Location = new System.Drawing.Point(2, 159);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(120, 48);
			this.groupBox3.TabIndex = 15;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Color Offset";
			// 
			// groupBox2
			// 
			this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.groupBox2.Location = new System.Drawing.Point(2, 80);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(120, 78);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Offset";
			// 
			// groupBox1
			// 
			this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.groupBox1.Location = new System.Drawing.Point(2, 2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(120, 78);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Gain";
			// 
			// ADCPanel
			// 
			this.BackColor = System.Drawing.SystemColors.Control;			
			this.Controls.Add(this.lbl_Color);
			this.Controls.Add(this.lbl_B_Offset);
			this.Controls.Add(this.lbl_G_Offset);
			this.Controls.Add(this.lbl_R_Offset);
			this.Controls.Add(this.lbl_B_Gain);
			this.Controls.Add(this.lbl_G_Gain);
			this.Controls.Add(this.lbl_R_Gain);
			this.Controls.Add(this.hSB_Color);
			this.Controls.Add(this.hSB_B_Offset);
			this.Controls.Add(this.hSB_G_Offset);
			this.Controls.Add(this.hSB_R_Offset);
			this.Controls.Add(this.hSB_B_Gain);
			this.Controls.Add(this.hSB_G_Gain);
			this.Controls.Add(this.hSB_R_Gain);
			this.Controls.Add(this.panel1);
			this.Name = "ADCPanel";
			this.Size = new System.Drawing.Size(128, 240);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			
		}
		
		/// <summary>
		/// The setter throws ArgumentOutOfRangeException if value lies outside the bar's
		/// Minimum..Maximum. It writes the label itself so the text is right even when the value is
		/// unchanged and no ValueChanged is raised.
		/// </summary>
		public int RGain
		{
			get{return this.hSB_R_Gain.Value;}
			set
			{
				hSB_R_Gain.Value = value;
				lbl_R_Gain.Text  = toDisplayFormat(value);
			}
		}
		public int GGain
		{
			get{return hSB_G_Gain.Value;}
			set
			{
				hSB_G_Gain.Value = value;
				lbl_G_Gain.Text  = toDisplayFormat(value);
			}
		}
		
		public int BGain
		{
			get{return hSB_B_Gain.Value;}
			set
			{
				hSB_B_Gain.Value  = value;
				lbl_B_Gain.Text   = toDisplayFormat(value);
			}
		}
		
		public int ROffset
		{
			get{return hSB_R_Offset.Value;}
			set
			{
				hSB_R_Offset.Value = value;
				lbl_R_Offset.Text  =  toDisplayFormat(value);
			}
		}
		
		public int GOffset
		{
			get{return hSB_G_Offset.Value ;}
			set
			{
				hSB_G_Offset.Value = value;
				lbl_G_Offset.Text  = toDisplayFormat(value);
			}
		}
		
		public int BOffset
		{
			get{return hSB_B_Offset.Value;}
			set
			{
				hSB_B_Offset.Value = value;
				lbl_B_Offset.Text  = toDisplayFormat(value);
			}
		}
		
		public int ColorOffset
		{
			get{return hSB_Color.Value;}
			set
			{
				hSB_Color.Value = value;
				lbl_Color.Text  = toDisplayFormat(value);
			}
		}
		
		/// <summary>
		/// Free text in the bottom label, shown as "ADC # ?" until set.
		/// </summary>
		public string Message
		{
			get{ return lblMsg.Text;}
			set{ lblMsg.Text = value;}
		}
		
		/// <summary>
		/// Runs for user moves and for code that assigns a new Value. The label is updated first,
		/// so subscribers see the panel already showing the value.
		/// </summary>
		private void hSB_R_Gain_ValueChanged(object sender, System.EventArgs e)
		{
			int val        = this.hSB_R_Gain.Value;
			lbl_R_Gain.Text = toDisplayFormat(val);
			//fire event

			if (ColorAdjustedEvent != null)
				ColorAdjustedEvent (this, new ColorAdjustEventArgs(Adjust.R_GAIN,val));
		}

		private void hSB_G_Gain_ValueChanged(object sender, System.EventArgs e)
		{
			int val        = this.hSB_G_Gain.Value;
			lbl_G_Gain.Text = toDisplayFormat(val);			
			//fire event
			if (ColorAdjustedEvent != null)
				ColorAdjustedEvent (this, new ColorAdjustEventArgs(Adjust.G_GAIN,val));
		}

		private void hSB_B_Gain_ValueChanged(object sender, System.EventArgs e)
		{
			int val        = this.hSB_B_Gain.Value;
			lbl_B_Gain.Text = toDisplayFormat(val);
			//fire event
			if (ColorAdjustedEvent != null)
				ColorAdjustedEvent (this, new ColorAdjustEventArgs(Adjust.B_GAIN,val));
		}

		private void hSB_R_Offset_ValueChanged(object sender, System.EventArgs e)
		{			
			int val        = this.hSB_R_Offset.Value;
			lbl_R_Offset.Text = toDisplayFormat(val);
			// The Adjust code is the only thing that tells subscribers which of the seven bars
			// moved.
			if (ColorAdjustedEvent != null)
				ColorAdjustedEvent (this, new ColorAdjustEventArgs(Adjust.R_OFFSET,val));
		}

		private void hSB_G_Offset_ValueChanged(object sender, System.EventArgs e)
		{			
			int val        = this.hSB_G_Offset.Value;
			lbl_G_Offset.Text = toDisplayFormat(val);
			if (ColorAdjustedEvent != null)
				ColorAdjustedEvent (this, new ColorAdjustEventArgs(Adjust.G_OFFSET,val));
		}

		private void hSB_B_Offset_ValueChanged(object sender, System.EventArgs e)
		{
			int val        = this.hSB_B_Offset.Value;
			lbl_B_Offset.Text = toDisplayFormat(val);
			if (ColorAdjustedEvent != null)
				ColorAdjustedEvent (this, new ColorAdjustEventArgs(Adjust.B_OFFSET,val));
		}

		private void hSB_Color_ValueChanged(object sender, System.EventArgs e)
		{
			int val        = this.hSB_Color.Value;
			lbl_Color.Text = toDisplayFormat(val);			
			if (ColorAdjustedEvent != null)
				ColorAdjustedEvent (this, new ColorAdjustEventArgs(Adjust.COLOR_OFFSET,val));
		}
		
		/// <summary>
		/// All value labels use this formatting, so changing it here changes every label.
		/// </summary>
		private string toDisplayFormat(int v){ return v.ToString();}
		
		
		/// <summary>
		/// Each changed bar raises ColorAdjusted, so subscribers can get up to seven events in
		/// argument order. An out-of-range value throws partway, leaving earlier bars already set.
		/// </summary>
		public void SetValues(int rG, int gG ,int bG, int rO ,int gO ,int bO, int c, string msg)
		{
			hSB_R_Gain.Value = rG;
			lbl_R_Gain.Text  = toDisplayFormat(rG);

			hSB_G_Gain.Value = gG;
			lbl_G_Gain.Text  = toDisplayFormat(gG);

			hSB_B_Gain.Value = bG;
			lbl_B_Gain.Text = toDisplayFormat(bG);

			hSB_R_Offset.Value = rO;
			lbl_R_Offset.Text  = toDisplayFormat(rO);

			hSB_G_Offset.Value = gO;
			lbl_G_Offset.Text  = toDisplayFormat(gO);

			hSB_B_Offset.Value = bO;
			lbl_B_Offset.Text  = toDisplayFormat(bO);

			hSB_Color.Value = c;
			lbl_Color.Text  = toDisplayFormat(c);

			lblMsg.Text     = msg;

		}
	}
		
	public partial class ColorAdjustEventArgs : EventArgs
	{
		/// <summary>
		/// Which bar changed; paired with m_value, the bar's new value.
		/// </summary>
		private Adjust m_adj;
		private int    m_value;
		
		public ColorAdjustEventArgs(Adjust adj, int v)
		{
			m_adj   = adj;
			m_value = v;
		}

		public Adjust Adjustment
		{ get {return m_adj;}}

		public int Value
		{ get {return m_value;}}
	}
	
}
