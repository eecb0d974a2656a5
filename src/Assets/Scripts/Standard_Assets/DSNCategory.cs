/*
 * Models a tree of categories, each holding subcategories, ticket strings and matching item
 * objects, with a UI component that shows a category's name and ticket count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DSNCategory
{
    public string  CategoryName;

    public List<DSNCategory> SubCategories = new List<DSNCategory>();

    public DSNCategoryUI CategoryObject = new DSNCategoryUI();

    public List<string> Tickets = new List<string>();

    public List<TelepathyLabItem> TicketsObj = new List<TelepathyLabItem>();

    /// <summary>
    /// Stores the given lists as they are, replacing the empty defaults; the parameterless
    /// constructor keeps the empty lists.
    /// </summary>
    public DSNCategory(string name, List<DSNCategory> subCategories, List<string> tickets)
    {
        CategoryName = name;
        SubCategories = subCategories;
        Tickets = tickets;
    }

    public DSNCategory()
    {

    }
}

public class DSNCategoryUI : MonoBehaviour
{
    public Text Name;

    public Text NumberOfTickets;

    public bool Opened;

    public void Initialize(string name, int numberOfTickets)
    {
        Name.text = name;
        // Wraps the count in parentheses, so 3 shows as (3).
        NumberOfTickets.text = "(" + numberOfTickets.ToString() + ")";
    }
}
