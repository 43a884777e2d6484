/*
 * Each frame while its parent is on screen, shifts this object's local y against the parent's
 * screen position for a parallax look, easing toward the target with Lerp.lerpFloatTo or
 * Mathf.Lerp.
 */
#pragma warning disable 0618 //obsoleteness warnings

using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI {
[System.Obsolete("use ParallaxEffectV2 instead!", true)] internal class ParallaxEffect : MonoBehaviour {
	public float effect=9;
	public float lerpSpeed=7f;
	
	//used for bouncy lerp
	public bool bouncyLerp;
	private RectTransform rt;
	private RectTransform rtP;
	private float velocityHelper;
	
	
	/****
	 * functions
	 ****/
	public void OnEnable() {
		rt = base.GetComponent<RectTransform>(); //own RectTransform
		rtP = rt.parent as RectTransform; //RectTransform of parent
	}
	
	public void Update() {
		//the parent's height has been found to be the easiest / best way of getting the current visible area. should always work
		float parentHeight = rtP.rect.height * rtP.lossyScale.y;
		
		//parent's y position, ranges from 0 (all the way down) to Screen.height (all the way up). ignoring the scaling of the canvas, hence no canvas reference needed
		float parentY = rtP.position.y;
		
		//maximal parent y allows this object to be rendered. for smooth change parent's height is added
		float parentRenderTop = parentY+(parentHeight/2);
		
		//check if in range
		if (0<=parentRenderTop && parentY <= Screen.height+(parentHeight/2)) {
			
			
			// Maps the parent's top from 0..Screen.height+parentHeight to 0..1: with Screen.height
			// 1000, parentHeight 200 and parentY 500, the top is 600 and relTop 0.5, which gives
			// destinationY 0.
			float relTop = parentRenderTop / (Screen.height+(parentHeight));
			
			//invert it so that "negative" y scrolling is taken into account
			relTop = 1-relTop;
			
			//own height (actual / visible) for calculations
			float ownHeight = rt.rect.height * rt.lossyScale.y;
			// Half the amount by which this object is taller than its parent: 800 in a 200 parent
			// gives 300.
			float percentScroll = (ownHeight-parentHeight)/2;
			
			//parent height divided by own height. if parent height is way bigger the full parallax can not be executed
			float ratio = parentHeight/ownHeight;
			float direction = effect * ratio;
			if (direction>1f) direction = 1f;
			
			//apply the ratio to the scroll
			percentScroll *= direction;
			
			//set lerp
			Vector3 tf = rt.localPosition;
			// Spans -percentScroll at relTop 0 to +percentScroll at relTop 1.
			float destinationY = 2*percentScroll*relTop-percentScroll;
			
			if (bouncyLerp) {
				// velocityHelper is kept across frames by ref.
				tf.y = Lerp.lerpFloatTo(tf.y, destinationY, ref velocityHelper, Time.deltaTime*lerpSpeed);
			} else {
				tf.y = Mathf.Lerp(tf.y, destinationY, Time.deltaTime*lerpSpeed);
			}
			rt.localPosition = tf;
		}
	}
}
}
