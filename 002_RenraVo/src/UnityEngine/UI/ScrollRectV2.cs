/*
 * A ScrollRect that, while enabled, also enables a ScrollStartEndBroadcaster and a
 * DragStartEndBroadcaster on its object, getting or adding each through aEx_GetOrAddComponent, and
 * disables both before its own base disable runs.
 */
#pragma warning disable 0618 //obsoleteness warnings

using UnityEngine;
using RenraVo.SimpleUi.EventSystems;

namespace UnityEngine.UI {
[System.Obsolete("Use DragStartEndBroadcaster instead in comb. with a normal Scrollrect")] public class ScrollRectV2 : ScrollRect
{
	public const string EVENT_SCROLL_START = "ScrollRectV2 scroll start";
	public const string EVENT_SCROLL_END = "ScrollRectV2 scroll end";
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		this.gameObject.aEx_GetOrAddComponent<ScrollStartEndBroadcaster>().aEx_setEnabled(true);
		this.gameObject.aEx_GetOrAddComponent<DragStartEndBroadcaster>().aEx_setEnabled(true);
	}
	
	protected override void OnDisable()
	{
		// Relies on both components being present, as OnEnable set them up.
		this.gameObject.GetComponent<ScrollStartEndBroadcaster>().aEx_setEnabled(false);
		this.gameObject.GetComponent<DragStartEndBroadcaster>().aEx_setEnabled(false);

		base.OnDisable();
	}
}
}
