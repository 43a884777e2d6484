// Photospheres and cube maps of a scene (PhotosphereFactory, CubeMapFactory, OctahedronSphereCreator) and coordinate maths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaldaDor.Photosphere;
using RenraVo.SimpleUi.Util;
using UcCamera;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UnityEngine;
using Xunit;

public class PhotosphereMathsTests : EngineTest
{
    static FileX newFolder() { return new FileX(Directory.CreateDirectory(Path.Combine(dataDir, "sphere-" + Guid.NewGuid().ToString("N"))).FullName); }

    static void writeJpg(FileX file, Color color) {
        var tex = new Texture2D(8, 8);
        tex.SetPixels(Enumerable.Repeat(color, 64).ToArray());
        Directory.CreateDirectory(Path.GetDirectoryName(file.path));
        File.WriteAllBytes(file.path, tex.EncodeToJPG());
    }

    [Fact]
    public void slicedCubeScene_withItsHdSlicesOnTheDevice_showsSixFacesInCubeMapOrder() {
        var folder = newFolder();
        var pack = new Func<string, SlicePack>(res => new SlicePack { dimX = 6, dimY = 1, sources = Enumerable.Range(0, 6).Select(i => "https://app.sitetours.example/slices/" + res + i + ".jpg").ToList() });
        var marker = new MarkerV3 { name = "cube1", type = MarkerV3.TYPE_SLICED_CUBE, slices = new List<SlicePack> { pack("hd"), pack("low") } };
        var slices = marker.getDownloadFolderForSlices(folder);
        for (int i = 0; i < 6; i++) writeJpg(marker.slices[0].getSliceHashedFileName(i, slices), new Color(i / 5f, 0, 0));

        var config = new HoloConfig(null, null) { show = true };
        var sphere = PhotosphereFactory.newPhotosphere(new Slide(new SlideContainer()) { slideName = "Lobby", markerV3 = marker }, config, folder, e => throw e);
        var faces = sphere.transform.Find(PhotosphereFactory.HDSliceWrapperGOName);
        Assert.Equal(6, faces.childCount);
        // slice order +x, -x, +y, -y, +z, -z as seen from the viewer inside the (x-mirrored) cube of size 200
        var directions = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
        for (int i = 0; i < 6; i++) {
            var face = faces.Find("CubeSlide " + i);
            Assert.Equal((directions[i] * 100).ToString(), face.position.ToString());
            Assert.Equal(8, face.GetComponent<MeshRenderer>().material.GetTexture("_MainTex").width);
        }
    }

    [Fact]
    public void local360PhotoScene_becomesASphereMesh_ofRadiusOneScaledTo200() {
        var folder = newFolder();
        writeJpg(folder.getChild("photo360.jpg", false), Color.gray);
        var sphere = PhotosphereFactory.newPhotosphere(new Slide(new SlideContainer()) { slideName = "Roof", marker = "photo360.jpg" }, new HoloConfig(null, null) { show = true }, folder, e => throw e);
        Assert.Equal(new Vector3(-200, 200, 200), sphere.transform.localScale);
        var mesh = sphere.GetComponentInChildren<MeshFilter>().sharedMesh;
        Assert.True(mesh.vertices.Length > 100);
        Assert.All(mesh.vertices, v => Assert.Equal(1f, v.magnitude, 3));
    }

    [Fact]
    public void coordinateMaths_webAndUnityAxes_andCameraFieldOfView() {
        var web = CoordSysConvMath.fromUnityToWebPos(new Vector3(1, 2, 3));
        Assert.Equal((3f, 2f, 1f), (web.x, web.y, web.z));
        Assert.Equal(new Vector3(1, 2, 3), CoordSysConvMath.fromWebToUnityPos(web));
        // a web yaw of +90 degrees (radians, counter-clockwise) is a Unity yaw of -90 degrees
        var q = CoordSysConvMath.fromWebToUnityQuat2(new Float4(0, Mathf.PI / 2, 0, 0));
        Assert.Equal(Vector3.left.ToString(), (q * Vector3.forward).ToString());

        float f = CamIntrinsicsCalculator.calcFocalLengthInPixel(60, 1920);
        Assert.Equal(1662.77f, f, 1);
        Assert.Equal(60f, CamIntrinsicsCalculator.calculateFOVInDegree(f, 1920), 3);
        Assert.Equal(90f, CamIntrinsicsCalculator.calcVerticalFieldOfViewForVirtualCam(90, 1000, 1000), 3);
    }
}
