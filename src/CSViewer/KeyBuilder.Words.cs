using System;
using System.Collections;

namespace CSViewer
{
public partial class KeyBuilder {

	/// <summary>
	///     The key items that keyParse collected; an item whose keys did not parse is left out.
	/// </summary>
	public Key_Seq[] KeyDef
	{
		get {
			ArrayList a = new ArrayList();
			if (newOpt != null)
				foreach (Key_Seq k in newOpt)
					if (k.Codes != null) a.Add(k);
			myKeySeq = (Key_Seq[])a.ToArray(typeof(Key_Seq));
			return myKeySeq;
		}
	}

	// joins the pieces of a quoted name, splits a verb off the word it is written on, drops empty pieces
	private string[] tokenize(string[] pieces)
	{
		ArrayList a = new ArrayList();
		string quoted = null;
		foreach (string p in pieces)
		{
			string w = p;
			int end = w.IndexOf(']');
			if (quoted == null && w.StartsWith("[") && end > 0 && end < w.Length-1)
			{
				a.Add(w.Substring(0, end+1));
				w = w.Substring(end+1);
			}
			if (quoted != null)
				quoted += " " + w;
			else if (w.StartsWith("\""))
				quoted = w.Substring(1);
			else
			{
				if (w.Length != 0) a.Add(w);
				continue;
			}
			if (quoted.EndsWith("\""))
			{
				a.Add(quoted.Substring(0, quoted.Length-1));
				quoted = null;
			}
		}
		if (quoted != null) a.Add(quoted);
		return (string[])a.ToArray(typeof(string));
	}
}
}
