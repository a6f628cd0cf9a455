/*
 * Holds the viewer's shared constants and mutable static settings, and builds the byte packets the
 * client sends to the server. Every builder returns a new array made of an id byte, a length byte
 * counting the bytes after it, and the payload, so cmdConfigRequest is just the CS_CONFIG_REQ id
 * and a length of 0, while cmdServerReset joins six such key packets. Multi-byte numbers go out
 * high byte first. The power builders read the static curChannel, so it must hold the target
 * channel before they are called. csKeyTojava turns WinForms key values into the key codes that
 * keyboard packets carry.
 */
using System.Drawing;
using System.Runtime.Remoting.Messaging;
using System.Text.RegularExpressions;

namespace CSViewer {
public class Global {
    public static int HIGHEST_SPEED = 1000;
    public static double SPEED_SAMPLE_INTERVAL = 1000.0;

    public const int RLE_ESCAPE = 0xdb;
    public const bool BUFFERED_DECODE = false;		// turn on/off buffered decoding

    public const int RECEIVE_TIMEOUT = 1000;		// one second
    public const int MAX_CONNECTION_TRY = 3;		// three try

    public const int MAX_WIDTH = 1280;				// maximum video resolution
    public const int MAX_HEIGHT = 1024;
    public const int MIN_WIDTH = 640;				// minimum video resolution
    public const int MIN_HEIGHT = 480;
    public const int DEFAULT_WIDTH = 1280;			// assumed video resolution
    public const int DEFAULT_HEIGHT = 1024;
    public const int POWER_CYCLE_KEY = 18;			// (alt) power cycle
    public const int POWER_OFF_KEY = 19;			// (pause) power off
    public const int POWER_ON_KEY = 20;				// (caps lock) power on
    public const int POWER_OFF_ALL_KEY = 21;		// (kana) power off all

    /// <summary>
    /// Key codes as placed in keyboard packets, not WinForms Keys values; csKeyTojava and
    /// KeyBuilder's name table both map into this set.
    /// </summary>
    public const int  VK_ALT         = 0x12;
    public const int  VK_CONTROL     = 0x11;
    public const int  VK_SHIFT       = 0x10;
    public const int  VK_DEL         = 0x7F;

    /// <summary>
    /// Several codes here exceed 255, so keyboard packets carry the key in two bytes; VK_AT 0x0200
    /// is sent as 0x02 then 0x00, and VK_F13 0xF000 as 0xF0 then 0x00.
    /// </summary>
    public const int  VK_AMPERSAND   = 0x96;
    public const int  VK_ASTERISK    = 0x97;
    public const int  VK_INSERT      = 0x9B;
    public const int  VK_AT          = 0x0200;
    public const int  VK_BACK_QUOTE  = 0xC0;
    public const int  VK_BACK_SLASH  = 0x5C;
    public const int  VK_BRACELEFT   = 0xA1;
    public const int  VK_BRACERIGHT  = 0xA2;
    public const int  VK_CIRCUMFLEX  = 0x0202;
    public const int  VK_CLOSE_BRACKET = 0x5D;
    public const int  VK_COLON       = 0x0201;
    public const int  VK_COMMA       = 0x2C;
    public const int  VK_DOLLAR      = 0x0203;
    public const int  VK_EQUALS      = 0x3D;
    public const int  VK_EURO_SIGN   = 0x0204;
    public const int  VK_EXCLAMATION_MARK = 0x0205;
    public const int  VK_F13         = 0xF000;
    public const int  VK_F14         = 0xF001;
    public const int  VK_F15         = 0xF002;
    public const int  VK_F16         = 0xF003;
    public const int  VK_F17         = 0xF004;
    public const int  VK_F18         = 0xF005;
    public const int  VK_F19         = 0xF006;
    public const int  VK_F20         = 0xF007;
    public const int  VK_F21         = 0xF008;
    public const int  VK_F22         = 0xF009;
    public const int  VK_F23         = 0xF00A;
    public const int  VK_F24         = 0xF00B;
    public const int  VK_GREATER     = 0xA0;
    public const int  VK_LEFT_PARENTHESIS = 0x0207;
    public const int  VK_LESS        = 0x99;
    public const int  VK_META        = 0x9D;
    public const int  VK_MINUS       = 0x2D;
    public const int  VK_NUMBER_SIGN = 0x0208;
    public const int  VK_OPEN_BRACKET = 0x5B;
    public const int  VK_PERIOD      = 0x2E;
    public const int  VK_PLUS        = 0x0209;
    public const int  VK_PRINTSCREEN = 0x9A;
    public const int  VK_QUOTEDBL    = 0x98;
    public const int  VK_RIGHT_PARENTHESIS = 0x020A;
    public const int  VK_SEMICOLON   = 0x3B;
    public const int  VK_SLASH       = 0x2F;
    public const int  VK_STOP        = 0xFFC8;
    public const int  VK_UNDERSCORE  = 0x020B;
    public const int  VK_UNDO        = 0xFFCB;
    public const int  VK_CONTEXT_MENU = 0x020D;

