/*
 * A Windows Forms control that lets the user pick a channel from a drop-down list, lock or unlock
 * it, and open a web page for the selected channel. InitChannels fills the list with "n: host"
 * entries behind a placeholder at index 0, and the channel number is always parsed back from that
 * text prefix. Choosing an entry does not move the selection: the combo box is put back to
 * m_curSel, a goto-channel command is written to the Connection2 set through KVMConnection, and
 * ChannelChanged is raised. The selection moves only through ChannelSwitchTo or the currentChannel
 * setter, for example when the device reports the new channel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CSViewer
{
    public class ChannelCtrl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbChannel;
        private System.Windows.Forms.Button btnLock;
        private System.Windows.Forms.Button btnViewUser;
        /// <summary>
        /// Backing delegate for ChannelChanged; raised with the chosen channel number after the
        /// goto command has been written.
        /// </summary>
        private ChannelEventHandler ChannelChangedEvent;
        public event ChannelEventHandler ChannelChanged
        {
            add { ChannelChangedEvent += value; }
            remove { ChannelChangedEvent -= value; }
        }
        /// <summary>
        /// Backing delegate for LockChanged; raised with 1 after a lock request and 0 after an
        /// unlock request.
        /// </summary>
        private ChannelEventHandler LockChangedEvent;
        public event ChannelEventHandler LockChanged
        {
            add { LockChangedEvent += value; }
            remove { LockChangedEvent -= value; }
        }

        /// <summary>
        /// Combo box index of the channel in effect; 0 is the placeholder entry and means no
        /// channel.
        /// </summary>
        int m_curSel = 0;
        string m_urlBase = null;
        /// <summary>
        /// Outlet labels indexed by channel number, with slot 0 unused, each carrying the same
        /// prefix as its list entry, e.g. "3: Anonym".
        /// </summary>
        string[] m_outlets = null;
        Connection2 m_conn = null;
        int m_targetChannel = 0;

        private System.ComponentModel.Container components = null;

        public ChannelCtrl()
        {
            InitializeComponent();
            btnLock.Text = "Lock";
        }
        
        protected override void Dispose( bool disposing )
        {
           if (disposing && components != null) components.Dispose();
			
           base.Dispose( disposing );
        }

        public string URLBase { set{m_urlBase = value;} }
        /// <summary>
        /// The lock state lives only in the button caption: "Unlock" means the channel is locked.
        /// </summary>
        public bool ChannelLocked
        {
            get { return btnLock.Text=="Unlock"; }
            set
            {
                // Marshals the set onto the UI thread, since Connection2.run sets this property
                // from its reading thread.
                if (InvokeRequired) { Invoke(new MethodInvoker(delegate { ChannelLocked = value; })); return; }
                if(value) 
                {
                    btnLock.Text="Unlock"; 
                    btnLock.ForeColor = Color.Red;
                }
                else 
                {
                    btnLock.Text="Lock"; 
                    btnLock.ForeColor = Color.Green;
                }
            }
        }
        public Connection2 KVMConnection
        {
            set { m_conn = value;}
        }
        /// <summary>
        /// Channel number of the entry at m_curSel, parsed from its "n: " prefix; 0 while only the
        /// placeholder is listed.
        /// </summary>
        public int currentChannel
        {
            get 
            {
                if (cmbChannel.Items.Count>1)
                    return getChannelNo(cmbChannel.Items[m_curSel].ToString());
                else return 0;
            }
            set
            {
                if(cmbChannel.Items.Count>1)
                {
                    int index = getChannelIndex(value);
                    // Only a listed channel (index above 0) that differs from the current one
                    // moves the selection; unknown numbers are ignored.
                    if (index>0 && index!=m_curSel) 
                    {
                        try 
                        {
                            // m_curSel is updated before SelectedIndex, so the
                            // SelectedIndexChanged handler sees index==m_curSel and returns
                            // without sending a goto command.
                            m_curSel = index;
                            cmbChannel.SelectedIndex = index;
                        }catch{}
                    }
                }
            }
        }

        public string currentOutlet
        {
            get
            {
                // The channel number indexes m_outlets directly, so it must lie within the n+1
                // slots allocated by InitChannels.
                int ch = currentChannel;
                return (ch>0)?m_outlets[ch]:null;
            }
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnViewUser = new System.Windows.Forms.Button();
            this.btnLock = new System.Windows.Forms.Button();
            this.cmbChannel = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnViewUser);
            this.groupBox1.Controls.Add(this.btnLock);
            this.groupBox1.Controls.Add(this.cmbChannel);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.0F);
            this.groupBox1.Location = new System.Drawing.Point(2, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(124, 76);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Channel";
            // 
            // btnViewUser
            // 
            this.btnViewUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnViewUser.Location = new System.Drawing.Point(53, 49);
            this.btnViewUser.Name = "btnViewUser";
            this.btnViewUser.Size = new System.Drawing.Size(70, 21);
            this.btnViewUser.TabIndex = 2;
            this.btnViewUser.Text = "View User";
            this.btnViewUser.Click += new System.EventHandler(this.btnViewUser_Click);
            // 
            // btnLock
            // 
            this.btnLock.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnLock.Location = new System.Drawing.Point(1, 49);
            this.btnLock.Name = "btnLock";
            this.btnLock.Size = new System.Drawing.Size(52, 21);
            this.btnLock.TabIndex = 1;
            this.btnLock.Text = "Lock";
            this.btnLock.Click += new System.EventHandler(this.btnLock_Click);
            // 
            // cmbChannel
            // 
            this.cmbChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbChannel.Location = new System.Drawing.Point(5, 20);
            this.cmbChannel.Name = "cmbChannel";
            this.cmbChannel.Size = new System.Drawing.Size(114, 23);
            this.cmbChannel.TabIndex = 0;
            this.cmbChannel.SelectedIndexChanged += new System.EventHandler(this.cmbChannel_SelectedIndexChanged);
            // 
            // ChannelCtrl
            // 
            this.Controls.Add(this.groupBox1);
            this.Name = "ChannelCtrl";
            this.Size = new System.Drawing.Size(128, 80);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Rebuilds the list from 1-based hosts and outlets arrays of at least n+1 entries; null
        /// hosts are skipped, so list index and channel number can differ: hosts only at 1 and 3
        /// put "3: …" at index 2.
        /// </summary>
        public void InitChannels(string[] hosts, int n, string[] outlets)
        {
            m_outlets = new string[n+1];
            cmbChannel.Items.Clear();
            cmbChannel.Items.Add("-Choose one-");
            for(int i=1;i<=n;i++)
			{
				if(hosts[i]!=null)
				{
                    string prefix = i.ToString()+": ";
					cmbChannel.Items.Add(prefix + hosts[i]);
                    // A null or empty outlet name falls back to "Anonym".
                    if (outlets[i]==null || ""==outlets[i])
                        m_outlets[i] = prefix + "Anonym";
                    else m_outlets[i] = prefix + outlets[i];
				}
			}
			// Shows the placeholder; the selection handler ignores index 0, so nothing is sent.
			cmbChannel.SelectedIndex=0;
			if(m_curSel>=cmbChannel.Items.Count) m_curSel = 0;
			if(cmbChannel.Items.Count>1)
				Visible=true;
        }

        /// <summary>
        /// Moves the selection to channel ch without sending anything; m_curSel is set first so the
        /// handler returns at once, and an unlisted channel selects the placeholder.
        /// </summary>
        public void ChannelSwitchTo(int ch)
        {
            if (InvokeRequired) { Invoke(new MethodInvoker(delegate { ChannelSwitchTo(ch); })); return; }
            if (cmbChannel.Items.Count<=1) return;
            m_curSel = getChannelIndex(ch);
            cmbChannel.SelectedIndex = m_curSel;
        }
        private void btnViewUser_Click(object sender, System.EventArgs e)
        {
            if(m_urlBase!=null)
            {
                // Opens the browser at m_urlBase with the channel number as query string, e.g.
                // base?2; the placeholder parses to 0 and opens nothing.
                int ch = getChannelNo(cmbChannel.SelectedItem.ToString());
                if(ch>0) 
                    System.Diagnostics.Process.Start("iexplore.exe",m_urlBase+"?"+ch);
            }
        }


        private void btnLock_Click(object sender, System.EventArgs e)
        {
            // No lock request without a selected channel.
            if(m_curSel==0) return;
            try 
            {
                // The caption is not changed here; it flips when the device answers and
                // Connection2.run sets ChannelLocked.
                if (!ChannelLocked) 
                {
                    Byte[] b = Global.cmdMiscCommand('L');
                    m_conn.Write(b);
                    LockChangedEvent(this, new ChannelEventArgs(1));
                }
                else 
                {
                    Byte[] b = Global.cmdMiscCommand('U');
                    m_conn.Write(b);
                    LockChangedEvent(this, new ChannelEventArgs(0));
                }
            }catch(Exception){}
        }


        private void cmbChannel_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            int index =  cmbChannel.SelectedIndex;
            // Ignores the current entry and the placeholder, which also ends the nested call
            // caused by resetting SelectedIndex below.
            if(index==m_curSel || index==0) return;
            // Reverts the visible selection until the device confirms the switch through
            // ChannelSwitchTo.
            cmbChannel.SelectedIndex = m_curSel;
            int ch = getChannelNo(cmbChannel.Items[index].ToString());
            if (ch > 0) 
            {
                m_targetChannel = ch;
                try 
                {
                    // The device counts channels from 0 and the list from 1: channel 3 is sent as
                    // 2.
                    Byte[] b = Global.cmdGotoChannel(ch-1);
                    m_conn.Write(b);
                    ChannelLocked = false;
                    ChannelChangedEvent(this, new ChannelEventArgs(ch));
                }catch(Exception){}
            }
        }

        private int getChannelNo(string sel)
        {
            // Parses the digits before the first ':'; an entry without a numeric prefix, such as
            // the placeholder, gives 0.
            try {return int.Parse(sel.Substring(0, sel.IndexOf(':')));} catch{return 0;}
        }
        /// <summary>
        /// Linear search past the placeholder; returns 0 when no entry carries channel ch.
        /// </summary>
        private int getChannelIndex(int ch)
        {
            for(int i=1;i<cmbChannel.Items.Count;i++)
            {
                string s = cmbChannel.Items[i].ToString();
                int cx = getChannelNo(s);
                if(cx>0 && cx==ch) return i;
            }
            return 0;
        }

    }

    public partial class ChannelEventArgs : EventArgs
    {
        int m_param;
        public ChannelEventArgs(int ch)
        {
            m_param = ch;
        }
        public int Channel { get {return m_param;} }
        /// <summary>
        /// Nonzero means locked, matching the 1 or 0 passed with LockChanged.
        /// </summary>
        public bool Lock { get {return m_param!=0;} }
    }
}
