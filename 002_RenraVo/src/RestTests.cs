/*
 * On Start, sends three GET requests in a chain; each one starts from the previous one's callback
 * and uses its own Rest instance.
 */
using UnityEngine;
using RenraVo.SimpleUi.Util;
using JalmeRia;

public class RestTests : MonoBehaviour {

	public RestTests() { }

	// Use this for initialization
	void Start () {
		var r = new Rest(timeoutSec: 61000, enableLoggingForAllRequests: false);
		
		r.get<string>("https://www.facebook.com", (r1) => {
			var r2 = new Rest(timeoutSec: 61000, enableLoggingForAllRequests: false);
			r2.get<string>("https://www.google.com", (r3) => {
				var r4 = new Rest(timeoutSec: 61000, enableLoggingForAllRequests: false);
				r4.get<string>("https://www.twitter.com", (r5) => {

				});
			});
		});
	}

	
}
