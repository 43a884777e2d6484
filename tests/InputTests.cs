// Touch and mouse input (UcInput) through the Input stand-in: the gesture study screen, the gesture thresholds, the zoom bounds.
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi;
using UcCamera;
using UcInput;
using UcInput.TouchGestures.TestUi;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class InputTests : EngineTest
{

    static Touch finger(TouchPhase phase, float x, float y, float dx = 0, float dy = 0, int taps = 1) {
        return new Touch { phase = phase, position = new Vector2(x, y), deltaPosition = new Vector2(dx, dy), tapCount = taps };
    }

    [Fact]
    public void gestureStudy_twoFingerDragAndXYDrag_bringTheObjectOntoItsFirstTarget() {
        var go = new GameObject("Study");
        go.AddComponent<TouchGestureTestsStartUi>();
        go.AddComponent<SimpleUiScreen>();
        Engine.RunFrames(3);
        foreach (var button in new[] { "Next", "Weiter", "Weiter", "Start" }) { click(button); Engine.RunFrames(2); }
        Assert.True(shows("ObenLinksVorne"));
        var model = find("GestureTestModel");

        // gesture 1: two fingers up/down move the object forward/back (1 unit per 100 px)
        Input.simulateTouches(finger(TouchPhase.Moved, 500, 900, 0, -100), finger(TouchPhase.Moved, 600, 900, 0, -100));
        Engine.RunFrames(1);
        Input.simulateTouches();
        Assert.Equal(3f, model.transform.position.z, 3);

        // then a pointer drag on the screen plane, up and to the left onto the target (-1, 1, 3)
        var cam = Camera.main;
        Vector3 from = cam.WorldToScreenPoint(model.transform.position), to = cam.WorldToScreenPoint(new Vector3(-1, 1, 3));
        var e = new PointerEventData(EventSystem.current);
        Input.mousePosition = new Vector3(from.x, from.y);
        ExecuteEvents.Execute<IBeginDragHandler>(model, e, ExecuteEvents.beginDragHandler);
        for (int i = 1; i <= 4; i++) { // in steps of at most maxDragDelta pixels
            Input.mousePosition = Vector3.Lerp(new Vector3(from.x, from.y), new Vector3(to.x, to.y), i / 4f);
            ExecuteEvents.Execute<IDragHandler>(model, e, ExecuteEvents.dragHandler);
        }
        ExecuteEvents.Execute<IEndDragHandler>(model, e, ExecuteEvents.endDragHandler);
        Engine.RunFrames(2);
        Assert.True(shows("UntenRechtsHinten"));
        Assert.Equal(new Vector3(0, 0, 4), model.transform.position); // back on the start for the next task
    }

    [Fact]
    public void singleFinger_pressTimeAndMovementDecide_tapLongPressDoubleTapOrWipe() {
        var g = SingleFingerTouchGestures.instance(true);
        Engine.RunFrames(1);
        var seen = new List<string>();
        g.OnTab.AddListener(p => seen.Add("tap"));
        g.OnLongPress.AddListener(p => seen.Add("long"));
        g.OnDoubleTab.AddListener(p => seen.Add("double"));
        g.OnWipe.AddListener((a, b) => seen.Add("wipe"));
        g.OnWipeFromLeft.AddListener((a, b) => seen.Add("fromLeft"));
        g.OnWipeFromRight.AddListener((a, b) => seen.Add("fromRight"));
        void press(float seconds, float moveX, int taps) {
            Input.simulateTouches(finger(TouchPhase.Began, 300, 300));
            Engine.RunFrames((int)(seconds * 60));
            Input.simulateTouches(finger(TouchPhase.Ended, 300 + moveX, 300, taps: taps));
            Engine.RunFrames(2);
        }
        press(0.5f, 3, 1);   // short, moved under 5 px: a tap
        press(1.2f, 0, 1);   // held for a second or more: a long press
        press(0.1f, 0, 2);   // the second tap: a double tap
        press(0.2f, 20, 1);  // moved 20 px: a wipe, no tap
        Input.simulateTouches(finger(TouchPhase.Began, 100, 1000)); // a swipe right and a little down, ending nearer the screen corner
        Engine.RunFrames(12);
        Input.simulateTouches(finger(TouchPhase.Ended, 300, 900));
        Engine.RunFrames(2);
        Assert.Equal(new[] { "tap", "long", "double", "wipe", "fromLeft", "wipe", "fromLeft" }, seen);
    }

    [Fact]
    public void zoom_wheelAndPinch_changeTheFieldOfView_withinItsBounds() {
        var zoom = UserHead.mainCamera.AddComponent(Type.GetType("UcInput.ZoomableV3, GalroLia"));
        var cam = UserHead.mainCamera.GetComponent<Camera>();
        Engine.RunFrames(1);
        Input.mousePosition = new Vector3(540, 960);
        Input.simulateAxis("Mouse ScrollWheel", 0.5f); // wheel forward: zoom in by 0.5 x 40 degrees
        Engine.RunFrames(1);
        Assert.Equal(40f, cam.fieldOfView, 3);
        Input.simulateAxis("Mouse ScrollWheel", 5f);
        Engine.RunFrames(1);
        Assert.Equal(15f, cam.fieldOfView, 3);
        // two fingers pinched from 800 to 200 px apart: zoom out by 600 x 0.08 degrees, at most to 110
        Input.simulateTouches(finger(TouchPhase.Moved, 400, 960, -500, 0), finger(TouchPhase.Moved, 600, 960, 500, 0));
        Engine.RunFrames(1);
        Assert.Equal(63f, cam.fieldOfView, 3);
        Input.simulateTouches(finger(TouchPhase.Moved, 400, 960, -500, 0), finger(TouchPhase.Moved, 600, 960, 500, 0));
        Engine.RunFrames(1);
        Assert.Equal(110f, cam.fieldOfView, 3);
    }
}
