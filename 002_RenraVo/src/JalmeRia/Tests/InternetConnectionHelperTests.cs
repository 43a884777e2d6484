/*
 * On enable, makes sure the MainThread instance exists, then on the next frame runs
 * InternetConnectionHelper.hasInternet and shows the boolean result in a toast.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI;

namespace JalmeRia.Tests {
	public class InternetConnectionHelperTests : MonoBehaviour {

		void OnEnable() {
            MainThread.getInstance();

			this.execOnNextFrame(()=> {
					Ping();
			});
		}

		public void Ping() {
			string domainUsedForInetTests = "connectivity-check.example";
			InternetConnectionHelper.hasInternet( (bool onSucc) => {
				string str = "Request to " + domainUsedForInetTests + " has onSucc=" + onSucc;
            	Toast.show(str, 16, 1.5f);
			}, 1.5f);
		}

	}
}
