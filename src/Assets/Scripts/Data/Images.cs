using SQLite.Attribute;
using UnityEngine.Scripting;

// Database table: a downloaded image (G-number GIF or an IE's picture), by its number or name.
[Preserve]
public class Images
{
	[PrimaryKey]
	public string ImgNum { get; set; }
	public byte[] ImgContent { get; set; }
}
