using System;
using System.Collections.Generic;

// A manual section as saved in an InfoTypes column (JsonUtility): mainContent[0] is the full media XML, the
// following entries are the part manuals of the legacy format.
[Serializable]
public class ManualsDB
{
	public List<string> mainContent = new List<string>();
}
