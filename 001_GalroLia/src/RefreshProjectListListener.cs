using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using ZentaFen;
using ZentaFen.BusinessLogic;
using UnityEngine.Events;

public class RefreshProjectListListener : MonoBehaviour
{
	public float refreshTrigger = -56;
	//Fix that the script is only executed every 0.1s
	private Func<bool> counter;
	[ReadOnly]
	public bool refreshCurrentlyTriggered = false;

	RectTransform rt;

	public UnityEvent onRefreshRequest;

	void OnEnable()
	{
		counter = TimerCountdown.newTimeCounter (0.1f);
		rt = this.GetComponent<RectTransform> ();
	}
	void Update()
	{
		//Fix that the script is only executed every 0.1s
		if (counter())
		{
			if (refreshCurrentlyTriggered)
			{
				if (!Input.GetMouseButton (0)) {
						refreshCurrentlyTriggered = false;
				}
				return;
			}
			if (rt.anchoredPosition.y < refreshTrigger) {
				refreshCurrentlyTriggered = true;
				onRefreshRequest.InvokeIfNotNull ();
			}
		}
	}
}
