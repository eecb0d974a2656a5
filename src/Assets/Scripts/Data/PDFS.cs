using SQLite.Attribute;
using UnityEngine.Scripting;

// Database table: a downloaded PDF (schematic), by its full URL.
[Preserve]
public class PDFS
{
	[PrimaryKey]
	public string PdfNum { get; set; }
	public byte[] PdfContent { get; set; }
}
