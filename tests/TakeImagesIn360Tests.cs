// The 360 capture prototype (TakeImagesIn360Start): camera frames placed as planes around the viewer.
using System.IO;
using System.Linq;
using UcCamera.TakeImagesIn360;
using UnityEngine;
using Xunit;

public class TakeImagesIn360Tests : EngineTest
{
    [Fact]
    public void takeImage_placesTheCameraFrameAsAPlane_withItsModelZipAndPhoto_andUndoRemovesIt() {
        // the textured plane model the app ships in its StreamingAssets
        var shapes = Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "3dModels", "TexturedShapes")).FullName;
        File.WriteAllText(Path.Combine(shapes, "model.obj"), "v 0 0 0\nv 1 0 0\nv 1 1 0\nf 1 2 3\n");
        File.WriteAllText(Path.Combine(shapes, "modelmaterial.mtl"), "newmtl image\nmap_Kd t_0.jpg\n");
        new GameObject("Start").AddComponent<TakeImagesIn360Start>();
        Engine.RunFrames(90); // the webcam starts a second after it is enabled

        click("btnTakeImage");
        Engine.RunFrames(2);
        var plane = find("FakeSlide1").transform.GetChild(0);
        Assert.Equal("Copy", plane.name);
        Assert.Equal(0.8f, plane.GetComponent<MeshRenderer>().material.color.a, 3);
        Assert.Equal(find("ARBackground").transform.position, plane.position);
        var slideFolder = Directory.GetDirectories(Application.persistentDataPath, "s0", SearchOption.AllDirectories).Single(d => d.Contains("FakePr_TakeImagIn360"));
        var zip = Directory.GetFiles(slideFolder, "2d_*").Single(f => !f.EndsWith(".jpg"));
        Assert.True(File.Exists(zip + ".jpg"));
        using (var z = Ionic.Zip.ZipFile.Read(zip))
            Assert.Equal(new[] { "model.obj", "modelmaterial.mtl", "t_0.jpg" }, z.Entries.Select(e => Path.GetFileName(e.FileName)).OrderBy(n => n));

        click("btnUndo");
        Engine.RunFrames(2);
        Assert.Equal(0, find("FakeSlide1").transform.childCount);
    }
}
