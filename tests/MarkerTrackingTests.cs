// Marker tracking and odometry (BrisaLio) over the native stand-in (stubs/Plugins/Native), and the pose filters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaLio;
using BrisaLio.MarkerListeners;
using RenraVo.SimpleUi.Util;
using UcCamera;
using UnityEngine;
using Xunit;

public class MarkerTrackingTests : EngineTest
{
    [Fact]
    public void markerContent_floatsBeforeTheCamera_untilTheTrackerFindsItsMarker() {
        var jpg = Path.Combine(Directory.CreateDirectory(dataDir).FullName, "marker-" + Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(jpg, new Texture2D(32, 32).EncodeToJPG());
        UserHead.transform.position = new Vector3(5, 0, 0);
        var content = new GameObject("Content");
        int foundFirst = 0;
        var slide = new Slide(new SlideContainer()) { markerType = "TYPE_2D", markerWidth = 1, markerHeight = 1 };
        typeof(Slide).GetField("markerPathAbsolute", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(slide, new FileX(jpg)); // as the project loader sets it
        ARBackground.instance(true).enabled = true;
        WebCamSource.instance(true).enabled = true;
        var listener = content.AddComponent<MarkerEventListener>().setup(slide, () => foundFirst++);
        Engine.RunFrames(90); // the webcam starts a second after it is enabled
        // camera frames went through the tracker: no motion (the head is back at the origin), no marker found
        Assert.Equal(Vector3.zero, UserHead.transform.position);
        Assert.Equal(0, foundFirst);
        Assert.Equal(new Vector3(0, 0, 2), content.transform.position);

        // the tracker's pose of the found marker (median filter) places the content
        listener.getMarkerFoundCallback()(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0), 0.5f);
        Engine.RunFrames(1);
        Assert.Equal(1, foundFirst);
        Assert.Equal(new Vector3(1, 2, 3), content.transform.position);
        Assert.Equal(Vector3.one * 0.5f, content.transform.localScale);
    }

    class Last : MarkerListener
    {
        public Vector3 pos; public Quaternion rot; public float scale;
        public void onMarkerFound(Vector3 p, Quaternion r, float s) { pos = p; rot = r; scale = s; }
    }

    [Fact]
    public void poseFilters_medianOfPositionAndScale_andAveragedRotation() {
        var last = new Last();
        MedianMarkerListener.medianArraySize = 3;
        try {
            var median = new MedianMarkerListener(last);
            median.onMarkerFound(new Vector3(1, 10, 0), Quaternion.identity, 1f);
            median.onMarkerFound(new Vector3(100, 11, 0), Quaternion.identity, 9f);  // one outlier
            median.onMarkerFound(new Vector3(2, 12, 0), Quaternion.identity, 2f);
            Assert.Equal(new Vector3(2, 11, 0), last.pos); // per axis median of the last 3
            Assert.Equal(2f, last.scale);
            median.onMarkerFound(new Vector3(3, 13, 0), Quaternion.identity, 3f); // the first sample drops out
            Assert.Equal(new Vector3(3, 12, 0), last.pos);
        } finally { MedianMarkerListener.medianArraySize = 1; }

        // the average filter passes position and scale and moves half way towards each new rotation
        var avg = new AvgMarkerListener(last);
        avg.onMarkerFound(Vector3.one, Quaternion.identity, 1f);
        avg.onMarkerFound(Vector3.one, Quaternion.Euler(0, 80, 0), 1f);
        Assert.Equal(40f, last.rot.eulerAngles.y, 2);
        Assert.Equal(Vector3.one, last.pos);
    }
}
