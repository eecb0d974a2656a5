/*
 * Downloads images referenced by HTML and inlines them as base64 data URIs. FillLinks collects the
 * quoted value of each upper-case IMG SRC tag. DownloadImages fetches every link not yet cached,
 * sending Token.cookies as a cookie. CleantheHTML then swaps each cached link in the HTML for its
 * data URI. The cache is two static lists shared by all instances. ImagesLinks[j] pairs with
 * ImagesData[j] because both are appended together, only on a successful download.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Net;
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;

public class ImagesDownloader : MonoBehaviour
{
    public static List<string> ImagesLinks = new List<string>();
    public static List<string> ImagesData = new List<string>();
    /// <summary>
    /// Number of downloads in flight. It rises when DownloadImage starts and falls after the
    /// request ends, whether or not it succeeded.
    /// </summary>
    public static int ImagesCounter = 0;

    public IEnumerator DownloadImages(List<string> links)
    {
        for (int i = 0; i < links.Count; i++)
        {
            // Skips the placeholder gif and links already cached. Downloads run one after another
            // because each is awaited.
            if (!links[i].Contains("graphic_not_available.gif") && !ImagesLinks.Contains(links[i]))
                yield return DownloadImage(links[i]);
        }
    }

    public IEnumerator DownloadImage(string url)
    {   
        ImagesCounter++;
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Cookie"] = "SSOCookie=" + Token.cookies;

        WWW www = new WWW(url, null, headers);
        yield return www;


        // A failed request is neither cached nor inlined, so its link stays unchanged in the HTML.
        if (www.error == null)
        {
            ImagesLinks.Add(url);

            String urlData = "";

            var bytes = www.bytes;
            // The MIME type is picked by substring. ".gif" anywhere in the URL gives image/gif,
            // ".jpg" gives image/jpeg, and anything else gets a bare data:image prefix.
            if (url.Contains(".gif"))
            {
                urlData = String.Format("data:image/gif;base64,{0}", Convert.ToBase64String(bytes));
            }
            else if (url.Contains(".jpg"))
            {
                urlData = String.Format("data:image/jpeg;base64,{0}", Convert.ToBase64String(bytes));
            }
            else
            {
                urlData = String.Format("data:image;base64,{0}", Convert.ToBase64String(bytes));
            }

            ImagesData.Add(urlData);
        }

        www.Dispose();
        ImagesCounter--;
    }


    public List<string> FillLinks(string htmlCode)
    {
        List<string> ImagesUrl = new List<string>();

        if (htmlCode.Contains("<IMG SRC="))
        {
            for (int i = 0; i < htmlCode.Length; i++)
            {
                // The match is exact and case-sensitive, upper-case IMG SRC followed by a double
                // quote. For IMG SRC="a/b.gif", the inner loop copies from i+10 up to the next
                // quote and yields a/b.gif. A link found twice is added once.
                if (htmlCode[i] == '<' && htmlCode[i + 1] == 'I' && htmlCode[i + 2] == 'M' && htmlCode[i + 3] == 'G'
                    && htmlCode[i + 4] == ' ' && htmlCode[i + 5] == 'S' && htmlCode[i + 6] == 'R' && htmlCode[i + 7] == 'C'
                    && htmlCode[i + 8] == '=' && htmlCode[i + 9] == '"')
                {

                    string link = "";
                    // With no closing quote, the link runs to the end of the string.
                    for (int j = i + 10; j < htmlCode.Length; j++)
                    {
                        if (htmlCode[j] == '"')
                        {
                            break;
                        }
                        else
                        {
                            link += htmlCode[j].ToString();
                        }
                    }
                    if (!ImagesUrl.Contains(link))
                        ImagesUrl.Add(link);
                }
            }
        }
        return ImagesUrl;
    }

    public List<string> GetImagesList(string htmlCode)
    {
        return FillLinks(htmlCode);  //get all the images urls
    }


    public StringBuilder CleantheHTML(string html, List<string> links)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(html);

        // For each requested link, the first matching cache entry's data URI replaces every
        // occurrence of that link text. Links not in the cache are left as they are.
        for (int i = 0; i < links.Count; i++)
        {
            for (int j = 0; j < ImagesLinks.Count; j++)
            {
                if (ImagesLinks[j] == links[i])
                {
                    sb = sb.Replace(links[i], ImagesData[j]);
                    break;
                }
            }
        }
        return sb;
    }

    #region not used

    /// <summary>
    /// Stores the downloaded bytes as an Images row named after the text following the last slash
    /// of the URL.
    /// </summary>
    void SaveTheImage(WWW www, string url)
    {
        byte[] fileData = www.bytes;

        var imageName = GetImageName(url);
      
        Images image = new Images();
        image.ImgNum = imageName;
        image.ImgContent = fileData;

        Login.SQLiteManager.InsertUpdate(image);

    }

    /// <summary>
    /// For the Cert
    /// </summary>
    private static bool TrustCertificate(object sender, X509Certificate x509Certificate, X509Chain x509Chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        // only valid certificates are accepted
        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }
    #endregion

    private string GetImageName(string link)
    {
        // With no slash, LastIndexOf gives -1, so the loop starts at 0 and returns the whole link.
        // "a/b/c.png" gives "c.png".
        int lastSlash = link.LastIndexOf("/");

        string ImageName = "";

        for (int i = lastSlash + 1; i < link.Length; i++)
            ImageName += link[i].ToString();

        return ImageName;
    }


    public bool ByteArrayToFile(string fileName, byte[] byteArray)
    {
        try
        {
            // FileMode.Create overwrites an existing file. Any exception from opening or writing
            // is caught and returned as false.
            using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                fs.Write(byteArray, 0, byteArray.Length);
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }
}