    public static System.Windows.Forms.Cursor LOCAL_CURSOR  = System.Windows.Forms.Cursors.Cross;
   			
// protocol version
	public static byte PROTOCOL_VERSION  = 0x70;

	/// <summary>
	/// Default macro text in the grammar KeyBuilder parses: [keylist] opens the list, each
	/// [newitem] takes a quoted name, [type] sets the mode for the key names that follow, and [end]
	/// closes the item, so the second item types PRINTSCREEN twice.
	/// </summary>
	public const string DEFAULT_CUSTOM_KEYS	= 
		"[keylist]\n"+
		"[newitem]\"Print Screen\"\n"+
		"[type] PRINTSCREEN\n "+
		"[end]\n"+
		"[newitem]\"Print Screen, Print Screen\"\n"+
		"[type] PRINTSCREEN PRINTSCREEN\n "+
		"[end]\n"+
		"[newitem]\"Scroll Lock\"\n"+
		"[type] SCROLL_LOCK\n "+
		"[end]\n"+
		"[newitem]\"Scroll Lock, Scroll Lock\"\n"+
		"[type] SCROLL_LOCK SCROLL_LOCK\n "+
		"[end]\n";

 	/// <summary>
 	/// curChannel starts at 1 and is copied as one byte into the last position of every power
 	/// packet, so changing it redirects all later power commands.
 	/// </summary>
 	public const int MAX_CHANNEL		= 16;
	public const string VIEW_CHANNEL_USER_URL = "watchers.html";
	public static int numChannels       = 1;
	public static int curChannel        = 1;
	public static bool noVideo          = false;
	public static int curScreenWidth    = DEFAULT_WIDTH;
	public static int curScreenHeight   = DEFAULT_HEIGHT;
	public const int MAX_PENDING_FRAME  = 20;

