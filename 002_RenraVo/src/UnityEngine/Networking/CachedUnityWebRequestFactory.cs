/*
 * Serves GET requests from a disk cache when the device is offline and refreshes that cache from
 * every successful network GET. get stores the caller's callback and wraps it so the downloaded
 * text is saved under the current request key. sendRequest routes GETs through
 * prepareCachedGetRequest, which computes the key and, on a cache hit, asks the throttled internet
 * check whether to go remote or answer from the cache. Non-GET requests pass straight to the base
 * factory.
 */
using HTTP;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;
using JalmeRia;

using static RenraVo.SimpleUi.Util.MuBus;
using Object = System.Object;

namespace UnityEngine.Networking {
	public class CachedUnityWebRequestFactory<T> : UnityWebRequestFactory<T> {
		const float MAX_INET_CHECKRATE_IN_SEC = 5f;
		/// <summary>
		/// Two-level store: a dictionary of raw response text in front of one file per key inside
		/// the caching folder.
		/// </summary>
		private class Cache {
			Dictionary<string, string> cachedResponses = new Dictionary<string, string>();
			private FileX cachingFolder;

			public Cache(FileX cachingFolder) {
				this.cachingFolder = cachingFolder;
			}

			/// <summary>
			/// The key is the SHA-1 hash of "method|url|cookie", so one URL gets a separate entry
			/// per session cookie, and the key is also usable as a file name.
			/// </summary>
			public static string getRequestKey(UnityWebRequest request) {
				const char SEP = '|';
				string uri = request.method + SEP + request.url;
				uri += SEP + request.GetRequestHeader("Cookie"); // user might change session-cookie after logout -> use this in the cache-keys
				return uri.aEx_GetSHA1Hash();
			}

			internal bool hasKey(string key) {
				if (cachedResponses.ContainsKey(key))
					return true;
				var cacheFile = getCacheFileForKey(key);
				return cacheFile.exists;
			}

			FileX getCacheFileForKey(string key) {
				FileX cacheFile = new FileX(this.cachingFolder, key, false);
				return cacheFile;
			}

			/// <summary>
			/// A memory hit is parsed with the given JSONReader, while a disk hit goes through
			/// Rest.castTo and then fills the dictionary so later reads skip the file.
			/// </summary>
			internal R getResponse<R>(string key, JSONReader jsonReader) {
				if (cachedResponses.ContainsKey(key)) {
					return typeof(R) == typeof(string) ? (R)(object)cachedResponses[key] : jsonReader.Read<R>(cachedResponses[key]);
				}
				var cacheFile = getCacheFileForKey(key);
				string responseString = cacheFile.readAllText();
				R response = Rest.castTo<R>(responseString);
				cachedResponses[key] = responseString;
				return response;
			}

			internal bool saveResponseToCache(string key, string text) {
				cachedResponses[key] = text;
				return IO.saveTextToFile(text, getCacheFileForKey(key));
			}
		}

		/// <summary>
		/// Static in a generic class, so there is one Cache per T, created by the first constructor
		/// call for that T.
		/// </summary>
		private static Cache cache;
		private string requestKey;
		private DownloadHandler downloadHandler;
		private Action<T> originalOnResultCallback;
		/// <summary>
		/// Last ping result with its Time.time stamp, which hasInternet uses to limit how often it
		/// pings.
		/// </summary>
		private Pair<bool, float> lastHasInternetCheck;

		public CachedUnityWebRequestFactory(int timeoutInMs) : base(timeoutInMs) {
			FileX cachingFolder = new FileX(IO.getFolderForCaching(), "WebCache", false);
			cachingFolder.createDirIfNeeded();
			if (CachedUnityWebRequestFactory<T>.cache == null)
				CachedUnityWebRequestFactory<T>.cache = new Cache(cachingFolder);
		}

		/// <summary>
		/// Wraps base method and checks for a cache entry. If a cache entry exists, it's handles by local cache, except inet is available, then remote url is called
		/// </summary>
		protected override void sendRequest(UnityWebRequest request) {
			if ("GET".Equals(request.method))
				prepareCachedGetRequest(request);
			else
				base.sendRequest(request);
		}

		/// <summary>
		/// The downloadHandler and key are kept in fields because get's wrapper reads them once the
		/// response arrives.
		/// </summary>
		private void prepareCachedGetRequest(UnityWebRequest request) {
			this.downloadHandler = request.downloadHandler;
			this.requestKey = Cache.getRequestKey(request);
			if (cache.hasKey(requestKey)) {
				// On a hit while offline the cached value goes to originalOnResultCallback, so get
				// must already have stored it.
				this.hasInternet(hasInternet => {
					if (hasInternet)
						base.sendRequest(request);
					else
						this.originalOnResultCallback(cache.getResponse<T>(requestKey, Rest.jsonReader));
				} );

			} else {
				base.sendRequest(request);
			}
		}

		private void hasInternet(Action<bool> hasInternetCallback) {
			// Pings at most once per 5 s per instance: a result taken at 10 s is reused at 13 s,
			// and a new ping starts at 16 s.
			if (lastHasInternetCheck == null || Time.time - lastHasInternetCheck.second > MAX_INET_CHECKRATE_IN_SEC) {
				InternetConnectionHelper.hasInternet(hasInternet => {
					lastHasInternetCheck = new Pair<bool, float>(hasInternet, Time.time);
					hasInternetCallback(hasInternet);
				} );
			} else {
				hasInternetCallback(lastHasInternetCheck.first);
			}
		}

		public override void get(string url, Action<T> onResult) {
			this.originalOnResultCallback = onResult;
			// Saves the raw downloaded text, not the parsed value, under requestKey before passing
			// the result on.
			base.get(url, t => {
				cache.saveResponseToCache(requestKey, downloadHandler.text);
				onResult(t);
			} );
		}
	}
}
