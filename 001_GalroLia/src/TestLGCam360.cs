/*
 * Sends a JSON startSession command by HTTP POST to a camera on the local network and waits for
 * the reply in a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TestLGCam360 : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        string URL_CAM = "http://192.168.43.1/osc/commands/execute";

        string postData = "{\"name\":\"camera.startSession\",\"parameters\":{}}";

        Dictionary<string,string> headers = new Dictionary<string, string>();

        headers.Add("Content-Type", "application/json");

        // WWW takes the body as bytes; giving it post data makes the request a POST with the
        // listed headers.
        byte[] postDataAsArrayOfBytes = Encoding.UTF8.GetBytes(postData);

        WWW theWWW = new WWW(URL_CAM, postDataAsArrayOfBytes, headers);

        StartCoroutine(HandleWWW(theWWW));
    }

    public IEnumerator HandleWWW(WWW theWWW)
    {
        // Yielding the WWW suspends the coroutine until the request finishes. Its error is null on
        // success.
        yield return theWWW;

        if (theWWW.error == null)
        {
            
        }
    }
}
