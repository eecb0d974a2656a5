/*
 * Shows the update page on request and opens the app's store listing through Application.OpenURL.
 */
using UnityEngine;

public class UpdateApp : MonoBehaviour {

    public GameObject UpdateAppPage;

	public void ShowUpdatePage () {
        UpdateAppPage.SetActive(true);
    }
	public void GoToStore()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.mobile.fieldtechnician");
    }
}
