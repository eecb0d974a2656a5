/*
 * Holds the records that describe a machine and the static state for the one currently in use.
 * Machine is a serializable entry (type, serial number, group, date, bundle name, favourite and
 * connected flags) with a Sections set of content flags. Sections offers Copy and Paste to
 * duplicate its seven flags by value, since assigning it only shares the reference. MachineInfo
 * keeps the same kind of data in static fields so any script can read it without an instance.
 */
using System;
using System.Security.Cryptography;
using ArabicSupport;
using UnityEngine;

[Serializable]
public class Machine
{
    public string type;
    public string sn;
    public string family = "";
    public string prefix;
    public string group;
    public Sections sections = new Sections();
    public string date;
    public string BundleName;
    public bool favorite;
    public bool connected;

    /// <summary>
    /// Sets every field except family and prefix; the given Sections object is stored by reference,
    /// so later changes to it also show up here.
    /// </summary>
    public void AddNewSN(string type, string sn, string group, Sections sections, string date, string bundleName,
        bool favorite, bool connected)
    {
        this.type = type;
        this.sn = sn;
        this.group = group;
        this.sections = sections;
        this.date = date;
        this.BundleName = bundleName;
        this.favorite = favorite;
        this.connected = connected;
    }
}

[Serializable]
public class Sections
{
    /// <summary>
    /// A new Sections starts with only Troubleshooting on.
    /// </summary>
    public bool Troubleshooting = true;
    public bool TestAndAdjust;
    public bool Specifications;
    public bool OMM;
    public bool Schematics;
    public bool SystemOperation;
    public bool DandA;

    /// <summary>
    /// Returns a new instance with the same seven flags, so editing the copy leaves this one
    /// unchanged.
    /// </summary>
    public Sections Copy()
    {
        Sections temp = new Sections();
        temp.Troubleshooting = this.Troubleshooting;
        temp.TestAndAdjust = this.TestAndAdjust;
        temp.Specifications = this.Specifications;
        temp.OMM = this.OMM;
        temp.Schematics = this.Schematics;
        temp.SystemOperation = this.SystemOperation;
        temp.DandA = this.DandA;

        return temp;
    }

    /// <summary>
    /// Copies the values into this instance, so holders of this reference see the new flags.
    /// </summary>
    public void Paste(Sections temp)
    {
        this.Troubleshooting = temp.Troubleshooting;
        this.TestAndAdjust = temp.TestAndAdjust;
        this.Specifications = temp.Specifications;
        this.OMM = temp.OMM;
        this.Schematics = temp.Schematics;
        this.SystemOperation = temp.SystemOperation;
        this.DandA = temp.DandA;
    }
}

/// <summary>
/// All fields are static, so every MachineInfo component and any other script share a single set of
/// values.
/// </summary>
public class MachineInfo : MonoBehaviour
{
    public static string sn = "";
    public static string type = "";
    public static string family = "";
    public static string prefix = "";
    public static string bundleName = "";
    public static string group = "";
    public static Sections sections = new Sections();
    public static bool favorite = false;
    public static bool connected = false;
    public static string ModelSNFrom = "";
    public static string ModelSNTo = "";
}
