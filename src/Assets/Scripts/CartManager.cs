/*
 * Keeps a parts shopping cart for each machine, stored as JSON in a local SQLite row keyed by the
 * machine's prefix plus serial, and shows it as a list, a toast message and a count badge.
 * LoadCart reads the row into the in-memory Cart and sums its quantities into totalParts.
 * AddToCart and the per-row buttons built by ShowCart change the Cart, and SaveCart then writes
 * the whole Cart back. The shared static MachinesManagerModule.cartsManager row must be set by
 * LoadCart before SaveCart runs. SendListEmail turns the cart into a mailto link and logs an
 * analytics event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CartManager : MonoBehaviour
{
    public GameObject CartList;
    public GameObject MSG;
    public GameObject CartNotifications;
    public GameObject UIManager;
    Cart cart = new Cart();
    public GoogleAnalyticsManager googleAnalytics = new GoogleAnalyticsManager();
    /// <summary>
    /// Messages whose ShowMsg coroutine is still running; their count tells a fading message
    /// whether a newer one has arrived.
    /// </summary>
    private List<string> msgs = new List<string>();
    /// <summary>
    /// Running sum of all quantities, shown on the badge; it is set from the stored cart in
    /// LoadCart and then adjusted step by step by UpdateNotifications, not recounted.
    /// </summary>
    private int totalParts;

    // Start is called before the first frame update
    void Start()
    {
        PrepareCartPage();
    }
    public void PrepareCartPage()
    {
        LoadCart();
    }
    void LoadCart()
    {
        string sn = MachineInfo.prefix + MachineInfo.sn;
        totalParts = 0;
        // FirstOrDefault gives null when this machine has no row, which leads to the else branch
        // and a fresh row object.
        MachinesManagerModule.cartsManager = Login.SQLiteManager.db.Table<Carts>().Where(x => x.sn == sn).FirstOrDefault();
        // A row whose cart column is empty is handled the same way as no row at all.
        if (MachinesManagerModule.cartsManager != null && MachinesManagerModule.cartsManager.cart != "" && MachinesManagerModule.cartsManager.cart != null)
        {
            string s = MachinesManagerModule.cartsManager.cart;
            cart = JsonUtility.FromJson<Cart>(s);
            // Numbers, Names and Qty are parallel lists, so Numbers.Count also bounds Qty; e.g.
            // Qty [2, 3] gives totalParts 5.
            for (int i =0 ;i<cart.Numbers.Count;i++)
            {
                int q = cart.Qty[i];
                totalParts += q;

            }
        }
        else
        {
            MachinesManagerModule.cartsManager = new Carts();
            cart = new Cart();
        }
    }
    /// <summary>
    /// Stores the full serialized cart, not a change, on the shared row under the current machine
    /// key, then inserts or updates it.
    /// </summary>
    void SaveCart()
    {
        string json = JsonUtility.ToJson(cart);
        string sn = MachineInfo.prefix + MachineInfo.sn;

        MachinesManagerModule.cartsManager.sn = sn;
        MachinesManagerModule.cartsManager.cart = json;
        Login.SQLiteManager.InsertUpdate(MachinesManagerModule.cartsManager);

    }
    /// <summary>
    /// A part number already in the cart gets qty added to its existing entry; the cart is saved
    /// before the toast and the badge are updated.
    /// </summary>
    public void AddToCart(string number, string name, int qty)
    {
        cart.AddPart(number, name, qty);
        SaveCart();
        StartCoroutine(ShowMsg(qty + " " + name + " added to the Cart"));
        UpdateNotifications(true, qty);
    }

    public void ShowCart()
    {
        // Child 0 is the row template and is kept. Only active clones are destroyed, and because
        // Destroy takes effect at the end of the frame, the child count stays the same during this
        // loop.
        for (int i = 1; i < CartList.transform.childCount; i++)
        {
            if (CartList.transform.GetChild(i).gameObject.active == true)
            {
                Destroy(CartList.transform.GetChild(i).gameObject);
            }
        }
        // The check is on the stored JSON string, so rows appear only after the cart has been
        // loaded from or saved to the database.
        if (MachinesManagerModule.cartsManager != null && MachinesManagerModule.cartsManager.cart != "" && MachinesManagerModule.cartsManager.cart != null)
        {
            for (int i = 0; i < cart.Numbers.Count; i++)
            {
                GameObject Item = Instantiate(CartList.transform.GetChild(0).gameObject);

                // Assigning parent this way keeps the world scale, so the template's local scale
                // is copied onto the clone.
                Item.transform.parent = CartList.transform;
                Item.transform.localScale = CartList.transform.GetChild(0).localScale;
                Item.transform.GetChild(0).GetComponent<Text>().text = cart.Numbers[i];
                Item.transform.GetChild(1).GetComponent<Text>().text = cart.Names[i];
                Item.transform.GetChild(2).GetComponent<Text>().text = cart.Qty[i].ToString();


                // Per-row copies: lambdas that captured the loop variable i would all see its
                // final value, so each button needs its own copy of the row's part here.
                string number = cart.Numbers[i];
                string name = cart.Names[i];
                int Qty = cart.Qty[i];


                // Listeners run in the order they are added: change the cart, adjust the badge,
                // show a toast, then UpdateCart saves and rebuilds the list, which destroys this
                // row.
                Item.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { cart.AddPart(number, name, 1); });
                Item.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { UpdateNotifications(true, 1); });

                // Remove takes away a single unit; the row disappears on rebuild once its last
                // unit is gone.
                Item.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() => { cart.RemovePart(number); });
                Item.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() => { UpdateNotifications(false, 1); });

                Item.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { StartCoroutine(ShowMsg("1 " + name + " added to the Cart")); });
                Item.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() => { StartCoroutine(ShowMsg("1 " + name + " removed from the Cart")); });

                Item.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { UpdateCart(); });
                Item.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() => { UpdateCart(); });

                // Clones start in the template's active state, so each one is enabled explicitly.
                Item.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Saves first, then redraws the list from the in-memory cart.
    /// </summary>
    void UpdateCart()
    {
        SaveCart();
        ShowCart();
    }

    /// <summary>
    /// Shows a toast at full opacity, holds it for 1.5 seconds, then fades it by 0.1 alpha per
    /// frame, which takes about ten frames to go from 1 to 0.
    /// </summary>
    IEnumerator ShowMsg(string msg)
    {
        msgs.Add(msg);
        Color col3 = MSG.GetComponent<Image>().color;
        col3.a = 1;
        Color col4 = MSG.transform.GetChild(0).GetComponent<Text>().color;
        col4.a = 1;

        MSG.GetComponent<Image>().color = col3;
        MSG.transform.GetChild(0).GetComponent<Text>().color = col4;
        MSG.transform.GetChild(0).GetComponent<Text>().text = msg;
        MSG.SetActive(true);
        yield return new WaitForSeconds(1.5f);


        // Fading continues only while this is the sole pending message. If a newer ShowMsg starts,
        // the count goes above one and this coroutine stops fading, leaving the panel to the
        // newest message.
        while (MSG.GetComponent<Image>().color.a > 0 && msgs.Count == 1)
        {
            Color col1 = MSG.GetComponent<Image>().color;
            col1.a -= 0.1f;
            Color col2 = MSG.transform.GetChild(0).GetComponent<Text>().color;
            col2.a -= 0.1f;
            MSG.GetComponent<Image>().color = col1;
            MSG.transform.GetChild(0).GetComponent<Text>().color = col2;
            yield return null;
        }

        // Only the last pending message hides the panel, and it resets opacity to 1 so the next
        // message starts fully visible.
        if (msgs.Count == 1)
        {
            MSG.SetActive(false);
            MSG.GetComponent<Image>().color = col3;
            MSG.transform.GetChild(0).GetComponent<Text>().color = col4;
        }

        // Removes the oldest entry; the entries are only counted, so which string is removed does
        // not matter.
        msgs.RemoveAt(0);
    }

    /// <summary>
    /// Clears all three parallel lists together, then saves and redraws. The badge is reset and
    /// hidden only outside the scene named main.
    /// </summary>
    public void RemoveAllItems()
    {
        cart.Numbers.Clear();
        cart.Names.Clear();
        cart.Qty.Clear();
        SaveCart();
        ShowCart();
        totalParts = 0;
        if (Application.loadedLevelName != "main")
        {
            // With totalParts already 0, this call shows the badge and then hides it again because
            // the count is zero.
            UpdateNotifications(false, 0);
            if (CartNotifications != null)
            {
                CartNotifications.SetActive(false);

            }
        }

    }


    /// <summary>
    /// Adds quantity to or subtracts it from totalParts and writes the result on the badge, or does
    /// nothing when no badge is set. A removal that reaches exactly 0 hides the badge; e.g. 1 minus
    /// 1 hides it.
    /// </summary>
    void UpdateNotifications(bool AddOrRemove, int quantity)
    {
        if (CartNotifications != null)
        {
            CartNotifications.SetActive(true);
            if (AddOrRemove)
            {


                totalParts += quantity;

                CartNotifications.transform.GetChild(0).GetComponent<Text>().text = totalParts.ToString();
            }
            else
            {


                totalParts -= quantity;
                if (totalParts == 0)
                {
                    CartNotifications.SetActive(false);

                }
                CartNotifications.transform.GetChild(0).GetComponent<Text>().text = totalParts.ToString();

            }
        }

    }

    /// <summary>
    /// Builds a fixed-width text table with one line per entry (quantity, part number, name) and
    /// hands it to the device mail handler with no recipient filled in.
    /// </summary>
    public void SendListEmail()
    {

        string email = "";
        string subject = MyEscapeURL("Shopping Cart (" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn + ")");
        string body = "";
        string IDS = "";


		body += "--------------------------------------------------------------------------------------------\n";
		body += "       PARTS LIST ("+ MachineInfo.type +"-"+ MachineInfo.prefix + MachineInfo.sn+")                      \n";
		body += "--------------------------------------------------------------------------------------------\n";
		body += "      Qty       Part No           Part Name                                                 \n";
		body += "--------------------------------------------------------------------------------------------\n";

        for (int i=0;i<cart.Numbers.Count;i++)
        {
            body += "      "+cart.Qty[i] + "       " + cart.Numbers[i] + "           " + cart.Names[i] + "                             \n";
            // Part numbers for the analytics label, joined by " , " with a trailing separator.
            IDS += cart.Numbers[i] + " , ";
        }
        body += "----------------------------------------------------------------------------------------------\n";

        body =  MyEscapeURL(body);
        // Subject and body are percent-encoded so the mailto URI stays valid.
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);


        // The event label names the screen by the scene name; any scene whose name contains
        // neither partSearch nor main is labelled Troubleshooting.
        if (Application.loadedLevelName.Contains("partSearch"))
        {

            googleAnalytics.GoogleAnalyticsEvent("EMAIL CART (Parts Search):" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn+":"+IDS);

        }
        else if (Application.loadedLevelName.Contains("main"))
        {

            googleAnalytics.GoogleAnalyticsEvent("EMAIL CART (Product Menu):" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn+":"+IDS);

        }
        else
        {

            googleAnalytics.GoogleAnalyticsEvent("EMAIL CART (Troubleshooting):" + MachineInfo.type + "-" + MachineInfo.prefix + MachineInfo.sn+":"+ IDS);

        }
    }

    private string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
/// <summary>
/// Three parallel lists in which index i of Numbers, Names and Qty describes one part, so every
/// change must touch all three; it is serializable so JsonUtility can store it in a Carts row.
/// </summary>
[System.Serializable]
public class Cart
{
    public List<string> Numbers = new List<string>();
    public List<string> Names = new List<string>();
    public List<int> Qty = new List<int>();

    /// <summary>
    /// The part number is the key. A new number is appended to all three lists; a known one gets
    /// qty added and keeps its first name. E.g. adding 2 and then 3 of one number leaves a single
    /// entry with 5.
    /// </summary>
    public void AddPart(string number, string name, int qty)
    {
        if (!Numbers.Contains(number))
        {
            Numbers.Add(number);
            Names.Add(name);
            Qty.Add(qty);
        }
        else
        {
            for (int i = 0; i < Numbers.Count; i++)
            {
                if (Numbers[i] == number)
                {
                    Qty[i] += qty;
                }
            }
        }
    }
    /// <summary>
    /// Takes away one unit: a quantity of 2 becomes 1, and an entry at 1 is removed from all three
    /// lists.
    /// </summary>
    public void RemovePart(string number)
    {
        int i = Numbers.IndexOf(number);

        if (Qty[i] > 1)
        {
            Qty[i]--;
        }
        else
        {
            Numbers.RemoveAt(i);
            Names.RemoveAt(i);
            Qty.RemoveAt(i);
        }


    }
}
/// <summary>
/// One SQLite row per machine, where sn (prefix plus serial) is the primary key and cart holds the
/// Cart as JSON; Preserve stops Unity's code stripping from removing the type.
/// </summary>
[UnityEngine.Scripting.Preserve]
public class Carts
{
    [SQLite.Attribute.PrimaryKey]
    public string sn { get; set; }
    public string cart { get; set; }
}
