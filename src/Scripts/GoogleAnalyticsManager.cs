/*
 * Sends screen and event hits to Google Analytics, but only while PolicyChecker.CookiesAccepted is
 * true, and queues them whenever the device reports no network. The queue lives in
 * googleDataToSave. It is stored as JSON in a single SQLite row with ID "0" through
 * Login.SQLiteManager, reloaded in Awake and rewritten after every offline hit. While DataUpdated
 * is false, Update polls every three seconds. Once the network is reachable it starts
 * PushSavedUsage, which replays the queue one second apart through the same public logging
 * methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;
using SqlCipher4Unity3D;
using System.Linq;

public class GoogleAnalyticsManager : MonoBehaviour
{
    public GoogleAnalyticsV3 googleAnalytics;

    public GameObject LoadingPage;

    GoogleDataToSave googleDataToSave = new GoogleDataToSave();
    GoogleSavedData2 Analytics = new GoogleSavedData2();

    /// <summary>
    /// True means nothing is waiting to be sent. Every offline hit sets it false, and Update sets
    /// it true again once a replay starts.
    /// </summary>
    bool DataUpdated = true;

    void Awake()
    {
        if (googleAnalytics == null)
        {
            Debug.Log("found the google analytics");
            // Falls back to the scene object named GoogleAnalyticsV3 when no tracker was assigned
            // in the inspector.
            googleAnalytics = GameObject.Find("GoogleAnalyticsV3").GetComponent<GoogleAnalyticsV3>();
        }
        CheckIfAllowedToCollectGoogleData();
    }

    public void StartSession()
    {
        if (PolicyChecker.CookiesAccepted)
        {
            googleAnalytics.StartSession();
        }
    }

    // Use this for initialization
    void Start()
    {
        
    }

    void CheckIfAllowedToCollectGoogleData()
    {
        Debug.Log("CheckIfAllowedToCollectGoogleData");
        if (PolicyChecker.CookiesAccepted)
        {
            Analytics = new GoogleSavedData2();
            // FirstOrDefault yields null when no row has ID "0", and then the empty queue from the
            // field initializer is kept.
            Analytics = Login.SQLiteManager.db.Table<GoogleSavedData2>().Where(x => x.ID == "0").FirstOrDefault();

            if (Analytics != null)
            {
                googleDataToSave = JsonUtility.FromJson<GoogleDataToSave>(Analytics.AnalyticsData);

                Debug.Log(Analytics.AnalyticsData);
                Debug.Log(Analytics.ID);
            }


            // Pending screens or events from an earlier session clear DataUpdated, so Update
            // pushes them once the device is online.
            if (googleDataToSave.Events.Count > 0 || googleDataToSave.Screens.Count > 0)            
                DataUpdated = false;                        
        }
    }

    void SaveData() // after fill the newly created class with current session information should call this method to save
    {
        if (PolicyChecker.CookiesAccepted)
        {
            // Deleting every row before inserting keeps at most one row, ID "0", which
            // CheckIfAllowedToCollectGoogleData reads back.
            Login.SQLiteManager.db.DeleteAll<GoogleSavedData2>();
            // Serializes the whole current queue. After PushSavedUsage swaps queues, this holds
            // only the hits queued during the replay.
            string json = JsonUtility.ToJson(googleDataToSave);

            Analytics = new GoogleSavedData2();
            Analytics.ID = "0";
            Analytics.AnalyticsData = json;

            Debug.Log(json);

            Login.SQLiteManager.InsertUpdate(Analytics);
        }
    }

    public static bool CheckForInternetConnection() // check if online
    {
        // Any reachability other than NotReachable, carrier or local network, counts as online. It
        // reports that a route exists, not that a request will succeed.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void GoogleAnalyticsScreen(string data)
    {
        Debug.Log(data);

        Debug.Log(PolicyChecker.CookiesAccepted);

        if (PolicyChecker.CookiesAccepted)
        {
            Debug.Log("CookiesAccepted");

            if (!CheckForInternetConnection())
            {
                Debug.Log("Offline!!");

                // Offline, the screen name is queued, and the queue is persisted at once so it
                // survives a restart. It is also flagged for Update.
                googleDataToSave.Screens.Add(data);

                SaveData();

                DataUpdated = false;

                return;
            }

            googleAnalytics.LogScreen(data);

        }
    }

    public void GoogleAnalyticsEvent(string data)
    {
        Debug.Log(data);

        if (PolicyChecker.CookiesAccepted)
        {
            Debug.Log("CookiesAccepted");

            if (!CheckForInternetConnection())
            {
                Debug.Log("Offline!!");

                googleDataToSave.Events.Add(data);

                SaveData();

                DataUpdated = false;

                return;
            }

            // Colon-separated data becomes parts. "Menu:Open:Help" gives "Menu", "Open" and
            // "Help". Two parts send category and action, and three also send a label, both with
            // custom dimensions 1 to 3 from Token. Any other count sends nothing.
            if (data.Contains(":"))
            {
                List<string> events = new List<string>();
                string value = "";
                for (int i = 0; i < data.Length; i++)
                {
                    // Each colon closes the current part, and so does the last character. That
                    // character is appended first unless it is a colon, so "Menu:" yields only
                    // "Menu" and is not sent.
                    if (data[i] == ':' || i == data.Length - 1)
                    {
                        if (data[i] != ':')
                            value += data[i].ToString();

                        events.Add(value);

                        value = "";
                    }
                    else
                    {
                        value += data[i].ToString();
                    }
                }


                if (events.Count == 2)
                    googleAnalytics.LogEvent(new EventHitBuilder()
                                            .SetEventCategory(events[0])
                                            .SetEventAction(events[1])
                                            .SetCustomDimension(1, Token.catRecID)
                                            .SetCustomDimension(2, Token.catOrgDealerCode)
                                            .SetCustomDimension(3, Token.catAflCode));
                else if (events.Count == 3)
                    googleAnalytics.LogEvent(new EventHitBuilder()
                                            .SetEventCategory(events[0])
                                            .SetEventAction(events[1])
                                            .SetEventLabel(events[2])
                                            .SetCustomDimension(1, Token.catRecID)
                                            .SetCustomDimension(2, Token.catOrgDealerCode)
                                            .SetCustomDimension(3, Token.catAflCode));
            }
            else
            {
                // Without a colon, the whole string becomes the category, sent with no action,
                // label or custom dimensions.
                googleAnalytics.LogEvent(new EventHitBuilder()
                                        .SetEventCategory(data));
            }
        }
    }

    IEnumerator PushSavedUsage()
    {
        // LoadingPage stays visible for the whole replay, about one second per queued hit.
        LoadingPage.SetActive(true);

        GoogleDataToSave saved = googleDataToSave; // what is logged offline while these are sent is kept in a new list
        googleDataToSave = new GoogleDataToSave();

        if (saved.Screens.Count > 0)
        {
            // Screens are replayed before events. Each goes back through GoogleAnalyticsScreen or
            // GoogleAnalyticsEvent, so a hit made while offline again is re-queued into the new
            // googleDataToSave.
            for (int i = 0; i < saved.Screens.Count; i++)
            {
                yield return new WaitForSeconds(1);
                GoogleAnalyticsScreen(saved.Screens[i]);
            }
        }
        if (saved.Events.Count > 0)
        {
            for (int i = 0; i < saved.Events.Count; i++)
            {
                yield return new WaitForSeconds(1);
                GoogleAnalyticsEvent(saved.Events[i]);
            }
        }

        // saved is emptied, and SaveData overwrites the stored row with the new queue. That queue
        // is empty unless hits were re-queued during the replay.
        saved.Screens.Clear();
        saved.Events.Clear();
        SaveData();

        LoadingPage.SetActive(false);
    }

    /// <summary>
    /// Time.time of the last check. It starts at 0, so the first check runs once play time passes
    /// three seconds.
    /// </summary>
    float lastCheckTime;

    private void Update()
    {


        // Runs at most once every three seconds, and only while cookies are accepted and hits are
        // pending.
        if (PolicyChecker.CookiesAccepted && !DataUpdated && lastCheckTime + 3 < Time.time)
        {
            Debug.Log("here");
            lastCheckTime = Time.time;
            if (CheckForInternetConnection())
            {

                Debug.Log("push data to GA");

                StartCoroutine(PushSavedUsage());
                // Set right after the coroutine starts so later frames do not start a second
                // replay. It goes false again only when a hit is queued offline.
                DataUpdated = true;
            }
        }
    }
}

/// <summary>
/// Preserve keeps this type from Unity code stripping. JsonUtility reads and writes its two public
/// lists.
/// </summary>
[Preserve]
public class GoogleDataToSave
{
    public List<string> Screens = new List<string>();
    public List<string> Events = new List<string>(); 
}   

/// <summary>
/// Row type for Login.SQLiteManager. ID is always "0" when saved here, and AnalyticsData holds the
/// queue JSON.
/// </summary>
[Preserve]
public class GoogleSavedData2
{
    public string ID { get; set; }
    public string AnalyticsData { get; set; }
}
