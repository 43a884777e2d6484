/*
 * Classifies the gesture of a single touch and reports it through UnityEvents that carry screen
 * positions. Update passes the first touch to detectSingleFingerTouchGestures only while exactly
 * one finger is down. A began phase stores the start position and time, and moves report drags. An
 * ended or canceled phase reports the drag end and then picks at most one kind: wipe, tap, long
 * press or double tap. A wipe also fires a directional event, chosen from the sign of the change
 * along the dominant axis of the swipe. OnEnable creates any event the
 * inspector left unset.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UcInput
{
	/// <summary>
	/// Registers detected single finger touch gestures like tap, double tap, long press, wipe and drag
	/// </summary>
	public class SingleFingerTouchGestures : MonoBehaviour
	{
		public UnityEventVec2 OnTab;
		public UnityEventVec2 OnDoubleTab;
		public UnityEventVec2 OnLongPress;

		public UnityEventVec2Vec2 OnWipe;
		public UnityEventVec2Vec2 OnWipeFromLeft;
		public UnityEventVec2Vec2 OnWipeFromRight;
		public UnityEventVec2Vec2 OnWipeFromTop;
		public UnityEventVec2Vec2 OnWipeFromBottom;

		public UnityEventVec2 OnDragStart;
		public UnityEventVec2 OnDrag;
		public UnityEventVec2 OnDragEnd;

		[Tooltip( "Minimal length to be classified as wipe gesture" )]
		public float minWipeLength = 5f;

		[Tooltip( "Minimal touch duration in seconds to be classified as long press" )]
		public float minLongPressDuration = 1.0f;
		
		Vector2 touchBeginPos;
		Vector2 touchEndPos;
		/// <summary>
		/// Length of the swipe from the start point to the end point.
		/// </summary>
		float touchDelta;
		float touchBeginTime;


		public static SingleFingerTouchGestures instance( bool createIfNull )
		{
			return Singleton.instance< SingleFingerTouchGestures >( createIfNull );
		}


		void OnEnable()
		{
			if( OnTab == null )
			{
				OnTab = new UnityEventVec2();
			}

			if( OnDoubleTab == null )
			{
				OnDoubleTab = new UnityEventVec2();
			}

			if( OnLongPress == null )
			{
				OnLongPress = new UnityEventVec2();
			}

			//wiping
			if( OnWipe == null )
			{
				OnWipe = new UnityEventVec2Vec2();
			}

			if( OnWipeFromLeft == null )
			{
				OnWipeFromLeft = new UnityEventVec2Vec2();
			}

			if( OnWipeFromRight == null )
			{
				OnWipeFromRight = new UnityEventVec2Vec2();
			}

			if( OnWipeFromTop == null )
			{
				OnWipeFromTop = new UnityEventVec2Vec2();
			}

			if( OnWipeFromBottom == null )
			{
				OnWipeFromBottom = new UnityEventVec2Vec2();
			}

			//draging
			if( OnDragStart == null )
			{
				OnDragStart = new UnityEventVec2();
			}

			if( OnDrag == null )
			{
				OnDrag = new UnityEventVec2();
			}

			if( OnDragEnd == null )
			{
				OnDragEnd = new UnityEventVec2();
			}
		}


		// Update is called once per frame
		void Update()
		{
			// Frames with zero or several fingers are ignored entirely, including their end
			// phases.
			if( Input.touchCount == 1 )
			{
				detectSingleFingerTouchGestures( Input.GetTouch( 0 ) );
			}
		}


		public void detectSingleFingerTouchGestures( Touch t )
		{
			if( t.phase == TouchPhase.Began )
			{
				touchBeginPos = t.position;
				// The start is read from Time.time, so press duration is measured in scaled game
				// time.
				touchBeginTime = Time.time;
				if( OnDragStart != null )
					OnDragStart.Invoke( t.position );
			}

			else if( t.phase == TouchPhase.Moved )
			{
				if( OnDrag != null )
					OnDrag.Invoke( t.position );
			}

			else if( t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled )
			{
				touchEndPos = t.position;
				// Example: start (100,100) and end (300,100) lie 200 apart, which counts as a
				// wipe. A move such as (0,100) to (100,0) is about 141 long and is a wipe too.
				touchDelta = (touchEndPos - touchBeginPos).magnitude;

				if( OnDragEnd != null )
					OnDragEnd.Invoke( t.position );

				// The wipe test comes first, so any release that passes it never reports a tap,
				// long press or double tap.
				if( Mathf.Abs( touchDelta ) > minWipeLength ) //wipe
				{
					if( OnWipe != null )
						OnWipe.Invoke( touchBeginPos, touchEndPos );

					// A positive change along the dominant axis means the finger moved right or up;
					// that axis then picks left or bottom. In the example above that is left,
					// since x changed by 200 and y by 0.
					Vector2 move = touchEndPos - touchBeginPos;
					bool horizontal = Mathf.Abs( move.x ) > Mathf.Abs( move.y );
					if( (horizontal ? move.x : move.y) > 0 ) //moved right or up
					{
						if( horizontal )
						{
							if( OnWipeFromLeft != null )
								OnWipeFromLeft.Invoke( touchBeginPos, touchEndPos );
						}
						else
						{
							if( OnWipeFromBottom != null )
								OnWipeFromBottom.Invoke( touchBeginPos, touchEndPos );
						}
					}
					else //moved left or down
					{
						if( horizontal )
						{
							if( OnWipeFromRight != null )
								OnWipeFromRight.Invoke( touchBeginPos, touchEndPos );
						}
						else
						{
							if( OnWipeFromTop != null )
								OnWipeFromTop.Invoke( touchBeginPos, touchEndPos );
						}
					}
				}
				else if( t.tapCount == 1 )
				{
					// With the default of 1.0, a 0.4 s touch is a tap and a 1.2 s touch is a long
					// press.
					if( (Time.time - touchBeginTime) < minLongPressDuration ) //tab
					{
						if( OnTab != null )
							OnTab.Invoke( t.position );
					}
					else
					{
						if( OnLongPress != null )
							OnLongPress.Invoke( t.position );
					}
				}
				else if( t.tapCount == 2 )
				{
					if( OnDoubleTab != null )
						OnDoubleTab.Invoke( t.position );
				}
			}
		}
	}
}
