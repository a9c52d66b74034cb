/*
 * UI behaviour with a status label and a loaded flag, and NextScene switches scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InterstitialAdTest : MonoBehaviour
{
    public Text statusLabel;

    private bool isLoaded = false;

    public void LoadInterstitial()
    {

    }

    public void ShowInterstitial()
    {

    }

    void OnDestroy()
    {

    }

    public void NextScene()
    {
        // Loads by name, so the scene must be included in the build.
        SceneManager.LoadScene("AdViewScene");
    }
}
