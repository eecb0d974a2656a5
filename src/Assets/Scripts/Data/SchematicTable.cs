using System;
using System.Collections.Generic;

// The machine's schematic PDFs as saved in InfoTypes.Schematics (JsonUtility): FilesName[i] is the PDF's URL
// (the PDFS key), Titles[i] its title.
[Serializable]
public class SchematicTable
{
	public List<string> FilesName = new List<string>();
	public List<string> Titles = new List<string>();
}
