/*
 * Places its children on a circle around the group's centre and animates them there: each ring
 * child starts at the centre at scale zero and tweens out with a bounce, staggered by its index,
 * while children flagged with FLAG_IN_MENU_CENTER stay at the centre. OnEnable schedules the
 * layout for a later update through MonoCommandFactory; OnDisable, outside edit mode, tweens ring
 * children back to zero scale at the centre. In edit mode positions are set directly.
 */
#pragma warning disable 0618 //obsoleteness warnings

using UnityEngine;
using UnityEngine.UI;
using System;
using RenraVo.SimpleUi.Util;

namespace RenraVo.SimpleUi.UI {
[ExecuteInEditMode]
public class RadialLayoutGroup : MonoBehaviour {
	public const string FLAG_IN_MENU_CENTER = "inMenuCenter";
	
	public Vector3 itemsStartPos = new Vector3(-1,0,0);
	public Vector3 rotationAxis = new Vector3(0,0,1);
	
	/// <summary>
	/// Lets OnDisable collapse only a group that was arranged since it was last enabled.
	/// </summary>
	private bool childrenArrangedInCircle = false;
	
	public void OnEnable() {
		
		this.gameObject.aEx_GetOrAddComponent<RectTransform>().pivot = new Vector2(.5f, .5f);
		
		arangeChildrenInCircle();
		
		childrenArrangedInCircle = true;
	}
	
	public void OnDisable() {
		if (childrenArrangedInCircle && !SystemHelper.isExecutingScriptInEditMode(true)) {
			collapseChildren();
			childrenArrangedInCircle = false;
		}
	}
	
	public void arangeChildrenInCircle() {
		MonoCommandFactory.execOnNextUpdate(this, () => {
			
			//size of group containing the items
			Vector2 groupSizeDelta = this.GetComponent<RectTransform>().rect.size;
			
			//calculate the radius from item group's size
			float radius = Math.Min(groupSizeDelta.x, groupSizeDelta.y)/3;
			
			//calculate start position
			Vector3 scaledItemsStart = radius*itemsStartPos;
			
			arangeChildrenInCircle(scaledItemsStart, rotationAxis);
			
		}, 1);
	}
	
	public static void placeInCenter(GameObject childInCenter) {
		// The flag is read when laying out and when collapsing, so it must be set before those
		// run.
		childInCenter.aEx_setUserValue(FLAG_IN_MENU_CENTER, true);
	}
	
	private void arangeChildrenInCircle(Vector3 startPos, Vector3 rotationAxis, float angle=-1) {
		
		Vector3 pos = startPos;
		float nChildren = base.transform.childCount;
		
		//check if their is any "child" in the center of the menu
		bool hasChildInCenter = checkIfHasAnyUiInCenter();
		
		//init angle variable if none was specified
		if (angle < 0f) {
			// Five children with one centre child give 360/4, so 90 degrees between ring children.
			angle = 360f / (hasChildInCenter ?  nChildren-1 : nChildren);
		}
		
		//target scale, start position and duration for tweening the arrangement of the elements
		Vector3 tweenTargetScale = (new Vector3(1, 1, 1));
		Vector3 tweenTargetPosition = (new Vector3(0, 0, 0));
		float tweenDuration = 1f;
		
		
		//loop through children and if they do not have the "isInMenuCenter" as user value set gameobject to scale 0 (zero) and position to 0,0,0 for tweening
		//Else place them in the center with their original scale
		for (int i=0; i<nChildren; i++) {
			
			GameObject childObj = base.transform.GetChild(i).gameObject;
			RectTransform childRect = childObj.aEx_GetOrAddComponent<RectTransform>();
			
			//if child is not supposed to be in the center of the menu
			if (!hasFlagInMenuCenter(childObj)) {
				
				//in edit mode set the position directly, otherwise tween scale and position
				if (SystemHelper.isExecutingScriptInEditMode(true)) {
					
					childObj.transform.localPosition = pos;
				} else {
					childRect.localPosition = tweenTargetPosition;
					// Uses the zero position vector as scale, so each ring child starts invisible
					// at the centre.
					childRect.localScale = tweenTargetPosition;
					
					// The delay uses the index among all children, so the child at index 3 starts
					// after 0.375 seconds.
					LeanTween.scale(childObj, tweenTargetScale, tweenDuration).setDelay(i*0.125f);
					LeanTween.moveLocal(childObj, pos, tweenDuration).setEase(LeanTweenType.easeOutBounce).setDelay(i*0.125f);
				}
				// pos advances only for ring children, so centre children leave no gap in the
				// circle.
				pos = Quaternion.AngleAxis(-angle, rotationAxis) * pos;
			}
			
			//children flagged for the center are placed in the center of the menu
			else {
				childRect.localPosition = new Vector3(0,0,0);
				childRect.localScale = new Vector3(1,1,1);
			}
		}
	}
	
	private static bool hasFlagInMenuCenter(GameObject child) {
		return child.aEx_getUserValue<bool>(FLAG_IN_MENU_CENTER);
	}
	
	private bool checkIfHasAnyUiInCenter() {
		
		for (int i=0; i<base.transform.childCount; i++) {
			if (hasFlagInMenuCenter( base.transform.GetChild(i).gameObject)) {
				return true;
			}
		}
		
		return false;
	}
	
	public void collapseChildren() {
		Vector3 targetScale = (new Vector3(0, 0, 0));
		Vector3 targetPos = (new Vector3(0, 0, 0));
		float tweenDuration = 1f;
		
		for (int i=0; i<base.transform.childCount; i++) {
			
			GameObject child = base.transform.GetChild(i).gameObject;
			
			// Centre children are not tweened and keep their place.
			if (!hasFlagInMenuCenter(child)) {
				LeanTween.scale(child, targetScale, tweenDuration).setDelay(i*0.125f);
				LeanTween.moveLocal(child, targetPos, tweenDuration).setEase(LeanTweenType.easeOutBounce).setDelay(i*0.125f);
			}
		}
	}
}
}
