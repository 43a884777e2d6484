/*
 * Starts a download of a large remote file in Start and waits for it in a coroutine. If the
 * request ends with a network or HTTP error, the coroutine logs the request's error text;
 * otherwise it reads the received bytes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using LogLevel = RenraVo.SimpleUi.Log.LogLevel;

public class TimeoutTest : MonoBehaviour {

    void Start ()
    {
        MainThread.getInstance();

        var url = "http://ipv4.download.thinkbroadband.com/512MB.zip";
        var request = UnityWebRequest.Get(url);

        // The coroutine gets the request already built, with its URL set.
        StartCoroutine(
            downloadV2(request)
        );

    }
    
    IEnumerator downloadV1(UnityWebRequest www)
    {
        www.timeout = 1;
        yield return www.Send();

        if (www.isNetworkError || www.isHttpError)
        {
            Log.e(www.error);
        }
        else
        {
            var results = www.downloadHandler.data;
        }
    }
    
    IEnumerator downloadV2(UnityWebRequest www)
    {
        // SendV2 is not yielded on; the WaitUntil below checks isDone once per frame until the
        // request ends.
        www.SendV2(1000);
        yield return new WaitUntil(() => www.isDone);

        // isNetworkError covers transport failures and isHttpError covers HTTP error status codes;
        // either one sends the error text to the log.
        if (www.isNetworkError || www.isHttpError)
        {
            Log.e(www.error);
        }
        else
        {
            var results = www.downloadHandler.data;
        }
    }

}
