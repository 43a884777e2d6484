/*
 * Counts down on each Update by Unity's frame time in milliseconds, then calls the stored callback
 * once and removes itself. stopCountdown removes it without calling back.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {

	public class CountdownMono : MonoBehaviour {

		Action callback;
		[ReadOnly]
		public float countdownMs = -1;

		public void startCountdown(int countdownInMilliseconds, Action callback) {
			this.callback = callback;
			countdownMs = countdownInMilliseconds;
		}

		public void stopCountdown() {
			this.aEx_RemoveFromParent();
		}

		public void Update() {
			// The countdown ends on the first frame where the remaining time reaches zero or
			// below. For example, 500 ms at about 16 ms per frame ends around frame 32.
			countdownMs = countdownMs - Time.deltaTime * 1000;
			if(countdownMs <= 0) {
				callback.InvokeIfNotNull();
				this.aEx_RemoveFromParent();
			}
		}

	}
}
