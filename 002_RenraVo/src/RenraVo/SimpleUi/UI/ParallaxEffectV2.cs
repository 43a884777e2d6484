/*
 * Shifts this object's local y each frame according to where its parent sits vertically within the
 * canvas, for a parallax look; the canvas height is read from the enclosing Canvas's sizeDelta
 * when enabled. While the parent is outside that range nothing moves, so the object keeps its last
 * offset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI {
public class ParallaxEffectV2 : MonoBehaviour {
	public float effect=16;
	public float lerpSpeed=7f;
	
	//used for bouncy lerp
	public bool bouncyLerp;
	private RectTransform rt;
	private RectTransform rtP;
	private float velocityHelper;
	
	//canvas stuff
	private Canvas canvas;
	private RectTransform canvasRectTransform;
	private float canvasHeight;
	private float canvasWidth;
	
	/****
	 * functions
	 ****/
	public void OnEnable() {
		//own RectTransform
		rt = base.GetComponent<RectTransform>(); 
		//RectTransform of parent
		rtP = rt.parent as RectTransform;
		
		// The canvas size is cached only here, so a canvas resized while this stays enabled keeps
		// the old height; with no Canvas among the parents the next line throws.
		canvas = base.GetComponentInParent<Canvas>(); 
		canvasRectTransform = canvas.GetComponent<RectTransform>();
		
		Vector2 size = canvasRectTransform.sizeDelta;
		
		canvasHeight = size.y;
		canvasWidth = size.x;
	}
	
	private Vector3 toWorldPoint(Vector2 screenPoint) {
		Vector3 point;
	    RectTransformUtility.ScreenPointToWorldPointInRectangle(
	        canvasRectTransform,
	        screenPoint,
	        canvas.worldCamera,
	        out point);
	    return point;
	}
	
	public void Update() {
		//the parent's height has been found to be the easiest / best way of getting the current visible area. should always work
		float parentHeight = rtP.rect.height * rtP.lossyScale.y;
		
		//parent's y position, ranges from 0 (all the way down) to Screen.height (all the way up). ignoring the scaling of the canvas, hence no canvas reference needed
		float parentY = rtP.position.y;
		
		//maximal parent y allows this object to be rendered. for smooth change parent's height is added
		float parentRenderTop = parentY+(parentHeight/2);
		
		//canvas height in the same units as the parent's position and height
		float canvasScaledHeight = canvasHeight * canvasRectTransform.lossyScale.y;
		
		//check if rtP is within the visible region, i.e. abs position is between [-rtP.height/2 .. canvasScaledHeight + rtP.height/2]
		if (0<=parentRenderTop && parentY <= canvasScaledHeight+(parentHeight/2)) {
			
			//rtP's relative position. [0..canvasScaledHeight+rtPheight] -> [0..1].
			float relTop = parentRenderTop / (canvasScaledHeight+(parentHeight));
			
			//invert it so that "negative" y scrolling is taken into account
			relTop = 1-relTop;
			
			//own height (actual / visible) for calculations
			float ownHeight = rt.rect.height * rt.lossyScale.y;
			
			// how far can this rt shift until its border leaves the parent's aabb. percentScroll is in [-height/2 .. height/2]
			float percentScroll = (ownHeight-parentHeight)/2;
			
			//parent height divided by own height. if parent height is way bigger the full parallax should not be executed
			float ratio = parentHeight/ownHeight;
			// Example with the default effect 16: parent 200 and own 800 give ratio 0.25 and
			// direction 4, capped to 1, so any ratio above 1/16 yields the full shift.
			float direction = effect * ratio;
			if (direction>1f) direction = 1f;
			
			//apply the ratio to the scroll
			percentScroll *= direction;
			
			
			//set lerp
			Vector3 tf = rt.localPosition;
			//2*radius*relTop is in [0 .. 2*radius] and  -radius shifts the inverval down by the radius again
			float destinationY = 2*percentScroll*relTop-percentScroll;
			
			// lerpFloatTo gets velocityHelper by ref, so its value carries over between frames;
			// both branches scale the step by Time.deltaTime*lerpSpeed.
			if (bouncyLerp) {
				tf.y = Lerp.lerpFloatTo(tf.y, destinationY, ref velocityHelper, Time.deltaTime*lerpSpeed);
			} else {
				tf.y = Mathf.Lerp(tf.y, destinationY, Time.deltaTime*lerpSpeed);
			}
			// Only y is changed; x and z are written back as read.
			rt.localPosition = tf;
		}
	}
}
}
