/*
 * Holds one part search result as strings and forwards it either to the cart or to a sub-search in
 * PartsSearch.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class result : MonoBehaviour
{
    public string name;
    public string number;
    public string link;
    public string isService;
    public string notes;
    public string qty;
    public string refNumber;

    public GameObject CartManager;
    public GameObject partSearhManager;
    public GameObject UIManager;

    public void AddToCart()
    {
        // qty stays text until here. Convert.ToInt32 gives 0 for null and throws for non-numeric
        // text.
        int qtyInt = Convert.ToInt32(qty);
        CartManager.GetComponent<CartManager>().AddToCart(number, name, qtyInt);
    }

    public void showSubSearch()
    {
        partSearhManager.GetComponent<PartsSearch>().subSearchFunction(link, name, number);
    }

    public void ChangeQuantity(Text newQty)
    {
        qty = newQty.text;
    }
}
