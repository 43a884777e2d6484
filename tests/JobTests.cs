// One test per job of the SimpleUi library, each through the classes the program itself uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JalmeRia;
using Lib.SimpleJSON;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using SimpleUi.Example.UiTest;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class JobTests : EngineTest
{
    [Fact]
    public void sampleApp_switchesToScreen2_andBack() {
        new GameObject("App").AddComponent<ExampleUiApp>();
        Engine.RunFrames(3);
        var host = SimpleUiScreen.getOrAddScreen("MainScreen");
        Assert.Equal("Screen 1 - abc", textOf("captionText"));
        click("confirmButton");
        Engine.RunFrames(2);
        Assert.IsType<ExampleUiApp_Screen2>(host.getCurrentScreenAndUi().first);
        click("confirmButton");
        Engine.RunFrames(2);
        Assert.IsType<ExampleUiApp_Screen1>(host.getCurrentScreenAndUi().first);
        Assert.Equal("Button OK was clicked", textOf("captionText"));
        Assert.False(host.hasPreviousScreen());
    }

    [Fact]
    public void errorDialog_showsTexts_andConfirmCallsBackAndCloses() {
        int confirmed = 0;
        DialogBoxOverlayV2.showError("Local changes", "Share them?", "Share online version", () => confirmed++);
        Engine.RunFrames(4);
        Assert.Equal("Local changes", textOf("DialogTitle"));
        Assert.Equal("Share them?", textOf("DialogText"));
        Assert.Equal("Share online version", textOf("CallToActionText"));
        click("ConfirmButton");
        Engine.RunFrames(2);
        Assert.Equal(1, confirmed);
        Assert.Null(find("DialogTitle"));
    }

    class Item : CrudListItem
    {
        public readonly string title;
        public Item(string title) { this.title = title; }
        public string getTitle() { return title; }
        public string getSubtext() { return null; }
        public string getIconPath() { return null; }
    }

    class Controller : CrudListEvents<Pair<Item, bool>>
    {
        public readonly List<string> calls = new List<string>();
        public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<Item, bool>> l) { calls.Add("add"); return true; }
        public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<Item, bool>> l, IEnumerable<Pair<Item, bool>> items) {
            var list = items.ToList();
            calls.Add("remove " + string.Join(",", list.Select(p => p.first.title)));
            foreach (var p in list) l.Remove(p);
            l.refreshList();
            return true;
        }
        public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<Item, bool>> items) { calls.Add("selected " + items.Count()); return true; }
        public bool onItemToggleRequest(SimpleUiScreen ui, Pair<Item, bool> item, bool on) { calls.Add("toggle " + item.first.title + " " + on); return true; }
        public bool onSingleItemClicked(SimpleUiScreen ui, Pair<Item, bool> item) { calls.Add("click " + item.first.title); return false; }
        public bool onSearchFilterRequest(Pair<Item, bool> e, string s) { return s == null || e.first.title.Contains(s); }
    }

    [Fact]
    public void crudList_showsItems_clickSelects_deleteAsksController() {
        var items = new FilterableList<Pair<Item, bool>>(new[] { "apple", "pear" }.Select(t => new Pair<Item, bool>(new Item(t), false)).ToList());
        var c = new Controller();
        SimpleUiScreen.getOrAddScreen("Lists").show("Fruits", (ui, f, target) =>
            target.aEx_addChild(f.newCrudList<Item>(ui, c, items, "Fruits", new CrudListFactory.CrudListConfig(true, true, true))));
        Engine.RunFrames(3);
        var texts = UnityEngine.Object.FindObjectsOfType<Text>().Select(t => t.text).ToList();
        Assert.Contains("apple", texts);
        Assert.Contains("pear", texts);
        click("apple");
        Assert.Equal(new[] { "click apple", "toggle apple True" }, c.calls);
        Assert.True(items.get(0).second);
        click("Delete");
        Engine.RunFrames(2);
        Assert.Equal("remove apple", c.calls.Last());
        Assert.Equal(new[] { "pear" }, items.Select(p => p.first.title));
    }

    [Fact]
    public void taskQueue_runsAll_finishesOnceOnMainThread_errorsToOnError() {
        var q = new TaskQueueV3<int>(TaskQueueV3<int>.newDefaultScheduler(2));
        int done = 0, finished = 0;
        Thread finishedOn = null;
        Exception error = null;
        q.OnFinishedLastTask = () => { finished++; finishedOn = Thread.CurrentThread; };
        for (int i = 0; i < 5; i++) q.addTask(() => { Thread.Sleep(20); return Interlocked.Increment(ref done); });
        q.addTask(() => throw new InvalidOperationException("boom"), e => error = e);
        Assert.True(Engine.RunUntil(() => finished > 0 && error != null, 20));
        Engine.RunFrames(10);
        Assert.Equal(5, done);
        Assert.Equal(1, finished);
        Assert.Same(Engine.mainThread, finishedOn);
        Assert.Equal("boom", error.Message);

        int ran = 0, ranWhenDone = -1;
        var tasks = Enumerable.Range(0, 6).Select(_ => (Action)(() => { Thread.Sleep(30); Interlocked.Increment(ref ran); })).ToList();
        SimpleThreadPool.runTasks(tasks, 2, () => ranWhenDone = ran);
        Assert.True(Engine.RunUntil(() => ranWhenDone >= 0, 20));
        Assert.Equal(6, ranWhenDone);
    }

    public class Doc { public string name; public List<int> nums; }

    [Fact]
    public void fileX_writesReadsListsCopiesMovesDeletes() {
        var dir = new FileX(IO.persistentDataPath + "/filex-" + Guid.NewGuid().ToString("N"), false);
        Assert.True(dir.createDir());
        var a = dir.getChild("a.txt", false);
        Assert.True(a.saveTextToFile("hello"));
        Assert.Equal("hello", a.readAllText());
        var sub = dir.createSubDir("sub");
        var json = sub.getChild("doc.json", false);
        json.saveToJsonFile(new Doc { name = "one", nums = new List<int> { 1 } });
        json.saveToJsonFile(new Doc { name = "two", nums = new List<int> { 1, 2 } });
        var doc = json.loadJsonFile<Doc>();
        Assert.Equal("two", doc.name);
        Assert.Equal(new[] { 1, 2 }, doc.nums);
        Assert.Equal(new[] { "sub", "a.txt" }, dir.getChildren().Select(f => f.getFileName()));
        Assert.Equal(new[] { json }, dir.filterDirFilesRecursivley(f => f.extension == "json"));

        var b = dir.getChild("b.txt", false);
        Assert.True(a.copyTo(b));
        Assert.False(a.copyTo(b));
        Assert.False(b.moveTo(a));
        Assert.True(b.moveTo(sub.getChild("b.txt", false)));
        Assert.Equal(sub.getChild("b.txt").getFullPath(), b.getFullPath());
        Assert.True(b.renameFile("c.txt"));
        Assert.Equal("hello", sub.getChild("c.txt").readAllText());
        var outside = tempFile("c.txt"); // out of the persistent folder
        Assert.True(b.moveTo(outside));
        Assert.Equal("hello", b.readAllText());
        Assert.NotEqual(b.getMd5HashString(), b.getMd5HashString(2)); // from byte 2 on
        Assert.True(dir.delete());
        Assert.False(dir.exists);
    }

    static FileX tempFile(string name) {
        var dir = Path.Combine(Path.GetTempPath(), "renravo-img-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return new FileX(Path.Combine(dir, name), false);
    }

    [Fact]
    public void jpgRoundTrip_bmpRead_exifDate() {
        var rows = Enumerable.Range(0, 8).Select(y => Enumerable.Range(0, 48).Select(i => (byte)(i % 3 == 0 ? i / 3 * 10 : i % 3 == 1 ? y * 20 : 128)).ToArray()).ToArray();
        var area = JpgHelper.getImageArea(rows, 2, 1, 3, 2);
        Assert.Equal(new[] { rows[1].Skip(6).Take(9), rows[2].Skip(6).Take(9) }, area.Select(r => r.AsEnumerable()));
        FileX saved = null;
        JpgHelper.saveImageFileAsync(tempFile("img.jpg"), rows, f => saved = f);
        Assert.True(Engine.RunUntil(() => saved != null, 10));
        byte[][] loaded = null;
        JpgHelper.loadImageFile(saved, img => loaded = img);
        Assert.Equal(8, loaded.Length);
        for (int y = 0; y < 8; y++)
            for (int i = 0; i < 48; i++) Assert.InRange(loaded[y][i] - rows[y][i], -12, 12);

        // 3x2 pixels, bottom row first, BGR, rows padded to 12 bytes
        var bmp = new List<byte>();
        bmp.AddRange(new byte[] { (byte)'B', (byte)'M' }); bmp.AddRange(BitConverter.GetBytes(54 + 24)); bmp.AddRange(new byte[4]); bmp.AddRange(BitConverter.GetBytes(54));
        bmp.AddRange(BitConverter.GetBytes(40)); bmp.AddRange(BitConverter.GetBytes(3)); bmp.AddRange(BitConverter.GetBytes(2));
        bmp.AddRange(BitConverter.GetBytes((short)1)); bmp.AddRange(BitConverter.GetBytes((short)24)); bmp.AddRange(new byte[24]);
        for (int y = 0; y < 2; y++) { for (int x = 0; x < 3; x++) bmp.AddRange(new byte[] { (byte)(x * 50), (byte)(y * 100), 200 }); bmp.AddRange(new byte[3]); }
        var bmpFile = tempFile("a.bmp");
        File.WriteAllBytes(bmpFile.path, bmp.ToArray());
        var tex = BitmapParser.readBmpFile(bmpFile);
        Assert.Equal(3, tex.width);
        Color32 px = tex.GetPixel(2, 1);
        Assert.Equal(new[] { 200, 100, 100 }, new[] { (int)px.r, px.g, px.b });
        // same image with a 124-byte V5 info header: pixels start at bfOffBits 138
        var v5 = bmp.Take(54).Concat(new byte[84]).Concat(bmp.Skip(54)).ToArray();
        BitConverter.GetBytes(138 + 24).CopyTo(v5, 2); BitConverter.GetBytes(138).CopyTo(v5, 10); BitConverter.GetBytes(124).CopyTo(v5, 14);
        File.WriteAllBytes(bmpFile.path, v5);
        px = BitmapParser.readBmpFile(bmpFile).GetPixel(2, 1);
        Assert.Equal(new[] { 200, 100, 100 }, new[] { (int)px.r, px.g, px.b });

        var jpg = tempFile("exif.jpg");
        File.WriteAllBytes(jpg.path, jpegWithExifDate("2021:05:06 07:08:09"));
        Assert.Equal(new DateTime(2021, 5, 6, 7, 8, 9).ToUniversalTime(), jpg.getPhotoTakenTimeUtc());
        Assert.Equal(saved.createdUtcAt, saved.getPhotoTakenTimeUtc()); // no EXIF: creation time
        var noDate = jpegWithExifDate("2021:05:06 07:08:09");
        noDate[Array.IndexOf(noDate, (byte)0x03)] = 0x04; // tag 0x9003 (DateTimeOriginal) becomes 0x9004
        File.WriteAllBytes(jpg.path, noDate);
        Assert.Equal(jpg.createdUtcAt, jpg.getPhotoTakenTimeUtc());
    }

    // SOI, APP1 "Exif" with a little-endian TIFF: IFD0 -> EXIF IFD -> DateTimeOriginal (0x9003, ASCII), EOI.
    static byte[] jpegWithExifDate(string date) {
        var t = new List<byte>();
        void u16(int v) { t.AddRange(BitConverter.GetBytes((ushort)v)); }
        void u32(int v) { t.AddRange(BitConverter.GetBytes(v)); }
        t.AddRange(Encoding.ASCII.GetBytes("II")); u16(42); u32(8);
        u16(1); u16(0x8769); u16(4); u32(1); u32(26); u32(0);
        u16(1); u16(0x9003); u16(2); u32(20); u32(44); u32(0);
        t.AddRange(Encoding.ASCII.GetBytes(date + "\0"));
        var app1 = Encoding.ASCII.GetBytes("Exif\0\0").Concat(t).ToArray();
        return new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, (byte)((app1.Length + 2) >> 8), (byte)(app1.Length + 2) }.Concat(app1).Concat(new byte[] { 0xFF, 0xD9 }).ToArray();
    }

    [Fact]
    public void simpleJson_parsesNestedAndRoundTrips() {
        var node = JSON.Parse("{\"name\":\"say \\\"hi\\\"\",\"list\":[1,2.5,{\"deep\":true}],\"nested\":{\"k\":null}}");
        Assert.Equal("\"say \\\"hi\\\"\"", node["name"].ToString());
        Assert.Equal(3, node["list"].Count);
        Assert.Equal("2.5", node["list"][1].ToString());
        Assert.Equal("true", node["list"][2]["deep"].ToString());
        Assert.Equal("null", node[2]["k"].ToString());
        node["added"]["x"] = new JSONData("v");
        string text = node.ToString();
        Assert.Equal("{\"name\":\"say \\\"hi\\\"\", \"list\":[1, 2.5, {\"deep\":true}], \"nested\":{\"k\":null}, \"added\":{\"x\":\"v\"}}", text);
        Assert.Equal(text, JSON.Parse(text).ToString());
        Assert.Equal(text, JSON.Parse(node.ToJSON(0)).ToString());
    }

    static HttpListener serve(string body, out string url) {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new HttpListener();
        server.Prefixes.Add(url = "http://127.0.0.1:" + port + "/");
        server.Start();
        new Thread(() => {
            try {
                while (true) {
                    var ctx = server.GetContext();
                    var bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            } catch (Exception) { }
        }) { IsBackground = true }.Start();
        return server;
    }

    [Fact]
    public void internetCheck_andRestGet_andOfflineCache() {
        bool? online = null;
        Application.internetReachability = NetworkReachability.NotReachable;
        InternetConnectionHelper.hasInternet(b => online = b);
        Assert.False(online);

        // the helper pings the host of domainUsedForInetTests: its mapped server answers, an unmapped host is not tried
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        using (var servers = startServers()) {
            online = null;
            InternetConnectionHelper.hasInternet(b => online = b, 2f);
            Assert.True(Engine.RunUntil(() => online != null, 30));
            Assert.True(online);
        }
        InternetConnectionHelper.instance(true).domainUsedForInetTests = "https://unmapped.example/";
        online = null;
        InternetConnectionHelper.hasInternet(b => online = b, 2f);
        Assert.True(Engine.RunUntil(() => online != null, 30));
        Assert.False(online);

        string url;
        Doc viaRest = null;
        string cached = null, offline = null;
        using (var server = serve("{\"name\":\"remote\",\"nums\":[3,4]}", out url)) {
            new Rest().get<Doc>(url + "doc", d => viaRest = d);
            new CachedUnityWebRequestFactory<string>(5000).get(url + "cached", s => cached = s);
            Assert.True(Engine.RunUntil(() => viaRest != null && cached != null, 60));
        }
        Assert.Equal("remote", viaRest.name);
        Assert.Equal(new[] { 3, 4 }, viaRest.nums);
        Application.internetReachability = NetworkReachability.NotReachable;
        new CachedUnityWebRequestFactory<string>(5000).get(url + "cached", s => offline = s);
        Assert.True(Engine.RunUntil(() => offline != null, 10));
        Assert.Equal(cached, offline);
    }

    class AddCmd : UndoRedoCommand
    {
        readonly List<int> list; readonly int value; readonly bool ok;
        public AddCmd(List<int> list, int value, bool ok = true) { this.list = list; this.value = value; this.ok = ok; }
        public bool _doOrRedo() { if (ok) list.Add(value); return ok; }
        public bool _undo() { return list.Remove(value); }
    }

    [Fact]
    public void undoRedo_undoesRedoes_andNewCommandClearsRedo() {
        var list = new List<int>();
        Assert.True(new AddCmd(list, 1).execute());
        Assert.True(new AddCmd(list, 2).execute());
        Assert.True(UndoRedoCommandManager.undoLastCmd());
        Assert.Equal(new[] { 1 }, list);
        Assert.True(UndoRedoCommandManager.redoLastCmd());
        Assert.Equal(new[] { 1, 2 }, list);
        Assert.True(UndoRedoCommandManager.undoLastCmd());
        Assert.False(new AddCmd(list, 3, ok: false).execute());
        Assert.False(UndoRedoCommandManager.redoLastCmd());
        Assert.True(UndoRedoCommandManager.undoLastCmd());
        Assert.False(UndoRedoCommandManager.undoLastCmd());
        Assert.Empty(list);
    }
}
