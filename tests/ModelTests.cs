// 3D models and point clouds (UcModelLoader): an .obj through ModelLoader and AssimpImporter, a LAS file through LasParserV2.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UcModelLoader;
using UcModelLoader.LasLoader;
using UnityEngine;
using Xunit;

public class ModelTests : EngineTest
{
    [Fact]
    public void objCube_loadsAsTrianglesWithOutwardNormals_andReportsProgressTo100() {
        var obj = Path.Combine(Directory.CreateDirectory(Path.Combine(dataDir, "model-" + Guid.NewGuid().ToString("N"))).FullName, "cube.obj");
        File.WriteAllText(obj, "# unit cube, six quads\n" +
            "v -1 -1 -1\nv 1 -1 -1\nv 1 1 -1\nv -1 1 -1\nv -1 -1 1\nv 1 -1 1\nv 1 1 1\nv -1 1 1\n" +
            "f 1 4 3 2\nf 5 6 7 8\nf 1 2 6 5\nf 4 8 7 3\nf 1 5 8 4\nf 2 3 7 6\n");
        GameObject model = null;
        var progress = new List<int>();
        Assert.True(new ModelLoader().load(new FileX(obj), go => model = go, p => progress.Add(p)));
        Assert.True(Engine.RunUntil(() => model != null && progress.LastOrDefault() == 100, 10));

        var mesh = model.GetComponentsInChildren<MeshFilter>().Single().sharedMesh;
        Assert.Equal(36, mesh.triangles.Length); // 6 quads, 2 triangles each
        Assert.Equal(mesh.vertices.Length, mesh.normals.Length);
        for (int i = 0; i < mesh.vertices.Length; i++) {
            Assert.Equal(1f, mesh.normals[i].magnitude, 3);
            Assert.True(Vector3.Dot(mesh.normals[i], mesh.vertices[i]) > 0, "normal points into the cube at " + mesh.vertices[i]);
        }
        Assert.Equal(0, progress.First());
    }

    [Fact]
    public void lasFile_headerScaleAndOffset_placeThePointsItShows() {
        // LAS 1.2, point format 0 (20 bytes a point) or 2 (26, with 16-bit RGB, and 2 extra bytes), n points: x = i - 10000, y = 2 i, z = -i in 1/100 units, offset (1000, 0, 5)
        byte[] las = null;
        GameObject cloud(int n, byte format) {
            const int offset = 227;
            int size = format == 0 ? 20 : 28;
            las = new byte[offset + n * size];
            void put(int pos, byte[] v) { Array.Copy(v, 0, las, pos, v.Length); }
            put(0, System.Text.Encoding.ASCII.GetBytes("LASF"));
            las[24] = 1; las[25] = 2;
            put(94, BitConverter.GetBytes((ushort)offset));
            put(96, BitConverter.GetBytes((uint)offset));
            las[104] = format;
            put(105, BitConverter.GetBytes((ushort)size));
            put(107, BitConverter.GetBytes((uint)n));
            double[] scaleAndOffset = { 0.01, 0.01, 0.01, 1000, 0, 5 };
            for (int i = 0; i < 6; i++) put(131 + 8 * i, BitConverter.GetBytes(scaleAndOffset[i]));
            for (int i = 0; i < n; i++) {
                put(offset + size * i, BitConverter.GetBytes(i - 10000));
                put(offset + size * i + 4, BitConverter.GetBytes(2 * i));
                put(offset + size * i + 8, BitConverter.GetBytes(-i));
                if (format == 2) put(offset + size * i + 20, BitConverter.GetBytes(0x0000FFFFu)); // red 65535, green 0, blue 0
            }
            var path = Path.Combine(Directory.CreateDirectory(dataDir).FullName, "cloud-" + Guid.NewGuid().ToString("N") + ".las");
            File.WriteAllBytes(path, las);
            var go = new GameObject("Cloud");
            go.SetActive(false);
            go.AddComponent<LasParserV2>().lasFilePath = path;
            go.SetActive(true);
            Engine.RunFrames(1);
            return go;
        }

        var small = cloud(100, 2); // fewer points than the window of 15000 to 19999: all are shown, in their colour
        Assert.Equal(100, small.transform.childCount);
        Assert.Equal(Color.red, small.transform.GetChild(99).GetComponent<MeshRenderer>().material.GetColor("_EmissionColor"));
        var coloured = las;
        var go = cloud(20000, 0);
        Assert.Equal(5000, go.transform.childCount); // points 15000 to 19999
        Assert.Equal(new Vector3(1050, 300, -145), go.transform.GetChild(0).position);
        Assert.Equal(new Vector3(1099.99f, 399.98f, -194.99f).ToString(), go.transform.GetChild(4999).position.ToString());

        // the same file through LASContainer's reader: header, then one batch of records
        var file = Activator.CreateInstance(Type.GetType("UcModelLoader.LasLoader.LASContainer+LASFile, GalroLia"), las);
        var whole = file.GetType().GetMethod("getUnpacker").Invoke(file, null); // before any batch: the file's records
        Assert.Equal(new[] { -9997, 6, -3 }, (int[])((Dictionary<string, object>)whole.GetType().GetMethod("getPointData").Invoke(whole, new object[] { 3 }))["position"]);
        file.GetType().GetMethod("open").Invoke(file, null);
        file.GetType().GetMethod("readData").Invoke(file, new object[] { 10, 0, 1 });
        var decoder = file.GetType().GetMethod("getUnpacker").Invoke(file, null);
        var point = (Dictionary<string, object>)decoder.GetType().GetMethod("getPointData").Invoke(decoder, new object[] { 3 });
        Assert.Equal(new[] { -9997, 6, -3 }, (int[])point["position"]);
        Assert.Equal(new[] { 0.01, 0.01, 0.01 }, ((double[])decoder.GetType().GetField("scale").GetValue(decoder)).Take(3));
        // format 2's colour follows the point source id, scaled from 16 bits
        file = Activator.CreateInstance(file.GetType(), coloured);
        decoder = file.GetType().GetMethod("getUnpacker").Invoke(file, null);
        var rgb = (uint[])((Dictionary<string, object>)decoder.GetType().GetMethod("getPointData").Invoke(decoder, new object[] { 99 }))["color"];
        Assert.Equal(Color.red, decoder.GetType().GetMethod("getPointColor").Invoke(decoder, new object[] { new Dictionary<string, uint[]> { { "color", rgb } } }));
    }
}
