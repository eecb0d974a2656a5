/*
 * Runs a keyword search against a remote service, turns the JSON reply into a category tree and a
 * flat ticket list, and drives the screens that browse them. Search clears old results, fetches
 * and parses the reply, and ShowCategories gives each leaf category a row in the main list, sorted
 * by ticket count. ShowSubCategories steps through child categories and records the trail in
 * selectedCategories for the title and GoBack. A ticket row opens a detail text with machine
 * identifiers and search words highlighted. selectedCategories holds both the main-list leaves and
 * the trail, and every clean-up method works from that shared list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System.Net;
using System.Text.RegularExpressions;





public class TelepathyLabManager : MonoBehaviour
{

    public GameObject TicketsList;
    public GameObject TicketsListScreen;
    public GameObject CategoriesListObj;
    public GameObject SubCategoriesListObj;
    

    public TicketUI TicketObj;
    public GameObject TicketsDetailsScreen;
    public Text TicketTitle;
    public Text TicketDetailsDesc;

    public GameObject LoadingPage;
    public InputField SearchField;

    public DSNCategoryUI CategoryObj;
    public DSNCategoryUI SubCategoryObj;
    public GameObject DSNScreen;
    public Text CategoryTitle;
    public Button GoBackButton;

    /// <summary>
    /// Holds every ticket from the latest reply. Categories refer to tickets only by number, and
    /// ShowTicketsList resolves those numbers here.
    /// </summary>
    List<TelepathyLabItem> Tickets = new List<TelepathyLabItem>();
    List<DSNCategory> DSNCategories = new List<DSNCategory>();
    /// <summary>
    /// Holds the leaves that got a main-list row and also each category opened through
    /// ShowSubCategories.
    /// </summary>
    List<DSNCategory> selectedCategories = new List<DSNCategory>();
    /// <summary>
    /// Is the category whose ticket rows are on screen. ShowTicketsList destroys its TicketsObj
    /// rows before it lists another category.
    /// </summary>
    public DSNCategory SelectedTicketsCategory = new DSNCategory();
    /// <summary>
    /// Holds the whitespace-split words of the search field. Each search resets it, and
    /// GetHighlightKeywords overwrites it.
    /// </summary>
    public static String[] Searchwords = new string[] { };
    public string username;
    public string pass;
    public static string DSNDomain = "https://search.dev.example";

    public void Search()
    {
        StartCoroutine(SearchIEnumerator());
    }

    IEnumerator SearchIEnumerator()
    {
        LoadingPage.SetActive(true);

        // The wait lets the loading page appear before GetDataFromAPI, which holds the frame until
        // the reply arrives.
        yield return new WaitForSeconds(0.5f);

        // Old results are removed even when the field is blank, so a blank search empties the main
        // list.
        CleanMainCategories();

        // Text made only of spaces counts as empty and sends no request.
        if (SearchField.text.Replace(" ", "") != "")
        {

            string jsonData = GetDataFromAPI(SearchField.text);

            // A failed request gives null, so nothing is parsed and ShowCategories draws no rows.
            if (jsonData != null)
                ParseData(jsonData);
            Searchwords = SearchField.text.Split();

            ShowCategories();

        }


        LoadingPage.SetActive(false);

    }

    /// <summary>
    /// Sends the keyword as the q parameter with Basic authentication, which is the Base64 of the
    /// ASCII text username:pass. Returns the response body, or null on any request error.
    /// </summary>
    string GetDataFromAPI(string keyword)
    {

        Dictionary<string, string> headers = new Dictionary<string, string>();
        string url = DSNDomain + "/search?q=" + WWW.EscapeURL(keyword);
        var usernamepassword = username + ":" + pass;
        string authorizationHeaderValue = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(usernamepassword));
        headers["Authorization"] = "Basic " + authorizationHeaderValue;

       

        WWW www = new WWW(url, null, headers); //Our request

        // Spins until the request finishes, so the method returns only with a complete response.
        do {} while (www.isDone == false); //Waiting for the request to end (get and API)

        if (www.error != null)
        {
            Debug.Log(www.error);
            return null;
        }

        return www.text; //Our string Json

    }


    /// <summary>
    /// Fills Parent from one category JSON object. It takes the name, then, for each sub_categories
    /// entry, creates a child holding that entry's name and ticket numbers. It adds the child and
    /// recurses on the entry's ToString text. The recursion sets the child's name again and adds
    /// the child's own children. An empty sub_categories array ends it.
    /// </summary>
    void ParseCategories(String data, DSNCategory Parent)
    {
        JSONNode category = JSON.Parse(data);
        string subCategoryTitle = (string)category["name"];
        Parent.CategoryName = subCategoryTitle;
        for (int v = 0; v < category["sub_categories"].Count; v++)
        {
             JSONNode subCategory = category["sub_categories"][v];

            String subCategoryName = (String)subCategory["name"];
            List<String> ticketsNum = new List<String>();
            for (int b = 0; b < subCategory["ticket_numbers"].Count; b++)
            {
                ticketsNum.Add((String)subCategory["ticket_numbers"][b]);

            }
            // Each child starts with an empty child list, and the recursive call fills it.
            List<DSNCategory> subCategories = new List<DSNCategory>();
            DSNCategory newSubCategory = new DSNCategory(subCategoryName, subCategories, ticketsNum);
            Parent.SubCategories.Add(newSubCategory);

            ParseCategories(subCategory.ToString(), newSubCategory);

        }

    }

    void ParseData(string data) //Parsing API Data
    {


        JSONNode searchResult = JSON.Parse(data);


        // Each summary entry becomes a root category, filled by ParseCategories and appended to
        // DSNCategories.
        for (int c = 0; c < searchResult["ticket_resolutions_summary"].Count; c++)
        {
            JSONNode subCategory = searchResult["ticket_resolutions_summary"][c];
            List<DSNCategory> subCategories = new List<DSNCategory>();
            DSNCategory newCategory = new DSNCategory();
            ParseCategories(subCategory.ToString(), newCategory);
            DSNCategories.Add(newCategory);
        }

        for (int k = 0; k < searchResult["tickets"].Count; k++)
        {
            JSONNode ticket = searchResult["tickets"][k];

            string ticketNumber = (string)ticket["ticket_num"];
            string dealerName = "";
            dealerName = (string)ticket["dealer_info"]["dealer_name"];
            // A missing or blank dealer name is shown as ---.
            if (dealerName == null || dealerName.Replace(" ", "") == "")
            {
                dealerName = "---";
            }
            string TicketDate = (string)ticket["date"];

            string TicketStatus = (string)ticket["inquiry_status"]["status"];
            string TicketInquiry = (string)ticket["inquiry_status"]["inquiry"];

            string Problem = (string)ticket["problem_details"]["problem"];
            string title = (string)ticket["problem_details"]["title"];
            string reason = (string)ticket["problem_details"]["reason_for_call"];

            string rootCause = (string)ticket["problem_details"]["root_cause"];

            string serialNumber = (string)ticket["machine_context"]["serial_number"];
            string model = (string)ticket["machine_context"]["model_number"];
            string modelName = (string)ticket["machine_context"]["model_name"];
            string prefix = (string)ticket["machine_context"]["prefix"];

            List<TelepathyLabItem.Note> notes = new List<TelepathyLabItem.Note>();
            for(int r = 0; r< ticket["notes"].Count; r++)
            {
                notes.Add(new TelepathyLabItem.Note((string)ticket["notes"][r]["cat_note"], (string)ticket["notes"][r]["createdon"]));

            }

            List<String> events = new List<String>();
            List<String> codes = new List<String>();
            List<String> parts = new List<String>();
            List<String> resultions = new List<String>();


            // Each resolution adds its resolutions_found strings in order, and duplicates are
            // kept.
            for (int w = 0; w < ticket["solution_details"]["resolutions"].Count; w++)
            {

                for (int w1 = 0; w1 < ticket["solution_details"]["resolutions"][w]["resolutions_found"].Count; w1++)
                {
                    string result = (string) ticket["solution_details"]["resolutions"][w]["resolutions_found"][w1];
                    resultions.Add(result);
                }

                // This loop and the two after it read cat_entities, which does not depend on w, so
                // they repeat once per resolution. The Contains checks keep each code only once. A
                // ticket with no resolutions collects no codes, events or parts.
                for (int e = 0; e < ticket["solution_details"]["cat_entities"]["diagnostic_codes"].Count; e++)
                {
                    string code = (string)ticket["solution_details"]["cat_entities"]["diagnostic_codes"][e]["code"];
                    if (!codes.Contains(code))
                    {
                        codes.Add(code);
                    }
                }


                for (int a = 0; a < ticket["solution_details"]["cat_entities"]["Events"].Count; a++)
                {
                    string evnt = (string)ticket["solution_details"]["cat_entities"]["Events"][a]["code"];
                    if (!events.Contains(evnt))
                    {
                        events.Add(evnt);
                    }
                }

                for (int s= 0; s < ticket["solution_details"]["cat_entities"]["parts"].Count; s++)
                {
                    string part = (string)ticket["solution_details"]["cat_entities"]["parts"][s]["code"];
                    if (!parts.Contains(part))
                    {
                        parts.Add(part);
                    }
                }

            }

            string solution = (string)ticket["solution_details"]["solution"];

            TelepathyLabItem.ProblemDetails details = new TelepathyLabItem.ProblemDetails(title,Problem, reason, resultions ,solution, codes, parts, TicketInquiry, rootCause, notes);
            TelepathyLabItem item = new TelepathyLabItem();
            item.Initialize(ticketNumber, dealerName, serialNumber, TicketStatus, details, TicketDate, model, prefix, modelName);
            Tickets.Add(item);

        }


    }


    void ShowCategories()
    {


        foreach (DSNCategory x in DSNCategories)
        {
            ShowCategoriesIttiration(x);
        }

    }
    
    /// <summary>
    /// Walks the tree depth first. Only leaves get a row in the main list; inner categories get
    /// none here.
    /// </summary>
    void ShowCategoriesIttiration(DSNCategory Category)
    {
        if (Category.SubCategories.Count == 0)
        {


            DSNCategoryUI obj = Instantiate(CategoryObj, CategoriesListObj.transform);
            obj.Initialize(Category.CategoryName, Category.Tickets.Count);
            // The listener captures this call's Category, so each row opens its own ticket list.
            obj.transform.GetComponent<Button>().onClick.AddListener(() => {
                ShowTicketsList(Category);
            });

            obj.gameObject.SetActive(true);
            Category.CategoryObject = obj;
            // Recording the leaf lets CleanMainCategories destroy its row on the next search.
            selectedCategories.Add(Category);

            // Moves the new row, which Instantiate placed last, in front of the first row with a
            // smaller count, which keeps the order descending. Child 0 is never compared. Each
            // count is read back from a row's label with the parentheses removed, so a label that
            // is not a whole number makes Convert.ToInt32 throw. Example: rows 9 and 4 plus a new
            // 6 give 9, 6, 4. On a tie the new row goes after the existing one, and compared with
            // itself it is not larger, so it stays last.
            for (int j = 1; j < CategoriesListObj.transform.childCount; j++)
            {
                int numOfTckts = Convert.ToInt32(CategoriesListObj.transform.GetChild(j).GetComponent<DSNCategoryUI>().NumberOfTickets.text.Replace("(", "").Replace(")", ""));
                if (Category.Tickets.Count > numOfTckts)
                {

                    CategoriesListObj.transform.GetChild(CategoriesListObj.transform.childCount - 1).SetSiblingIndex(j);
                    break;
                }
                else
                {

                    continue;
                    
                }
            }
            
        }
        else
        {
            for (int i = 0; i < Category.SubCategories.Count; i++)
            {


                ShowCategoriesIttiration(Category.SubCategories[i]);
            }

        }

    }


    /// <summary>
    /// Replaces the child rows with those of MainCategory and rebuilds the title. When forward is
    /// true, MainCategory is pushed onto selectedCategories. GoBack passes false because it has
    /// already popped the trail.
    /// </summary>
    void ShowSubCategories(DSNCategory MainCategory, bool forward)
    {

        // This decides button visibility from the list before any push, and GoBack overrides it
        // afterwards.
        if (selectedCategories.Count > 0)
        {
            GoBackButton.gameObject.SetActive(true);
        }
        else
        {
            GoBackButton.gameObject.SetActive(false);
        }



        // Cleaning before the push also removes the rows of the category being left, because it is
        // still in the list.
        CleanSubCategories();


        if (forward == true)
        {
            selectedCategories.Add(MainCategory);

        }



        for (int z = 0; z < MainCategory.SubCategories.Count; z++)
        {

            DSNCategoryUI obj = Instantiate(SubCategoryObj, SubCategoriesListObj.transform);
            obj.Initialize(MainCategory.SubCategories[z].CategoryName, MainCategory.SubCategories[z].Tickets.Count);

            obj.gameObject.SetActive(true);
            MainCategory.SubCategories[z].CategoryObject = obj;

            // This per-iteration copy matters because every closure shares the loop variable z and
            // would see only its final value.
            DSNCategory subSubCategory = MainCategory.SubCategories[z];

            // Children that have children of their own go one level deeper; the others open their
            // ticket list.
            if (subSubCategory.SubCategories.Count > 0)
            { obj.transform.GetComponent<Button>().onClick.AddListener(() => {


                ShowSubCategories(subSubCategory, true);

            });

            }
            else
            {
                obj.transform.GetComponent<Button>().onClick.AddListener(() => {
                    ShowTicketsList(subSubCategory);
                });
            }




        }

        DSNScreen.SetActive(true);


        // Joins each name with a bold >> separator. For example, A then B gives A<b> >> </b>B.
        for (int b = 0; b < selectedCategories.Count; b++)
        {

            if (b == 0)
            {
                CategoryTitle.text = selectedCategories[b].CategoryName;
            }
            else
            {
                CategoryTitle.text += "<b> >> </b>" + selectedCategories[b].CategoryName;
            }




        }

    }

    public void CloseCategoriesPage()
    {
        CleanSubCategories();
        selectedCategories.RemoveAll(c => c.SubCategories.Count > 0); // the main list's rows stay until the next search

    }

    /// <summary>
    /// First destroys the rows of the previously listed category. Then, for each ticket number, it
    /// searches Tickets and builds a row for the first matching ticket; a number with no match gets
    /// no row. The shown tickets go into category.TicketsObj, and category becomes
    /// SelectedTicketsCategory so that the next call can remove these rows.
    /// </summary>
    public void ShowTicketsList(DSNCategory category)
    {

        if (selectedCategories != null)
        {

            for (int i = 0; i < SelectedTicketsCategory.TicketsObj.Count; i++)
            {
                Destroy(SelectedTicketsCategory.TicketsObj[i].ticketUI.gameObject);
            }
            SelectedTicketsCategory.TicketsObj.Clear();
        }



        for (int x = 0; x < category.Tickets.Count; x++)
        {

            for (int y = 0; y < Tickets.Count; y++)
            {
                if (category.Tickets[x] == Tickets[y].TicketNumber)
                {

                    // This local copy is for the click listener, because the loop index is shared
                    // by every closure.
                    TelepathyLabItem Ticket = Tickets[y];
                    TicketUI TicketUi = Instantiate(TicketObj, TicketsList.transform);
                    TicketUi.Initialize(Tickets[y].SerialNumber, Tickets[y].Details.Title, Tickets[y].Details.Problem, Ticket.GetHighlightKeywords());
                    Ticket.ticketUI = TicketUi;
                    category.TicketsObj.Add(Ticket);

                    TicketUi.View.transform.GetComponent<Button>().onClick.AddListener(() => {
                        ShowTicketDetails(Ticket);
                    });

                    TicketUi.gameObject.SetActive(true);

                    // Stops at the first match, so a duplicate number in Tickets still gives only
                    // one row.
                    break;
                }

            }



        }

        SelectedTicketsCategory = category;





        TicketsListScreen.SetActive(true);
        DSNScreen.SetActive(true);
    }

    /// <summary>
    /// Array.Clear sets the entries to null but keeps the array's length.
    /// </summary>
    void CleanMainCategories()
    {
        DSNCategories.Clear();
        Tickets.Clear();
        Array.Clear(Searchwords, 0, Searchwords.Length);

        for (int x = 0; x < selectedCategories.Count; x++)
        {
            Destroy(selectedCategories[x].CategoryObject.gameObject);
        }

        selectedCategories.Clear();

    }



    /// <summary>
    /// Destroys the child rows of each category in selectedCategories. Children that were never
    /// shown have no CategoryObject and are skipped.
    /// </summary>
    void CleanSubCategories()
    {

        for (int x = 0; x < selectedCategories.Count; x++)
        {
            for (int j = 0; j < selectedCategories[x].SubCategories.Count; j++)
            {
                if (selectedCategories[x].SubCategories[j].CategoryObject != null)
                {
                    Destroy(selectedCategories[x].SubCategories[j].CategoryObject.gameObject);
                }
            }

        }
    }
    /// <summary>
    /// Pops the current category only when a parent remains, then redraws that parent without
    /// pushing it again. With one entry or none, it only clears the rows. Afterwards the button
    /// shows only while more than one entry is left.
    /// </summary>
    public void GoBack()
    {
        CleanSubCategories();
        if (selectedCategories.Count > 1)
        {
            selectedCategories.RemoveAt(selectedCategories.Count - 1);
            ShowSubCategories(selectedCategories[selectedCategories.Count - 1], false);
        }



        if (selectedCategories.Count > 1)
        {
            GoBackButton.gameObject.SetActive(true);
        }
        else
        {
            GoBackButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds rich text with b and color tags in this order: header values, machine and call
    /// fields, the resolutions in blue, the solution, and the non-blank notes. Only then does it
    /// colour the keywords.
    /// </summary>
    void ShowTicketDetails(TelepathyLabItem ticket)
    {

        TicketDetailsDesc.text = "\n<b>" + ticket.Date + "</b>";
        TicketDetailsDesc.text += "\n<b>" + ticket.Details.Title + "</b>";
        TicketDetailsDesc.text += "\n<b>" + ticket.TicketNumber + "</b>";
        TicketDetailsDesc.text += "\n<b>" + ticket.DealerName + "</b>";

        TicketDetailsDesc.text += "\n\n<b>Serial Number: </b>" + ticket.SerialNumber;
        TicketDetailsDesc.text += "\n<b>Sales Model: </b>" + ticket.SalesModel + " - "+ ticket.FamilyName;

        TicketDetailsDesc.text += "\n<b>Inquiry: </b>" + ticket.Details.Inquiry;
        TicketDetailsDesc.text += "\n<b>Status: </b>" + ticket.TicketStatus;
        TicketDetailsDesc.text += "\n<b>Reason For Call: </b>" + ticket.Details.Reason_for_call;
        TicketDetailsDesc.text += "\n<b>Root Cause: </b>" + ticket.Details.RootCause;

        TicketDetailsDesc.text += "\n\n<b>Problem: </b>" + ticket.Details.Problem;

        TicketDetailsDesc.text += "\n\n<b>Solution Description: </b>";

        for (int d = 0; d < ticket.Details.Resolution.Count; d++)
        {
            TicketDetailsDesc.text += "\n<b>- </b> <color=blue>" + ticket.Details.Resolution[d] + "</color>";
        }



        TicketDetailsDesc.text += "\n\n"+ ticket.Details.Solution;


        TicketDetailsDesc.text += "\n\n<b>Notes: </b>";

        for(int j = 0; j < ticket.Details.Notes.Count; j++)
        {
            // A note whose text is only spaces is left out together with its date.
            if(ticket.Details.Notes[j].NoteDesc.Replace(" ","")!= "")
            {
                TicketDetailsDesc.text += "\n\n<b>- </b>" + ticket.Details.Notes[j].Date;
                TicketDetailsDesc.text += "\n" + ticket.Details.Notes[j].NoteDesc;
            }
           
        }

        List<string> FinalKw = GetHighlightKeywords(ticket);

        for (int z = 0; z < FinalKw.Count; z++)
        {
            // Empty words must be skipped because an empty pattern matches at every position and
            // would insert a color tag pair between all the characters. Split leaves such entries
            // wherever spaces repeat.
            if (string.IsNullOrEmpty(FinalKw[z]))
            {
                continue;
            }

            // Regex.Escape makes the word match literally and case-sensitively. The lookbehind
            // rejects any match that follows an unclosed <. For example, blue is coloured in the
            // body text but not inside <color=blue>, because there it follows <color= with no > in
            // between.
            TicketDetailsDesc.text = Regex.Replace(TicketDetailsDesc.text, "(?<!<[^>]*)" + Regex.Escape(FinalKw[z]), "<color=blue>$0</color>");


        }




        TicketsDetailsScreen.SetActive(true);
    }


    /// <summary>
    /// Collects the prefix, serial number, sales model, codes and parts, then the current words of
    /// the search field, and overwrites Searchwords on the way. The list may contain nulls or empty
    /// strings, which the callers skip.
    /// </summary>
    public List<string> GetHighlightKeywords(TelepathyLabItem ticket)
    {
        List<string> FinalKw = new List<string>();

        FinalKw.Add(ticket.Prefix);
        FinalKw.Add(ticket.SerialNumber);
        FinalKw.Add(ticket.SalesModel);

        for (int c = 0; c < ticket.Details.Codes.Count; c++)
        {
            FinalKw.Add(ticket.Details.Codes[c]);
        }


        for (int p = 0; p < ticket.Details.Parts.Count; p++)
        {
            FinalKw.Add(ticket.Details.Parts[p]);
        }



        Searchwords = SearchField.text.Split();

        for (int k = 0; k < Searchwords.Length; k++)
        {

            FinalKw.Add(Searchwords[k]);


        }



        return FinalKw;
    }



}
