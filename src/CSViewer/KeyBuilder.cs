/*
 * Turns macro text into named key sequences, each a flat list of key code and key state pairs.
 * Each constructor clears and refills two static tables, key names to codes and bracketed words to
 * parser verbs, then parses a non-empty source; setting Source reparses. Parsing splits the text
 * into tokens; each [newitem] takes the next token as its name, getActions reads keys up to [end],
 * and the loop adds new Key_Seq(name, result) to newOpt. The tables are static and shared by all
 * instances, so Dispose on any instance empties them for the others.
 */
using System;

using System.Collections;
using System.Globalization;

namespace CSViewer
{
/// <summary>
///     A Class Constructing Dictionaries and support parsing of given file with a special format
/// </summary>
/// 
public partial class KeyBuilder : IDisposable {

//////////////////////////////////////////////////////////////////////////////////7

	static System.Collections.Hashtable  myDict          = new System.Collections.Hashtable();
	/// <summary>
	/// A lookup miss returns null from the Hashtable indexer, which getVerb and getKeyCode turn
	/// into their fallbacks; lookups are case-sensitive.
	/// </summary>
	static private Hashtable myCmd        = new Hashtable();
	/// <summary>
	/// Key_Seq items from the latest parse, in source order; each parse starts a new list.
	/// </summary>
	ArrayList newOpt        = null;
	string    source        = null;
	Key_Seq []myKeySeq      = null;
	/// <summary>
	/// Tokens of the current source; getActions reads them through the index the caller passes by
	/// ref.
	/// </summary>
	string  [] words        = null;

//////////////////////////////////////////////////////////////////////////////////
///

	public KeyBuilder(string src)
	{
		// Tables are filled before keyParse runs, since parsing looks up every token in them.
		initKeyDictionary();
		initCmdDictionary();
		source = src;
		// A null or empty source leaves newOpt null, whereas the setter below parses any non-null
		// value.
		if ( source != null && source.Length !=0)
		     keyParse();
	}

	public KeyBuilder() // constructor without source to parse
	{
		initKeyDictionary();
		initCmdDictionary();
	}

	public string Source 
	{ set { source = value; if  (source != null ) keyParse(); }
	}

	private void   keyParse()
	{
		words   = tokenize(source.Split(new Char [] {' ', '\r', '\n' }));
		int i   = 0;
		string name;
		newOpt  = new ArrayList();
		newOpt.Clear();

        CVerb c;

		while  (i < words.Length )	// pass 1: check the syntax validity
		{	
			 
			// The index advances before the switch, so a token that is not a verb is skipped here,
			// and after a [newitem] i already points at the item's name.
			c        = getVerb(words[i++]);
			switch ( c)
			{
   				case CVerb.Ignore:							
						continue;

				case CVerb.New:
						// If getActions stops early it leaves i on the token that stopped it, so
						// the outer loop resumes there and a stray [newitem] inside an item starts
						// the next item; a [newitem] as the last token makes words[i++] throw and
						// the catch drops it.
						try {
							name      = words[i++];
							int[] seq = getActions(ref i);
					        newOpt.Add(new Key_Seq(name,seq));
						}
						catch {}
						continue;
			
				default:
						continue;
			}
		}

	}

///////////////////////////////////////////////////////////////////////////////

	private CVerb  getVerb(string w)
	{
		// Unboxing the null that a missing key returns throws, so any word outside the verb table,
		// every key name included, comes back as Unknown.
		try      {
		           return (CVerb)myCmd[w];
		         }
		catch    {
		           return CVerb.Unknown; // if not found, must be a user defined cmd
		         }														
	}

	private object getKeyCode(string s)	// maybe null type
	{
		if ( s == null ) return null;
		// Table names win over hex: "F1" gives 112, while "F25", not in the table, is parsed as
		// 0xF25 = 3877; plain digits are also read as hex, so "41" gives 65.
		try      {
		           return (int)myDict[s];
		         }
		catch    {
					try {
		               s = s.Trim();
		               if (s.StartsWith("0x") || s.StartsWith("0X"))
		                  s = s.Substring(2);
					   // An optional 0x or 0X prefix is stripped; text that is not hex yields
					   // null.
					   return int.Parse(s, NumberStyles.HexNumber);
		            } 
		            catch {return null;}
		}
   	}

