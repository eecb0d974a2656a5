/*
 * Spins three washers, alternating in direction at 300 degrees per second, and on the first frame
 * starts loading sceneToLoad asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


#pragma warning disable 0219


public class LoadingPage : MonoBehaviour
{
    /// <summary>
    /// Static, so it can be set before this scene loads. Defaults to Login.
    /// </summary>
    public static string sceneToLoad = "Login";

    bool playTheScene = false;
    public GameObject washer1;

    public GameObject washer2;
    public GameObject washer3;

    void Update()
    {
        washer1.transform.Rotate(0, 0, -Time.deltaTime * 300);
        washer2.transform.Rotate(0, 0, Time.deltaTime * 300);
        washer3.transform.Rotate(0, 0, -Time.deltaTime * 300);
        // The flag makes sure the load starts only once.
        if (!playTheScene)
        {
            playTheScene = true;
            SceneManager.LoadSceneAsync(sceneToLoad);
        }
    }
}
