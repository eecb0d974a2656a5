using System;
using System.Collections.Generic;

// A batch of IEs for the back end's techdoc service (JsonUtility): sent with empty responses, and read back from
// the service's answer wrapped as {"techdoc": [...]}.
[Serializable]
public class IeDownloader
{
	public List<IeDownload> techdoc = new List<IeDownload>();
}

[Serializable]
public class IeDownload
{
	public string url;
	public string title;
	public string response;
}
