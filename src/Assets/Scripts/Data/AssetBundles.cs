using SQLite.Attribute;
using UnityEngine.Scripting;

// Database table: a downloaded asset bundle's bytes, by the bundle's file name.
[Preserve]
public class AssetBundles
{
	[PrimaryKey]
	public string name { get; set; }
	public byte[] bundle { get; set; }

	public long GetSize()
	{
		if (bundle != null)
			return bundle.Length;
		return 0;
	}
}
