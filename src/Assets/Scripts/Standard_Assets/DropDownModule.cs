/*
 * Opens a dropdown with an add-group button, hides that button once the list closes, and shows an
 * optional button only while the first option is selected.
 */
using UnityEngine;
using UnityEngine.UI;
public class DropDownModule : MonoBehaviour
{

    public GameObject OptionalButton;
    public GameObject AddGrouplButton;
    public GameObject AddGrouplMessage;
    public Text GroupName;
    private int numberOfChild;
    void Start()
    {
        numberOfChild = transform.childCount;
    }
    public void process()
    {
        GetComponent<Dropdown>().Show();
        AddGrouplButton.SetActive(true);
    }
    // Update is called once per frame
    void Update()
    {
        // Show adds the list as a child, so a count back at the Start value means the list has
        // closed.
        if (transform.childCount == numberOfChild)
        {
            AddGrouplButton.SetActive(false);
            
        }
        if (GetComponent<Dropdown>().value != 0)
        {
            OptionalButton.SetActive(false);
        }
        else
        {
            OptionalButton.SetActive(true);
        }
    }
}
