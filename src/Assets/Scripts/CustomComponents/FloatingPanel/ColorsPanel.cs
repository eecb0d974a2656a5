/*
 * Lets the user pick a model colour and a highlight colour from swatch lists, applies them to
 * shared materials and moves a selector marker onto the chosen swatch; Start applies the indices
 * saved in MachinesManagerModule.settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorsPanel : MonoBehaviour
{
    public Material geomatryColors;
    public Material highlightColor;
    public Material transparetColor;
    public GameObject GeoColorSelector;
    public GameObject HighlightingColorSelector;
    public GameObject GeoColorList;
    public GameObject HighlightColorList;

    // Start is called before the first frame update
    void Start()
    {
        ChooseGeoColor(MachinesManagerModule.settings.GeoMaterialColor);
        ChooseHighlightColor(MachinesManagerModule.settings.HighlightingMaterialColor);
        Debug.Log("here");

    }

    /// <summary>
    /// color is a child index into GeoColorList. The swatch's Image colour goes to the geometry
    /// material, and at alpha 0.28 to the transparent material, e.g. opaque red gives red at 0.28.
    /// </summary>
    public void ChooseGeoColor(int color)
    {
        GameObject SelectedColor = GeoColorList.transform.GetChild(color).gameObject;
        // Parenting under the swatch makes the marker follow it; position and scale are then
        // matched to the swatch.
        GeoColorSelector.transform.parent = SelectedColor.transform;
        GeoColorSelector.transform.position = SelectedColor.transform.position;
        GeoColorSelector.transform.localScale = SelectedColor.transform.localScale;





       
        // Changing a material asset's colour recolours every renderer that uses that material.
        geomatryColors.color = GeoColorList.transform.GetChild(color).GetComponent<Image>().color;
        Color col = geomatryColors.color;
        col.a = .28f;
        transparetColor.color = col;


    }
    /// <summary>
    /// Works like ChooseGeoColor for the highlight list, but has no transparent variant.
    /// </summary>
    public void ChooseHighlightColor(int color)
    {
        GameObject SelectedColor = HighlightColorList.transform.GetChild(color).gameObject;
        HighlightingColorSelector.transform.parent = SelectedColor.transform;
        HighlightingColorSelector.transform.position = SelectedColor.transform.position;
        HighlightingColorSelector.transform.localScale = SelectedColor.transform.localScale;

        highlightColor.color = HighlightColorList.transform.GetChild(color).GetComponent<Image>().color;


    }



}