	// a key sequence doesn't have to be within a newitem 
	// because a macro or power on/off command may use this structure
	private int[] getActions(ref int i)
	{
		// Reads from words[i] through [end] or the end of words, leaving i just past what it
		// consumed, and returns null, rejecting the item, on an unresolvable key name or any verb
		// other than Up, Down, Type or End.
		CVerb c = CVerb.New;
		// The state applies to every following key until another state verb: "[down] CONTROL ALT
		// [up] ALT CONTROL [end]" gives {17,1,18,1,18,2,17,2}.
		int   p = 3; // on Up or Down , StopJavaEvent default to 3
		ArrayList a = new ArrayList();
		int j;
		while (CVerb.End != c && i < words.Length )
		{	
			c        = getVerb(words[i]);
			switch ( c)
			{
				case CVerb.Unknown:	// default to
						// A null from getKeyCode fails the int unboxing, which the catch turns
						// into a rejected item.
						try      { j = (int)getKeyCode(words[i]); }
						catch    {return null;}
						a.Add(j);
						a.Add(p);		// StopJavaEvent,p=3
						break;

				case CVerb.End:							
						break;
				case CVerb.Down:
						p=1;			// up/down, StopJavaEvent, p=1
						break;
				case CVerb.Up:
						p=2;
						break;
				case CVerb.Type:
						p=3;
						break;
				default:
		                return null;
			}
			// Also runs for [end], so the caller continues after it.
			i = i+1;
		}
	// Without [end], the pairs read so far are still returned.
	int[] b = new int[a.Count];
	a.CopyTo(b);
	return b;
	}


///////////////////////////////////////////////////////////////////////////

	private void    initCmdDictionary()
	{		
		// Clearing first lets a second instance refill the static tables, since Hashtable.Add
		// throws on a key already present.
		myCmd.Clear();
		myCmd.Add( "[keylist]" ,     CVerb.Ignore );
		myCmd.Add( "[newitem]" ,     CVerb.New    );
		myCmd.Add( "[up]"      ,     CVerb.Up     );
		myCmd.Add( "[down]"    ,     CVerb.Down   ); 
		myCmd.Add( "[type]"    ,     CVerb.Type   );
		myCmd.Add( "[end]"     ,     CVerb.End    );
	}

