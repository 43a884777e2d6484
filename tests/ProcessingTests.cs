// Photo processing behind the screens: slicing a 360 photo into tiles, its thumbnail, the size estimate, photos matched to waypoints by time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GalroLia;
using GalroLia.Algorithms;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UnityEngine;
using Xunit;
using ZentaFen;

public class ProcessingTests : EngineTest
{
    [Fact]
    public void processing_slicesAWaypointsPhotoIntoTiles_andMakesItsThumbnail() {
        Thread.Sleep(1000 - DateTime.Now.Millisecond + 20);
        var jpg = Path.Combine(Directory.CreateDirectory(dataDir).FullName, Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(jpg, new Texture2D(80, 60).EncodeToJPG());
        TourManager.newProject(new FileX(jpg), out var project, out var sc, "Ground floor");
        var sheet = sc.getFloorplanSlides().First();
        var wp = AlgoFloorplanManager.createNewSlideObj(sheet, sc);
        wp.setPositionOnFp(new Float4(0.5f, 0.5f, 0, 0), sheet);
        wp.saveToJpg(new Texture2D(4096, 2048).EncodeToJPG(), project.getProjectFolder(true)); // a 360 photo as the camera gives it

        var queue = new TaskQueueV3<bool>(1);
        HoloUploadLogicV2.createAllProcessingTasks(sc, sc.collectAllLoadedSlidesRecursively().ToList(), queue);
        var until = DateTime.Now.AddSeconds(15); // the slicing runs on worker threads, in real time
        while (!queue.allTasksCompleted() && DateTime.Now < until) { Engine.RunFrames(1); Thread.Sleep(10); }
        Assert.True(queue.allTasksCompleted());

        // tiles of at most 2048 px: the 4096 x 2048 photo gives a 2 x 1 pack and the 1 x 1 pack
        var packs = wp.markerV3.slices;
        Assert.Equal(new[] { "2x1:2", "1x1:1" }, packs.Select(p => p.dimX + "x" + p.dimY + ":" + p.localSources.Count));
        Assert.All(packs.SelectMany(p => p.localSources), f => Assert.Equal(2048, IO.loadTextureFromFile(f).width));
        Assert.EndsWith("_2_1-0.jpg", packs[0].localSources[1].path);
        Assert.Equal(2, wp.markerV3.originalImage.maxDimX);
        Assert.Equal(512, IO.loadTextureFromFile(wp.localThumbnail).width);
        Assert.True(wp.hasAllSlicesCreated());
    }

    [Fact]
    public void sizeEstimate_countsTheActiveAndTheSmallestPackOfEachPhoto() {
        var sc = new SlideContainer();
        var wp = new Slide(sc);
        wp.setDefault360SlideAttributes();
        sc.addSlide(wp);
        wp.markerV3 = new MarkerV3 { slices = new List<SlicePack> {
            new SlicePack { dimX = 4, dimY = 2, sources = Enumerable.Range(0, 8).Select(i => "https://files.example/s4_" + i + ".jpg").ToList() },
            new SlicePack { dimX = 2, dimY = 1, sources = new List<string> { "https://files.example/s2_0.jpg", "https://files.example/s2_1.jpg" } },
            new SlicePack { dimX = 1, dimY = 1, sources = new List<string> { "https://files.example/s1.jpg" } } } };
        Assert.Equal((8 + 1) * 500000L, sc.estimateProjectSizeInBytes());
    }

    [Fact]
    public void matching_assignsEachPhotoToTheNearestClick_withinTwoMinutes() {
        var sc = new SlideContainer();
        var t0 = new DateTime(2026, 5, 4, 9, 0, 0, DateTimeKind.Utc);
        var clicks = Enumerable.Range(0, 3).Select(i => { var s = new Slide(sc); s.setDefault360SlideAttributes(); s.setTimeStamp(t0.AddMinutes(5 * i)); return s; }).ToList();
        var photos = new List<KeyValuePair<int, DateTime>> {
            new KeyValuePair<int, DateTime>(0, t0.AddSeconds(30)),
            new KeyValuePair<int, DateTime>(1, t0.AddMinutes(5).AddSeconds(-110)),
            new KeyValuePair<int, DateTime>(2, t0.AddMinutes(7).AddSeconds(30)), // 2.5 min from any click
        };
        var result = JobwalkTourMatcher.assignPhotosToClicksByTimestamp(photos, clicks.ToList());
        Assert.Equal(new[] { 0 }, result[clicks[0]]);
        Assert.Equal(new[] { 1 }, result[clicks[1]]);
        Assert.False(result.ContainsKey(clicks[2]));
        Assert.Equal(2, result.Values.Sum(v => v.Count));

        // a camera clock 1 h behind: shifted so that the newest photo meets the newest click
        var late = photos.Select(p => new KeyValuePair<int, DateTime>(p.Key, p.Value.AddHours(-1).AddMinutes(2.5))).ToList();
        JobwalkTourMatcher.snycPhotoTimestampsByNewestClickTimestamp(ref late, clicks.ToList());
        Assert.Equal(clicks[2].getTimeStampUtc(), late.Last().Value);
    }

    [Fact]
    public void cubeMap_ofADownloadedPhoto_isBuiltFromItsSixFaces() {
        var sc = new SlideContainer();
        var wp = new Slide(sc);
        wp.setDefault360SlideAttributes();
        sc.addSlide(wp);
        var face = new Texture2D(64, 64).EncodeToJPG();
        SlicePack pack(string res) { return new SlicePack { dimX = 6, dimY = 1, sources = Enumerable.Range(0, 6).Select(i => "https://files.example/cube_" + res + "_" + i + ".jpg").ToList() }; }
        wp.markerV3 = new MarkerV3 { type = "TYPE_SLICED_CUBE", name = "cube1", slices = new List<SlicePack> { pack("hd"), pack("low") } };
        var folder = new FileX(Path.Combine(dataDir, "cube-" + Guid.NewGuid().ToString("N")), true).createDirIfNeeded();
        var sliceFolder = wp.markerV3.getDownloadFolderForSlices(folder).createDirIfNeeded();
        for (int i = 0; i < 6; i++) File.WriteAllBytes(wp.markerV3.slices[0].getSliceHashedFileName(i, sliceFolder).path, face); // downloaded before

        var go = CaldaDor.Photosphere.PhotosphereFactory.newPhotosphere(wp, new HoloConfig(new UcModelLoader.ModelLoader(), new TaskQueueV3<bool>(1)) { show = true }, folder, e => throw e);
        var hd = go.transform.Find(CaldaDor.Photosphere.PhotosphereFactory.HDSliceWrapperGOName);
        Assert.Equal(6, hd.childCount);
        Assert.Equal(new[] { "CubeSlide 0", "CubeSlide 5" }, new[] { hd.GetChild(0).name, hd.GetChild(5).name });
        Assert.NotEqual(hd.GetChild(0).rotation, hd.GetChild(1).rotation); // each face turned to its side
    }
}
