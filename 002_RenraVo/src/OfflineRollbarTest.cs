/*
 * Sets the access token and environment on the Rollbar API instance. A coroutine then logs a long
 * numbered series of errors through Log.e, with waits between them.
 */
using UnityEngine;
using System.Collections;
using JalmeRia;
using Rollbar;
using Rollbar.Client;
using Rollbar.Telemetry;

public class OfflineRollbarTest : MonoBehaviour {

    public OfflineRollbarTest() { }

    public void OnEnable() {
        RollbarApi.instance(true).accessToken = "YOUR_ROLLBAR_ACCESS_TOKEN";
        RollbarApi.instance(true).environment = "offlinerollbartest";
        StartCoroutine(createRollbarErrors());
    }

    IEnumerator createRollbarErrors() {
        yield return new WaitForSeconds(10f);
        // Each of the 50 rounds logs Error1.i to Error10.i. The waits are 2 seconds each, except
        // 30 seconds after the fifth, so a round takes 48 seconds and the run takes about 40
        // minutes after the first 10 seconds.
        for(int i = 1; i <= 50; i++) {
            Log.e("Offline Error1." + i);
            yield return new WaitForSeconds(2f);
            Log.e("Offline Error2." + i);
            yield return new WaitForSeconds(2f);
            Log.e("Offline Error3." + i);
            yield return new WaitForSeconds(2f);
            Log.e("Offline Error4." + i);
            yield return new WaitForSeconds(2f);
            Log.e("Offline Error5." + i);
            yield return new WaitForSeconds(30f);
            Log.e("Offline Error6." + i);
            yield return new WaitForSeconds(2f);
            Log.e("Offline Error7." + i);
            yield return new WaitForSeconds(2f);
            Log.e("Offline Error8." + i);
            yield return new WaitForSeconds(2f);
            Log.e("Offline Error9." + i);
            yield return new WaitForSeconds(2f);
            Log.e("Offline Error10." + i);
            yield return new WaitForSeconds(2f);
        }
    }
}