	private void    initKeyDictionary()
	{
		myDict.Clear();
		myDict.Add("ACCEPT",30);		 
		myDict.Add("ALT",Global.VK_ALT);
		myDict.Add("AMPERSAND",Global.VK_AMPERSAND);
		myDict.Add("ASTERISK",Global.VK_ASTERISK);
		myDict.Add("AT",Global.VK_AT);
		myDict.Add("BACK_QUOTE",Global.VK_BACK_QUOTE);
		myDict.Add("BACK_SLASH", Global.VK_BACK_SLASH);
		myDict.Add("BACK_SPACE",8);
		myDict.Add("BRACELEFT",Global.VK_BRACELEFT);
		myDict.Add("BRACERIGHT",Global.VK_BRACERIGHT);
		myDict.Add("CANCEL",3);
		myDict.Add("CAPS_LOCK",20);
		myDict.Add("CIRCUMFLEX",Global.VK_CIRCUMFLEX);
		myDict.Add("CLEAR",12);
		myDict.Add("CLOSE_BRACKET",Global.VK_CLOSE_BRACKET);
		myDict.Add("COLON",Global.VK_COLON);
		myDict.Add("COMMA",Global.VK_COMMA);
		myDict.Add("CONTROL",Global.VK_CONTROL);
		myDict.Add("CONVERT",28);
		myDict.Add("DECIMAL",110);
		myDict.Add("DELETE",Global.VK_DEL);
		myDict.Add("DIVIDE",111);
		myDict.Add("DOLLAR",Global.VK_DOLLAR);
		myDict.Add("DOWN",40);
		myDict.Add("END",35);
		myDict.Add("ENTER",10);
		myDict.Add("EQUALS",Global.VK_EQUALS);
		myDict.Add("ESCAPE",27);
		myDict.Add("EURO_SIGN",Global.VK_EURO_SIGN);
		myDict.Add("EXCLAMATION_MARK", Global.VK_EXCLAMATION_MARK);
		myDict.Add("F1",112);
		myDict.Add("F2",113);
		myDict.Add("F3",114);
		myDict.Add("F4",115);
		myDict.Add("F5",116);
		myDict.Add("F6",117);
		myDict.Add("F7",118);
		myDict.Add("F8",119);
		myDict.Add("F9",120);
		myDict.Add("F10",121);
		myDict.Add("F11",122);
		myDict.Add("F12",123);
		myDict.Add("F13",Global.VK_F13);
		myDict.Add("F14",Global.VK_F14);
		myDict.Add("F15",Global.VK_F15);
		myDict.Add("F16",Global.VK_F16);
		myDict.Add("F17",Global.VK_F17);
		myDict.Add("F18",Global.VK_F18);
		myDict.Add("F19",Global.VK_F19);
		myDict.Add("F20",Global.VK_F20);
		myDict.Add("F21",Global.VK_F21);
		myDict.Add("F22",Global.VK_F22);
		myDict.Add("F23",Global.VK_F23);
		myDict.Add("F24",Global.VK_F24);
		myDict.Add("FINAL",24);
		myDict.Add("GREATER",Global.VK_GREATER);
		myDict.Add("HELP",0x9C);
		myDict.Add("HOME",36);
		myDict.Add("INSERT",Global.VK_INSERT);
		myDict.Add("KANA",21);
		myDict.Add("KANJI",25);
		myDict.Add("LEFT",37);
		myDict.Add("LEFT_PARENTHESIS",Global.VK_LEFT_PARENTHESIS);
		myDict.Add("LESS",Global.VK_LESS);
		myDict.Add("META",Global.VK_META);
		myDict.Add("MINUS",Global.VK_MINUS);
		myDict.Add("MODECHANGE",31);
		myDict.Add("MULTIPLY",106);
		myDict.Add("NUM_LOCK",144);
		myDict.Add("NUMBER_SIGN",Global.VK_NUMBER_SIGN);
		myDict.Add("NUMPAD0",96);
		myDict.Add("NUMPAD1",97);
		myDict.Add("NUMPAD2",98);
		myDict.Add("NUMPAD3",99);
		myDict.Add("NUMPAD4",100);
		myDict.Add("NUMPAD5",101);
		myDict.Add("NUMPAD6",102);
		myDict.Add("NUMPAD7",103);
		myDict.Add("NUMPAD8",104);
		myDict.Add("NUMPAD9",105);
		myDict.Add("NONCONVERT",29);
		myDict.Add("OPEN_BRACKET",Global.VK_OPEN_BRACKET);
		myDict.Add("PAGE_DOWN",34);
		myDict.Add("PAGE_UP",33);
		myDict.Add("PAUSE",19);					// 19=VK_PAUSE
		myDict.Add("PERIOD",Global.VK_PERIOD);
		myDict.Add("PLUS",Global.VK_PLUS);
		myDict.Add("PRINTSCREEN",Global.VK_PRINTSCREEN);
		myDict.Add("QUOTE",222);
		myDict.Add("QUOTEDBL",Global.VK_QUOTEDBL);
		myDict.Add("RIGHT",39);
		myDict.Add("RIGHT_PARENTHESIS",Global.VK_RIGHT_PARENTHESIS);
		myDict.Add("SCROLL_LOCK",145);
		myDict.Add("SEMICOLON",Global.VK_SEMICOLON);
		// Names may share a code, as SEPARATER and SEPARATOR do, but each name can be added only
		// once.
		myDict.Add("SEPARATER",108);	
		myDict.Add("SEPARATOR",108);
		myDict.Add("SHIFT",Global.VK_SHIFT);
		myDict.Add("SLASH",Global.VK_SLASH);
		myDict.Add("SPACE",32);
		myDict.Add("STOP",Global.VK_STOP);
		myDict.Add("SUBTRACT",109);
		myDict.Add("TAB",9);
		myDict.Add("UNDERSCORE",Global.VK_UNDERSCORE);
		myDict.Add("UNDO",Global.VK_UNDO);
		myDict.Add("UP",38);
		
		// some unknow .NET key codes
		myDict.Add("LShift",0xFFE1);
		myDict.Add("RShift",0xFFE2);
		myDict.Add("LControl",0xFFE3);
		myDict.Add("RControl",0xFFE4);
		myDict.Add("LAlt",0xFFE5);
		myDict.Add("RAlt",0xFFE6);
		myDict.Add("Windows",0xFFE7);
		myDict.Add("LWindows",0xFFE7);
		myDict.Add("RWindows",0xFFE8);
		myDict.Add("Power",0xF002);
		myDict.Add("Sleep",0xF003);
		myDict.Add("Wake",0xF004);
    
		return ;
	}

/////////////  *** D I S P O S E *** ///////////////////

	public void Dispose()
	{
		// Empties the static tables, so lookups by any other live instance find nothing until
		// another constructor refills them.
		myDict.Clear();
		myCmd.Clear();
		newOpt        = null;
		myKeySeq      = null;

	}

/////////////  *** Private data Member *** ///////////////////
	enum CVerb:int {


			// only 3 Key States are allowed, others are StopJavaEvent are Type-command
			Type        = 0x04,
			/// <summary>
			/// These values only identify parser verbs; the states stored in sequences are the p
			/// values 1, 2 and 3 set in getActions.
			/// </summary>
			Down        = 0x03,
			Up          = 0x05,

			/// <summary>
			/// Ignore, New and End follow implicitly, taking 0, 1 and 2.
			/// </summary>
			Unknown  = -1,
			Ignore,
			New,
			End
		} ;
	
	}   

}
