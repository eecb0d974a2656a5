/*
 * Opens a native multi-select file panel filtered to jpg and png images and returns the chosen
 * paths.
 */
using UnityEngine;
using SFB;

public class FileImporter : MonoBehaviour
{
    public string[] BrowseImage()
    {
        var paths = StandaloneFileBrowser.OpenFilePanel("Select Image", "",
          new[] {
            new ExtensionFilter("","jpg"),
            new ExtensionFilter("","png"),
          }, true);

        return paths;
    }
}
