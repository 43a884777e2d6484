/*
 * Forwards Unity's RectTransform size-change callback to the onRectTransformDimensionsChange
 * action, run a frame later through execOnNextFrame and skipped when no handler is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace RenraVo.SimpleUi.UI {
class RectTransformDimensionsChangeListener : UIBehaviour {
	public Action onRectTransformDimensionsChange;
	
	protected override void OnRectTransformDimensionsChange() {
		base.OnRectTransformDimensionsChange();
		
		if (onRectTransformDimensionsChange != null) {
			this.execOnNextFrame(onRectTransformDimensionsChange);
		}
	}
}}
