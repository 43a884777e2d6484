using System.Collections;
using System.Collections.Generic;
using static HoloUpload;
using UcHoloplayer;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
///     We create a upload queue if we have multiple files we need to upload
/// </summary>
[System.Obsolete("Not used in the new upload logic anymore", true)]
public class HoloFileUploadQueue : MonoBehaviour
{
	private Queue<FileToUploadRequest> queue = new Queue<FileToUploadRequest>();

	private static bool isUploading;
	private static bool coroutineRunning = false;

	//we add a file to an upload queue
	public static void addFileToUploadQueueWithIndex(FileX file, int index, UnityAction<ServerAsset, int> onFinished,
		UnityAction<string> callbackErr)
	{
		MainThread.Invoke(() =>
		{
			getInstance().queue.Enqueue(new FileToUploadRequest(file, onFinished, callbackErr, index));

			//only run the coroutine if it isnt already running from a singleton
			if (!coroutineRunning)
			{
				getInstance().StartCoroutine(getInstance().startUploading());
			}
		});
	}

	public static void addFileToUploadQueue(FileX file, 
		UnityAction<ServerAsset, int> onFinished, UnityAction<string> callbackErr = null)
	{
		MainThread.Invoke(() =>
		{
			getInstance().queue.Enqueue(new FileToUploadRequest(file, onFinished, callbackErr));

			//only run the coroutine if it isnt already running from a singleton
			if (!coroutineRunning)
			{
				getInstance().StartCoroutine(getInstance().startUploading());
			}
		});
	}

	public static HoloFileUploadQueue getInstance(bool createIfNull = true)
	{
		return Singleton.instance<HoloFileUploadQueue>(createIfNull);
	}

	/// <summary>
	///     Start uploading the upload queue
	/// </summary>
	/// <returns></returns>
	private IEnumerator startUploading()
	{
		coroutineRunning = true;
		while (queue.Count > 0 || isUploading)
		{
			if (!isUploading)
			{
				isUploading = true;
				var nextUpload = queue.Dequeue();

				HoloRestHelper.uploadFile(nextUpload.file, response =>
				{
					isUploading = false;

					nextUpload.respServer(response, nextUpload.index);
				}, err =>
				{
					isUploading = false;

					nextUpload.callbackErr?.Invoke(err);
				});
			}

			yield return new WaitForSeconds(0.01f);
		}

		coroutineRunning = false;
		yield return null;
	}

	//stop uploading on disable
	private void OnDisable()
	{
		StopAllCoroutines();
		coroutineRunning = false;
		isUploading = false;
	}

	//resume uploading the remaining queue on enable
	private void OnEnable()
	{
		if (queue.Count > 0 && !coroutineRunning)
		{
			StartCoroutine(startUploading());
		}
	}

	internal static void clearQueue()
	{
		MainThread.Invoke(() =>
		{
			getInstance().queue.Clear();
			getInstance().StopCoroutine("startUploading");
			coroutineRunning = false;
			isUploading = false;
		});
	}
}

public class FileToUploadRequest
{
	public FileToUploadRequest(FileX file, UnityAction<ServerAsset, int> respServer, UnityAction<string> callbackErr, 
		int index = 0)
	{
		this.index = index;
		this.file = file;
		this.respServer = respServer;
		this.callbackErr = callbackErr;
	}

	public FileX file { get; set; }

	public UnityAction<ServerAsset, int> respServer { get; set; }

	public UnityAction<string> callbackErr { get; set; }

	public int index { get; set; }
}
