/*
 * Keeps an exponentially smoothed frame time in deltaTime, updated every frame.
 */
using UnityEngine;

public class InMobiAdsDemoScript : MonoBehaviour
{
    private float deltaTime = 0.0f;

    public void Start() { }

    public void Update()
    {
        // Moves 10% of the way toward the latest frame time. For example, starting from 0 at a
        // steady 0.016 s, the first frame gives 0.0016.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    public void OnGUI()
    {
    }

    private void initializeInMobiAds()
    {
    }

    private void RequestBanner()
    {
    }

    private void RequestInterstitial()
    {
    }

    private void RequestRewardBasedVideo()
    {
    }

    private void ShowInterstitial()
    {
    }

    private void ShowRewardBasedVideo()
    {
    }

}
