using System;
using System.Collections.Generic;

// The G-numbers and tables of a procedure, from CDS's gnumberList text (JsonUtility):
// {"List":[{"Number":"...","Type":"Gnumber"}, {"Number":"...","Type":"HTML"}]}
// ("Gnumber": an image in the Images table; "HTML": a table in the Tables table).
[Serializable]
public class GnumberList
{
	public List<GnumberItem> List = new List<GnumberItem>();
}

[Serializable]
public class GnumberItem
{
	public string Number;
	public string Type;
}
