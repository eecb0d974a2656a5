/*
 * Public fields describing one trouble code on a component, with no behaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class Error : MonoBehaviour
{
    public string DTC;
    public string description;
    public string symptom;
    public string possibleCauses;
    public string procedure;
    public List<string> steps;
    /// <summary>
    /// Unity does not serialize nested lists, so these are not shown in the Inspector or saved with
    /// the scene.
    /// </summary>
    public List<List<string>> values = new List<List<string>>();
    public List<List<string>> parts = new List<List<string>>();
    public List<string> Ok = new List<string>();
    public List<string> NotOk = new List<string>();
    public string mediaNumbeber;
    public List<string> MarkerPos = new List<string>();
    bool flag = false;
}