	public static string MESSAGE_FONT     = "Roman";
	public static float MESSAGE_SIZE      = 24;
	public static Color MESSAGE_COLOR     = Color.White;	
	public static FontStyle MESSAGE_STYLE = FontStyle.Bold;
	public static Color ColorLEDOff       = Color.LightGray;	// LED off
	public static Color ColorLEDOn        = Color.LawnGreen;	// LED on
	public static byte ColorBlank         = 0;
	public static bool VideoError         = false;
	public static int FrameCount          = 0;

// command 
	public const byte NULL_COMMAND			= 0x00;

// server to client
	public const byte SC_VERSION			= 0x56;	// 'V'
	public const byte SC_DRAW				= 0x52;	// 'R'
	public const byte SC_KB_LED			    = 0x4c;	// 'L'
	public const byte SC_ALERT			    = 0x41;	// 'A'
	public const byte SC_STATUS			    = 0x53;	// 'S'
	public const byte SC_HANGUP			    = 0x48;	// 'H'
	public const byte SC_VIDEO_CHG			= 0x4E;	// 'N'
	public const byte SC_CONFIG			    = 0x4F;	// 'O'
	public const byte SC_UPDATED			= 0x6A;	// 'j'
	public const byte SC_NO_VIDEO			= 0x78;	// 'x'	
	public const byte SC_CHAN_CHG			= 0x63;	// 'c'
	public const byte SC_PERCENT			= 0x70;	// 'p'
	public const byte SC_ADC				= 0x44;	// 'D'
	public const byte SC_MISC_CMD			= 0x72;	// 'r'
	public const byte SC_LOCKREPLY		    = 0x6C;	// 'l'
	public const byte SC_UNLOCKREPLY	    = 0x75;	// 'u'

// client to server
	public const byte CS_KB_EVENT			= 0x4B;	// 'K'
	/// <summary>
	/// Client-to-server ids; some bytes repeat across directions, such as 0x4F for SC_CONFIG and
	/// CS_CONFIG_REQ and 0x44 for both ADC ids, so the sending side decides what a byte means.
	/// </summary>
	public const byte CS_MS_EVENT			= 0x4D;	// 'M'
	public const byte CS_POWER_CNTR		    = 0x50;	// 'P'
	public const byte CS_CONFIG_REQ		    = 0x4F;	// 'O'
	public const byte CS_LOGOFF			    = 0x58;	// 'X'
	public const byte CS_UPDATE			    = 0x69;	// 'i'
	public const byte CS_MISC_CMD			= 0x72;	// 'r'
	public const byte CS_GOTOCHAN_CMD		= 0x67;	// 'g'
	public const byte CS_ADC				= 0x44;	// 'D'

// ADC(RGBpos - RGBneg - volt - clock - color - contrast - brightness - flag)
public static byte[] cmdADC(int rGain, int gGain, int bGain, int rOffset, int gOffset, int bOffset, int colorCal,
	int adc, int chn, int flags) {
	// Produces 12 bytes: id, length 10, then the ten arguments in order; each int is cut to its
	// low 8 bits by the byte cast in the default unchecked context, so a gain of 300 goes out as
	// 44.
	byte[] cmd = new byte[] {
	    CS_ADC,	                    // command id, CS_ADC
	    10,		                    // length = 10 bytes
	    (byte)rGain, (byte)gGain,	// red/green gain
	    (byte)bGain,			    // blue gain
	    (byte)rOffset, (byte)gOffset,// red/green black offset
	    (byte)bOffset,	            // blue black offset
        (byte)colorCal,	            // color temperature
	    (byte)adc,	                // adc
	    (byte)chn,		            // channel
	    (byte)flags	                // flags
	};
	return cmd;
}

// protocol version command
public static byte[] cmdProtocolVersion(int vrsn) {
	// Built with the server-to-client id SC_VERSION rather than a CS_ id, carrying the low byte of
	// vrsn as its single payload byte.
	byte[] cmd = new byte[] { SC_VERSION, 0x01, (byte)vrsn};
	return cmd;
}

public static byte[] cmdResyncMouse() {
	// Same three bytes that cmdMiscCommand('r') returns, since 0x72 is the 'r' also used as
	// CS_MISC_CMD.
	byte[] cmd = new byte[] { CS_MISC_CMD, 0x01, 0x72 };
	return cmd;
}

// config request command
public static byte[] cmdConfigRequest() {
	byte[] cmd = new byte[] { CS_CONFIG_REQ, 0x00 };
	return cmd;
}

// misc commands
public static byte[] cmdMiscCommand(char type) {
	// The char is narrowed to its low byte, so only characters below 256 keep their value; the
	// shift builders below are this packet with '<', '>', '^' and 'v'.
	byte[] cmd = new byte[] { CS_MISC_CMD, 0x01, (byte)type };
	return cmd;
}

// goto channel command
public static byte[] cmdGotoChannel(int channel) {
	// Only the low 8 bits of channel are sent, so a channel must lie within 0 to 255 to arrive
	// unchanged.
	byte[] cmd = new byte[] { CS_GOTOCHAN_CMD, 0x01, (byte)channel };
	return cmd;
}

/// <summary>
/// Sends Ctrl-Alt-Del as six back-to-back five-byte key packets: Ctrl, Alt and Del pressed, then
/// Ctrl, Alt and Del released, 30 bytes in all.
/// </summary>
public static byte[] cmdServerReset() {
	int ctrl = VK_CONTROL;
	int alt  = VK_ALT;
	int del  = VK_DEL;
	// Each packet is id, length 3, key high, key low, state, so packet k starts at offset 5k; the
	// state bytes 0x01 sit at offsets 4, 9, 14 and 0x00 at 19, 24, 29, leaving only the key bytes
	// zero here.
	byte[] cmd = new byte[] {
	    CS_KB_EVENT, 0x03, 0, 0,
	    0x01, CS_KB_EVENT, 0x03, 0, 0,
	    0x01, CS_KB_EVENT, 0x03, 0, 0,
	    0x01, CS_KB_EVENT, 0x03, 0, 0,
	    0x00, CS_KB_EVENT, 0x03, 0, 0,
	    0x00, CS_KB_EVENT, 0x03, 0, 0,
	    0x00
	};
	// Key bytes go at offsets 5k+2 and 5k+3, high byte first; VK_CONTROL 0x11 fills offsets 2 and
	// 3 with 0x00 and 0x11.
	cmd[2]  = (byte)((ctrl >> 8) & 0xff); cmd[3]  = (byte)((ctrl & 0xff));
	cmd[7]  = (byte)((alt >> 8) & 0xff);  cmd[8]  = (byte)((alt & 0xff));
	cmd[12] = (byte)((del >> 8) & 0xff);  cmd[13] = (byte)((del & 0xff));
	cmd[17] = (byte)((ctrl >> 8) & 0xff); cmd[18] = (byte)((ctrl & 0xff));
	cmd[22] = (byte)((alt >> 8) & 0xff);  cmd[23] = (byte)((alt & 0xff));
	cmd[27] = (byte)((del >> 8) & 0xff);  cmd[28] = (byte)((del & 0xff));
	return cmd;
}

public static byte[] cmdFullRefresh(bool fullScreen) {
	// The one payload byte is 1 for a full-screen refresh and 0 otherwise.
	byte[] cmd = new byte[] { CS_UPDATE, 0x01, 0 };
	if (fullScreen) 
	   cmd[2] = 0x01;
	else
	   cmd[2] = 0x00;
	return cmd;
}

////////////////////////////// Power Control Commands ////////////////////////

public static byte[] cmdPowerCycle() {
	// Payload is two bytes, the power key constant and the current channel; the all-off command
	// below also stamps curChannel into its packet.
	byte[] cmd = new byte[] { CS_POWER_CNTR, 0x02, POWER_CYCLE_KEY, 0 };
	cmd[3] = (byte)curChannel;
	return cmd;
}

public static byte[] cmdPowerOff() {
	byte[] cmd = new byte[] { CS_POWER_CNTR, 0x02, POWER_OFF_KEY, 0 };
	cmd[3] = (byte)curChannel;
	return cmd;
}

public static byte[] cmdPowerOn() {
	byte[] cmd = new byte[] { CS_POWER_CNTR, 0x02, POWER_ON_KEY, 0 };
	cmd[3] = (byte)curChannel;
	return cmd;
}

public static byte[] cmdPowerOffAll() {
	byte[] cmd = new byte[] { CS_POWER_CNTR, 0x02, POWER_OFF_ALL_KEY, 0 };
	cmd[3] = (byte)curChannel;
	return cmd;
}

/////////////////////// Normal Control Commands //////////////////////////

// LOGOFF command
public static byte[] cmdLogoff() {
    // Logoff has no payload, so its length byte is 0.
    byte[] command = new byte[]{ CS_LOGOFF, 0 };
    return command;
}

// Mouse Event
public static byte[] cmdMouseEvent(int x, int y, int down) {
    // Coordinates go high byte first, so x = 1280, y = 1024 gives 0x05 0x00 0x04 0x00, followed by
    // the low byte of down.
    byte[] command = new byte[]{ CS_MS_EVENT, 0x05, (byte)(x >> 8), (byte)(x & 0xff),
				             (byte)(y >> 8), (byte)(y & 0xff), (byte)(down & 0xff)};
    return command;
}
// Key Event

public static byte[] cmdKBEvent(int key, bool down) {
    // The key code travels high byte first, then 1 for press or 0 for release; VK_CONTROL pressed
    // becomes 0x4B 0x03 0x00 0x11 0x01.
    byte[] command = new byte[]{ CS_KB_EVENT, 0x03, (byte)(key >> 8), (byte)(key & 0xff),
        down ? (byte)1 : (byte)0 };
    return command;
}

public static byte[] cmdShiftLeft() {
	byte[] cmd = new byte[] { CS_MISC_CMD, 0x01, (byte)'<' };
	return cmd;
}

public static byte[] cmdShiftRight() {
	byte[] cmd = new byte[] { CS_MISC_CMD, 0x01, (byte)'>' };
	return cmd;
}

public static byte[] cmdShiftUp() {
	byte[] cmd = new byte[] { CS_MISC_CMD, 0x01, (byte)'^' };
	return cmd;
}

public static byte[] cmdShiftDown() {
	byte[] cmd = new byte[] { CS_MISC_CMD, 0x01, (byte)'v' };
	return cmd;
}

///////////////////////////////////////////////////////////////////////////

	public static string  getIP(string src) {
		Regex rx		= new Regex(@"[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}");
		string s		= rx.Match(src).Value;
	return s;
	}

    /// <summary>
    /// Translates the WinForms keys whose values differ from the packet codes, such as Enter to
    /// 0x0A and the Alt modifier flag to VK_ALT; every other value, including a key combined with
    /// modifier bits, is returned as its raw integer.
    /// </summary>
    public static int csKeyTojava (System.Windows.Forms.Keys k)  {
		switch (k)  {
			case System.Windows.Forms.Keys.Enter:		return 0x0A;
			case System.Windows.Forms.Keys.Alt:			return VK_ALT;
			case System.Windows.Forms.Keys.Control:		return VK_CONTROL;
			case System.Windows.Forms.Keys.Delete:		return VK_DEL;
			case System.Windows.Forms.Keys.Shift:		return VK_SHIFT;
			case System.Windows.Forms.Keys.Insert:		return VK_INSERT;
			case System.Windows.Forms.Keys.PrintScreen:	return VK_PRINTSCREEN;
			case System.Windows.Forms.Keys.Apps:		return VK_CONTEXT_MENU;
			default:									return (int)k;
		}
   	}

} // -- end of Global.cs --//

}
