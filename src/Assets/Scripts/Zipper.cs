/*
 * Extracts a zip bundled in streaming assets: UnZipFile copies it into Paths.SavePath, then unzips
 * it into that same folder, so CopyZipFile must finish first.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

public class Zipper : MonoBehaviour
{
    public void UnZipFile()
    {
        CopyZipFile();

        string zipPathfile = Paths.SavePath + "/ptcplugin10.zip";
        string extractPath = Paths.SavePath;
        ZipUtil.Unzip(zipPathfile, extractPath);
    }

    private void CopyZipFile()
    {
        // Read through WWW because on Android streaming assets sit inside the package, out of
        // reach of File APIs; the loop blocks until loading is done.
        WWW www = new WWW(Application.streamingAssetsPath + "/" + "ptcplugin10.zip");

        do
        {
        }
        while (www.isDone == false);

        // WriteAllBytes overwrites any earlier copy.
        File.WriteAllBytes(Paths.SavePath + "/" + "ptcplugin10.zip", www.bytes);
        www.Dispose();
    }

    /// <summary>
    /// Recursively copies a folder and creates the destination as needed. It throws if the source
    /// is missing, and CopyTo with overwrite false throws if a target file exists.
    /// </summary>
    private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        // Get the subdirectories for the specified directory.
        var dir = new DirectoryInfo(sourceDirName);

        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
        }

        var dirs = dir.GetDirectories();

        // If the destination directory doesn't exist, create it. 
        if (!Directory.Exists(destDirName))
        {
            Directory.CreateDirectory(destDirName);
        }

        foreach (FileInfo file in dir.GetFiles())
        {
            string temppath = Path.Combine(destDirName, file.Name);
            file.CopyTo(temppath, false);
        }

        // If copying subdirectories, copy them and their contents to new location. 
        if (copySubDirs)
        {
            foreach (DirectoryInfo subdir in dirs)
            {
                string temppath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, temppath, copySubDirs);
            }
        }
    }
}
