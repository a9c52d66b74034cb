/*
 * Sends a JSON body by HTTP POST from a coroutine run on the given MonoBehaviour, then hands the
 * response code and response text to the callback.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class ZHttpClient
{
    public static void HttpPost(this MonoBehaviour owner, string url, string jsonData, Action<long, string> callback)
    {
        // With no callback nothing is sent at all.
        if (null == callback)
            return;

        owner.StartCoroutine(Post(url, jsonData, callback));
    }

    private static IEnumerator Post(string url, string jsonData, Action<long, string> callback)
    {
        var request = new UnityWebRequest(url, "POST");
        byte[] postBytes = Encoding.Default.GetBytes(jsonData);
        request.uploadHandler = new UploadHandlerRaw(postBytes);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.Send();

        // Runs once the request finishes, whether or not it succeeded; if the owner is destroyed
        // or its GameObject deactivated first, Unity stops the coroutine and the callback never
        // runs.
        MaybeCallback(request, callback);
    }

    private static void MaybeCallback(UnityWebRequest request, Action<long, string> callback)
    {
        var data = request.downloadHandler.text;
        if (callback != null)
        {
            callback(request.responseCode, data);
        }
    }
}
