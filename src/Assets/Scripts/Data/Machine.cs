/*
 * Serializable data holders for lists of machines, user settings, prefix entries with a from/to
 * pair and date, and cached machine records. Only Machines has behavior: it merges a downloaded
 * machine into its list by a prefix-plus-serial key.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleFileBrowser;
using System.Linq;
using System;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


[System.Serializable]
public class Machines
{
    public List<Machine> DownloadedMachines = new List<Machine>();
    public List<Machine> JustAddedMachines = new List<Machine>();
    /// <summary>
    /// Scans the list linearly for an entry whose prefix and sn, concatenated, equal the incoming
    /// machine's. The first match is overwritten in place, keeping its position; otherwise the
    /// machine is appended, so repeated calls with one key leave one entry.
    /// </summary>
    public void AddDownloadedMachine(Machine machine)
	{
        bool replced = false;
        for(int i =0;i< DownloadedMachines.Count; i++) 
		{
            if(DownloadedMachines[i].prefix + DownloadedMachines[i].sn== machine.prefix + machine.sn)
			{
                DownloadedMachines[i] = machine;
                replced = true;
                break;
            }
		}
        if (!replced)  DownloadedMachines.Add(machine); 
    }

}

[Serializable]
public class UserSettings
{
	public List<string> Groups= new List<string>();
	/// <summary>
	/// Defaults apply to new instances, before any deserialized values replace them.
	/// </summary>
	public int GeoMaterialColor = 0;
	public int HighlightingMaterialColor = 2;
	public int Language = 0;
}

[Serializable]
public class AvailableMachine
{
    public string prefix;
    public long from;
    public long to;
    public DateTime date;

    public AvailableMachine(string prefix, long from, long to,DateTime date)
    {
        this.prefix = prefix;
        this.from = from;
        this.to = to;
        this.date = date;
    }
}


[Serializable]
public class MachineCashed
{
    public string user;
    public string prefix;
    public string SN;
    public string type;
    public string family;
    public string group;
    public bool fav;
    public Sections sections = new Sections();
}
