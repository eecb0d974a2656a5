// Stand-in for the ZipUtil plug-in (a native unzip helper, global namespace): Unzip(zip, dir) extracts the archive
// into the folder with System.IO.Compression, creating the folder and replacing files already there.
using System.IO;
using System.IO.Compression;

public static class ZipUtil
{
    public static void Unzip(string zipFilePath, string location)
    {
        Directory.CreateDirectory(location);
        ZipFile.ExtractToDirectory(zipFilePath, location, true);
    }
}
