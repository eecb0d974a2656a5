/*
 * Fetches serial-number ranges and media blobs from the diagnostic service and caches them in the
 * local SQLite database. GetBlob drives the flow: GetRangeList lists every range under a prefix,
 * and FindTheRightRange keeps those whose type and prefix match and whose bounds contain the
 * serial number. Cached blobs for each kept range are then deleted, GetBlobID lists that range's
 * blobs, DownloadBlob fetches each body and SaveBlob stores it. Each request sends the bearer
 * token from Token.UserToken and is polled until done before its JSON is read. GetAppSettings
 * reuses the same search and download endpoints to build an AppSettings object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using SQLite.Attribute;
using UnityEngine.UI;
using System.Text;
using SimpleJSON;
using UnityEngine.Scripting;

public class BlobsManager : MonoBehaviour
{
    /// <summary>
    /// Returns the blobs listed for every range that contains prefix+sn, with their downloaded
    /// bodies already filled in. A failed request yields fewer or empty entries rather than an
    /// exception.
    /// </summary>
    public List<Blob> GetBlob(string BlobType , string prefix , string sn,string SNPType)
    {
        var rangeList = GetRangeList(prefix);
        List<Range> theRightRanges = FindTheRightRange(rangeList, prefix, sn, SNPType);
        List<Blob> blobList = new List<Blob>();
        int i;
        // All matching ranges are cleared from the cache in this first pass, before any download
        // starts. A blob the server no longer lists is therefore not kept, and a blob whose
        // download comes back empty is skipped by SaveBlob, so it is no longer cached either.
        for (i = 0; i < theRightRanges.Count; i++)
        {
            if(theRightRanges[i].SNprefix != null)
            {
                DeleteBlobs(theRightRanges[i].SNprefix, theRightRanges[i].SnFrom, theRightRanges[i].SnTo, BlobType);
            }
        }
        for (i = 0; i < theRightRanges.Count; i++)
        {
            if(theRightRanges[i].SNprefix != null)
            {
                // j marks where this range's blobs begin in blobList, so the inner loop downloads
                // and saves only the entries just added. For example, if the first range added two
                // blobs, j starts at 2 for the second range.
                int j = blobList.Count;
                blobList.AddRange(GetBlobID(BlobType, theRightRanges[i]));
                for (; j < blobList.Count; j++)
                {
                    Debug.Log(blobList[j].FileName);
                    Debug.Log(blobList[j].BlobRefId);
                    blobList[j].bytes = DownloadBlob(blobList[j].BlobRefId);
                    SaveBlob(blobList[j]);
                }
            }    
        }
        return blobList;
    }

    /// <summary>
    /// Removes cached Blob rows whose prefix, bounds and type all equal the given values exactly.
    /// This match is case-sensitive, unlike the prefix test in FindTheRightRange.
    /// </summary>
    private void DeleteBlobs(string prefix , string from , string to , string blobType)
    {
        foreach(Blob blob in Login.SQLiteManager.db.Table<Blob>().Where(x => x.SNprefix == prefix && x.SnFrom == from && x.SnTo == to && x.BlobType == blobType))
        {
            Login.SQLiteManager.db.Delete(blob);
        }
    }

    /// <summary>
    /// Posts a search for one blob type within one range and turns each entry of
    /// content.data.schematicBlobs into a Blob. On an HTTP error it logs and returns an empty list.
    /// </summary>
    public List<Blob> GetBlobID(string BlobType , Range range)
    {
        List<Blob> blobList = new List<Blob>();
        string Url = APIDomains.CDSDomain + "/MachineDiagnosticServices/BlobSchematics/SearchMasterBlob";
        // The keys SNP, SNBegin, SNEnd and SNPType are the same names GetRangeList reads back from
        // the prefix endpoint.
        string information = "{ \"blobType\": \"" + BlobType + "\" , \"SNP\": \"" + range.SNprefix + "\", \"SNBegin\": \"" + range.SnFrom + "\", \"SNEnd\": \"" + range.SnTo + "\" , \"SNPType\": \"" + range.SNType + "\"}";

        byte[] information_bytearray = System.Text.Encoding.UTF8.GetBytes(information);

        Dictionary<string, string> header = new Dictionary<string, string>();
        header["Authorization"] = "Bearer " + Token.UserToken;
        header["Content-Type"] = "application/json";
        WWW www = new WWW(Url, information_bytearray, header);
        //do nothing while waiting
        while (!www.isDone) ;

        if (www.error == null)
        {
            var N = JSON.Parse(www.text);
            for (int i = 0; i < N["content"]["data"]["schematicBlobs"].Count; i++)
            {
                Blob blob = new Blob();
                var node = N["content"]["data"]["schematicBlobs"][i];
                blob.BlobRefId = (string)node["BlobRefId"];
                blob.FileName = (string)node["FileName"];
                blob.Description = (string)node["Description"];
                blob.BlobType = (string)node["BlobType"];
                blob.Platform = (string)node["Platform"];
                // The service calls this field MediaNo, while the Blob property is MediaNumber.
                blob.MediaNumber = (string)node["MediaNo"];
                // The range's prefix, bounds and type are copied onto each blob so that
                // DeleteBlobs can find these rows on the next call for the same range.
                blob.SNprefix = range.SNprefix;
                blob.SnFrom = range.SnFrom;
                blob.SnTo = range.SnTo;
                blob.SNPType = range.SNType;
                
                blobList.Add(blob);
            }
        }
        else
        {
            Debug.Log(www.error);
        }

        www.Dispose();
        return blobList;
    }

    /// <summary>
    /// Fetches one blob's body by its reference ID and returns the raw response text, which
    /// SaveBlob and GetAppSettings parse as JSON holding a base64 Blob field. It returns an empty
    /// string on error, and both callers treat that as nothing to store.
    /// </summary>
    public string DownloadBlob(string BlobID)
    {
        string text = "";
        string Url = APIDomains.CDSDomain + "/MachineDiagnosticServices/BlobSchematics/DownloadBlobData?blobRefID="+BlobID;
        Dictionary<string, string> header = new Dictionary<string, string>();
        header["Authorization"] = "Bearer " + Token.UserToken;
        WWW www = new WWW(Url, null, header);
        //do nothing while waiting
        while (!www.isDone) ;

        if (www.error == null)
        {
            text = www.text;
        }
        else
        {
            Debug.Log(www.error);
        }

        www.Dispose();
        return text;
    }

    /// <summary>
    /// Lists every serial range the service knows for a prefix, one Range per entry of
    /// content.data.SNPList. SN is left unset here; FindTheRightRange fills it in.
    /// </summary>
    public List<Range> GetRangeList(string prefix)
    {
        string Url = APIDomains.CDSDomain + "/MachineDiagnosticServices/SNPrefix/SNPDetails?SNP=" + prefix;

        Dictionary<string, string> header = new Dictionary<string, string>();
        header["Authorization"] = "Bearer " + Token.UserToken;
        List<Range> RangeList = new List<Range>();

        WWW www = new WWW(Url, null , header);
        //do nothing while waiting
        while (!www.isDone) ;
        Debug.Log(www.text);
        if (www.error == null)
        {
            var N = JSON.Parse(www.text);
            for (int i = 0; i < N["content"]["data"]["SNPList"].Count; i++)
            {
                Range range = new Range();
                var node = N["content"]["data"]["SNPList"][i];
                range.SNprefix = (string)node["SNP"];
                range.SnFrom = (string)node["SNBegin"];
                range.SnTo = (string)node["SNEnd"];
                range.SNType = (string)node["SNPType"];
                range.UpdatedTime = (string)node["updatedTime"];
                RangeList.Add(range);
            }
        }
        else
        {
            Debug.Log(www.error);
        }

        www.Dispose();
        return RangeList;
    }

    /// <summary>
    /// Keeps ranges whose type matches exactly, whose prefix matches ignoring case, and whose
    /// bounds contain sn as a 64-bit number, inclusive at both ends. For example, sn "00150" parses
    /// to 150 and fits the range "00100" to "00200". sn and both bounds must be digit strings, or
    /// Convert.ToInt64 throws.
    /// </summary>
    private List<Range> FindTheRightRange(List<Range> rangeList , string prefix , string sn ,string type)
    {
        Debug.Log("FindTheRightRange");
        List<Range> result = new List<Range>();
        int i;
        for(i = 0; i < rangeList.Count; i++)
        {
            if(type == rangeList[i].SNType && (prefix.ToLower() == rangeList[i].SNprefix.ToLower()) && (Convert.ToInt64(sn) >= Convert.ToInt64(rangeList[i].SnFrom)) && (Convert.ToInt64(sn) <= Convert.ToInt64(rangeList[i].SnTo)))
            {
                Range TheRightRange;
                Debug.Log(rangeList[i].SNType);
                TheRightRange = rangeList[i];
                // TheRightRange is the same object held in rangeList, so setting SN also changes
                // the caller's list entry.
                TheRightRange.SN = prefix + sn;
                // The row is inserted only if no row already has the same five fields, so the same
                // serial in the same range is recorded once. UpdatedTime is not compared.
                if(Login.SQLiteManager.db.Table<Range>().Where(x => x.SN == TheRightRange.SN && x.SNType == TheRightRange.SNType && x.SNprefix == TheRightRange.SNprefix && x.SnFrom == TheRightRange.SnFrom && x.SnTo == TheRightRange.SnTo).FirstOrDefault() == null)
                {
                    Login.SQLiteManager.InsertUpdate(TheRightRange);
                }
                result.Add(TheRightRange);
            }
        }
        return result;
    }

    private List<Range> FindWireTracingRanges(List<Range> rangeList, string prefix, string sn, string type)
    {
        Debug.Log("FindWireTracingRanges");
        List<Range> result = new List<Range>();
        int i;
        for (i = 0; i < rangeList.Count; i++)
        {
            if (type == rangeList[i].SNType && (prefix.ToLower() == rangeList[i].SNprefix.ToLower()) && (Convert.ToInt64(sn) >= Convert.ToInt64(rangeList[i].SnFrom)) && (Convert.ToInt64(sn) <= Convert.ToInt64(rangeList[i].SnTo)))
            {
                Range TheRightRange = new Range();
                TheRightRange.SN = prefix + sn;
                Login.SQLiteManager.InsertUpdate(TheRightRange);
                result.Add(TheRightRange);
            }
        }
        return result;
    }

    /// <summary>
    /// Empty bodies, as returned by a failed DownloadBlob, are not stored. A Bundle blob is decoded
    /// from the base64 Blob field of its JSON body and stored as an AssetBundles row named after
    /// the blob's file name. Every other type is stored as the Blob row itself, with the raw
    /// response text in bytes.
    /// </summary>
    public void SaveBlob(Blob blob)
    {
        if (blob.bytes == "")
            return;
        if (blob.BlobType == "Bundle")
        {
            BlobData data = JsonUtility.FromJson<BlobData>(blob.bytes);
            byte[] b = Convert.FromBase64String(data.Blob);
            AssetBundles bundle = new AssetBundles();
            bundle.name = blob.FileName;
            bundle.bundle = b;
            Login.SQLiteManager.InsertUpdate(bundle);
        }
        else if (blob.BlobType == "Image" || blob.BlobType == "Audio" || blob.BlobType == "Video" || blob.BlobType == "VideoOffline")
        {
            Login.SQLiteManager.InsertUpdate(blob);
        }
        else
        {
            Login.SQLiteManager.InsertUpdate(blob);
        }
    }
    private void TestBlob(string BlobString)
    {
        byte[] binaryPart = Convert.FromBase64String(BlobString);
        string tempFileName;
        tempFileName = "Bundle1";
        var f = new FileStream("C://users/---/documents/downloadedBlob/" + tempFileName, FileMode.Create);
        f.Write(binaryPart, 0, binaryPart.Length);
        f.Close();
    }
    /// <summary>
    /// Searches for blobs of the given type, downloads each one, base64-decodes its Blob field and
    /// reads the ASCII text as AppSettings JSON. Each successful entry overwrites the previous
    /// result, so the last one in the response wins. With no usable entry, a default AppSettings is
    /// returned, with a null version and stopApp false.
    /// </summary>
    public AppSettings GetAppSettings(string BlobType)
    {
        AppSettings apps = new AppSettings();
        string Url = APIDomains.CDSDomain + "/MachineDiagnosticServices/BlobSchematics/SearchMasterBlob";
        // Only blobType is sent, so this search is not limited to any serial range.
        string information = "{ \"blobType\":\"" + BlobType + "\"}";

        byte[] information_bytearray = System.Text.Encoding.UTF8.GetBytes(information);

        Dictionary<string, string> header = new Dictionary<string, string>();
        header["Authorization"] = "Bearer " + Token.UserToken;
        header["Content-Type"] = "application/json";
        Debug.Log(Url);
        WWW www = new WWW(Url, information_bytearray, header);
        //do nothing while waiting
        while (!www.isDone) ;

        if (www.error == null)
        {
            Debug.Log(www.text);
            var N = JSON.Parse(www.text);
            for (int i = 0; i < N["content"]["data"]["schematicBlobs"].Count; i++)
            {
                string BlobRefId = (string)N["content"]["data"]["schematicBlobs"][i]["BlobRefId"];
                var blobText = DownloadBlob(BlobRefId);
                if (blobText == "")
                    continue;
                BlobData data = JsonUtility.FromJson<BlobData>(blobText);
                byte[] AppSettingsbytes = Convert.FromBase64String(data.Blob);
                string appsettings = System.Text.Encoding.ASCII.GetString(AppSettingsbytes);
                apps = JsonUtility.FromJson<AppSettings>(appsettings);
                Debug.Log(appsettings);
                Debug.Log(BlobRefId);
            }
        }
        else
        {
            Debug.Log(www.error);
        }

        www.Dispose();
        return apps;
    }

}


/// <summary>
/// [Preserve] keeps Unity's code stripping from removing these types. A Range is one serial range
/// under a prefix; its bounds stay strings and are parsed only when matching.
/// </summary>
[Preserve]
public class Range
{
    public string SN { get; set; }
    public string SNprefix { get; set; }
    public string SnFrom { get; set; }
    public string SnTo { get; set; }
    public string SNType { get; set; }
    public string UpdatedTime { get; set; }
}

[Preserve]
public class Blob
{
    /// <summary>
    /// This is the Blob table's primary key, and it is also the ID that DownloadBlob fetches by.
    /// </summary>
    [PrimaryKey]
    public string BlobRefId { get; set; }

    public string BlobType { get; set; }

    public string FileName { get; set; }

    public string Description { get; set; }

    public string SNprefix { get; set; }

    public string SnFrom { get; set; }

    public string SnTo { get; set; }

    public string MediaNumber { get; set; }

    public string Platform { get; set; }

    /// <summary>
    /// Holds the raw downloaded response text, not binary data, whatever its name suggests.
    /// </summary>
    public string bytes { get; set; }
    public string SNPType { get; set; }
    /// <summary>
    /// Reports the length of bytes in characters, which is the size of the downloaded text rather
    /// than of the decoded payload. It returns 0 when nothing was downloaded.
    /// </summary>
    public long GetSize()
    {
        if (bytes != null)
            return bytes.Length;
        return 0;
    }
}

/// <summary>
/// JsonUtility fills only public fields of a [Serializable] class. Blob carries the base64 payload
/// of a download response.
/// </summary>
[Serializable]
public class BlobData
{
    public string Blob;
}

/// <summary>
/// Filled by JsonUtility from the decoded settings text; fields missing from that JSON keep their
/// defaults.
/// </summary>
public class AppSettings
{
    public string version;
    public bool stopApp;
}
