// Merging, diffs and history: one test per job (MainScreenToFix, AdminToolStart, IxmeFenTimeTravel) and the merge rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

public class MergeTests : EngineTest
{
    // A project on the device with one sheet and the named waypoints (scenes) on it, as the app makes them.
    static SlideContainer newTour(string sheetName, params string[] waypoints) { return newTour(out _, sheetName, waypoints); }

    static SlideContainer newTour(out Project project, string sheetName, params string[] waypoints) {
        var jpg = Path.Combine(Directory.CreateDirectory(dataDir).FullName, Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(jpg, new Texture2D(64, 48).EncodeToJPG());
        TourManager.newProject(new FileX(jpg), out project, out var sc, sheetName);
        Engine.RunFrames(2); // the project file is written on the main thread
        addWaypoints(sc, waypoints);
        return sc;
    }

    static void addWaypoints(SlideContainer sc, params string[] waypoints) {
        Slide sheet = sc.slides[0];
        for (int i = 0; i < waypoints.Length; i++) {
            Slide s = new Slide(sc).setDefault360SlideAttributes();
            s.sId += i;
            s.slideName = waypoints[i];
            s.markerV3 = new MarkerV3 { name = "photo" + s.sId, type = MarkerV3.TYPE_SLICED_SPHERE_V3, onServer = true, // an uploaded photo
                slices = new List<SlicePack> { new SlicePack { dimX = 1, dimY = 1, sources = new List<string> { "/files/photo" + s.sId } } } };
            sheet.addSlide(s);
            s.setPositionOnFp(new Float4(0.1f + 0.2f * i, 0.5f, 0, 0), sheet);
        }
    }

    static SlideContainer copy(SlideContainer sc) { return new MergeManager().cloneViaJson(sc); }

    static Slide scene(SlideContainer sc, string name) {
        return sc.slides.SelectMany(x => x.slideNodesV2.Prepend(x)).First(x => x.slideName == name);
    }

    static List<string> names(Slide sheet) { return sheet.slideNodesV2.Select(x => x.slideName).ToList(); }

    static Slide addSheet(SlideContainer sc, string name) {
        Slide sheet = new Slide(sc).setDefaultFloorplanSlideAttributes(name);
        sc.addSlide(sheet);
        return sheet;
    }

    // The three-way merge as the merge tools run it: local and online slide JSONs into (a copy of) base.
    static SlideContainerMergeable merge(SlideContainer baseSc, SlideContainer local, SlideContainer online, out MergeManager m) {
        m = new MergeManager();
        var merged = new SlideContainerMergeable(copy(baseSc));
        merged.merge(new SlideContainerMergeable(copy(local)), new SlideContainerMergeable(copy(online)), m);
        return merged;
    }

    [Fact]
    public void aChangeOnOneSideOnly_isTakenWithoutAConflict() {
        var baseSc = newTour("Ground floor", "Kitchen", "Hall");
        GalroLia.JobWalkExtensionsForDatamodel.addMarkupNode(scene(baseSc, "Hall"), Vector3.zero, "Leak", "Check the pipe", null, new FileX(dataDir));
        var local = copy(baseSc);
        scene(local, "Kitchen").slideName = "Kitchen (new)";
        var online = copy(baseSc);
        scene(online, "Hall").slideName = "Entrance hall";
        var merged = merge(baseSc, local, online, out var m);
        Assert.False(m.hasMergeConflicts());
        Assert.Equal(new[] { "Kitchen (new)", "Entrance hall" }, names(merged.finalizeSCMerge().slides[0]));
        local = copy(baseSc);
        scene(local, "Hall").removeSlideFromHolo();
        merged = merge(baseSc, local, copy(baseSc), out m);
        Assert.False(m.hasMergeConflicts());
        Assert.Equal(new[] { "Kitchen" }, names(merged.finalizeSCMerge().slides[0]));
    }

    [Fact]
    public void bothSidesChanged_oneConflictWhoseChoiceSetsTheValue() {
        var baseSc = newTour("Ground floor", "Kitchen", "Hall");
        var local = copy(baseSc);
        scene(local, "Kitchen").slideName = "Kitchen (device)";
        var online = copy(baseSc);
        scene(online, "Kitchen").slideName = "Kitchen (web)";
        var merged = merge(baseSc, local, online, out var m);
        Assert.Single(m.getAllMergeConflicts());
        m.getAllMergeConflicts()[0].useOnlineVersion();
        Assert.Equal(new[] { "Kitchen (web)", "Hall" }, names(merged.finalizeSCMerge().slides[0]));

        merged = merge(baseSc, local, online, out m);
        m.getAllMergeConflicts()[0].useLocalVersion();
        Assert.Equal(new[] { "Kitchen (device)", "Hall" }, names(merged.finalizeSCMerge().slides[0]));
    }

    [Fact]
    public void waypointDeletedOnOneSideAndChangedOnTheOther_isAConflict() {
        var baseSc = newTour("Ground floor", "Kitchen", "Hall");
        var local = copy(baseSc);
        scene(local, "Hall").removeSlideFromHolo();
        var online = copy(baseSc);
        scene(online, "Hall").slideName = "Entrance hall";
        var merged = merge(baseSc, local, online, out var m);
        Assert.Single(m.getAllMergeConflicts());
        m.getAllMergeConflicts()[0].useOnlineVersion();
        var sheet = merged.finalizeSCMerge().slides[0];
        Assert.Equal(new[] { "Kitchen", "Entrance hall" }, names(sheet));
        Assert.Equal(2, sheet.floorplanDetails.hotspotsV2.Count);

        merged = merge(baseSc, local, online, out m);
        m.getAllMergeConflicts()[0].useLocalVersion();
        sheet = merged.finalizeSCMerge().slides[0];
        Assert.Equal(new[] { "Kitchen" }, names(sheet));
        Assert.Single(sheet.floorplanDetails.hotspotsV2);
    }

    [Fact]
    public void aSheetAddedOnBothSides_bothAreKept() {
        var baseSc = newTour("Ground floor", "Kitchen");
        var local = copy(baseSc);
        addSheet(local, "First floor");
        var online = copy(baseSc);
        addSheet(online, "Basement");
        var merged = merge(baseSc, local, online, out var m);
        Assert.False(m.hasMergeConflicts());
        Assert.Equal(new[] { "Ground floor", "Basement", "First floor" }, merged.finalizeSCMerge().slides.Select(x => x.slideName).OrderBy(x => x == "Ground floor" ? 0 : 1).ThenBy(x => x));
    }

    [Fact]
    public void childOrder_isMerged() {
        var baseSc = newTour("Ground floor", "Kitchen", "Hall", "Bath");
        var local = copy(baseSc);
        var sheet = local.slides[0];
        sheet.slideNodesV2.Reverse(); // Bath, Hall, Kitchen; online adds Garage after Bath
        var online = copy(baseSc);
        Slide garage = new Slide(online).setDefault360SlideAttributes();
        garage.slideName = "Garage";
        online.slides[0].addSlide(garage);
        garage.setPositionOnFp(new Float4(0.9f, 0.9f, 0, 0), online.slides[0]);
        var merged = merge(baseSc, local, online, out var m);
        Assert.False(m.hasMergeConflicts());
        Assert.Equal(new[] { "Bath", "Garage", "Hall", "Kitchen" }, names(merged.finalizeSCMerge().slides[0]));
    }

    // A folder with base.json and the local and online versions made from it: both renamed Kitchen, local moved
    // Hall's waypoint, online renamed Bath and added Garage.
    static string mergeFolder() {
        var baseSc = newTour("Ground floor", "Kitchen", "Hall", "Bath");
        var local = copy(baseSc);
        scene(local, "Kitchen").slideName = "Kitchen (device)";
        local.slides[0].floorplanDetails.hotspotsV2[1].x = 0.35f;
        var online = copy(baseSc);
        scene(online, "Kitchen").slideName = "Kitchen (web)";
        scene(online, "Bath").slideName = "Bathroom";
        Slide garage = new Slide(online).setDefault360SlideAttributes();
        garage.slideName = "Garage";
        online.slides[0].addSlide(garage);
        garage.setPositionOnFp(new Float4(0.9f, 0.9f, 0, 0), online.slides[0]);
        var dir = new FileX(Path.Combine(dataDir, "merge-" + Guid.NewGuid().ToString("N")));
        dir.createDir();
        dir.getChild("base.json").saveToJsonFile(baseSc);
        dir.getChild("local.json").saveToJsonFile(local);
        dir.getChild("online.json").saveToJsonFile(online);
        return dir.getFullPath();
    }

    static T start<T>(Action<T> inspectorValues) where T : MonoBehaviour {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        inspectorValues(go.AddComponent<T>());
        go.SetActive(true);
        Engine.RunFrames(3);
        return go.GetComponent<T>();
    }

    static void clickAndWait(string textOrName) { click(textOrName); Engine.RunFrames(3); }

    [Fact]
    public void mainScreenToFix_manualMerge_writesTheMergedFileAfterTheConflictIsResolved() {
        string folder = mergeFolder();
        start<MainScreenToFix>(x => x.rootFolder = folder);
        clickAndWait("MERGE");
        clickAndWait("MERGE"); // ManualMerge's
        Assert.Equal("Scene Kitchen (device): Name", textOf("conflictCaption"));
        clickAndWait("useOnline");
        var merged = new FileX(folder).getChild("merged_slides.json").loadJsonFile<SlideContainer>();
        Assert.Equal(new[] { "Kitchen (web)", "Hall", "Bathroom", "Garage" }, names(merged.slides[0]));
        Assert.Equal(0.35f, merged.slides[0].floorplanDetails.hotspotsV2[1].x);
    }

    [Fact]
    public void adminTool_slideContainerDiff_summarisesTheTwoSelectedVersions() {
        string folder = mergeFolder();
        File.Copy(Path.Combine(folder, "base.json"), Path.Combine(folder, "slides_v1.json"));
        File.Copy(Path.Combine(folder, "online.json"), Path.Combine(folder, "slides_v2.json"));
        start<AdminToolStart>(x => { });
        clickAndWait("Slide Container Diff");
        SFB.StandaloneFileBrowser.chosen.Enqueue(new[] { folder });
        clickAndWait("Open folder with slide... .json");
        Assert.True(Engine.RunUntil(() => shows("Slide: slides_v2.json"), 10));
        click("Slide: slides_v1.json");
        click("Slide: slides_v2.json");
        clickAndWait("Compare selected");
        Assert.True(shows("slidesInBoth = 4 / 5") && shows("slidesOnlyIn: slides_v2.json = 1 / 5"));
        clickAndWait("Slides only in slides_v2.json");
        Assert.Contains("Garage", UnityEngine.Object.FindObjectsOfType<Text>().Last().text);
    }

    [Fact]
    public void ixmeFenTimeTravel_stacksTheWaypointsOfLaterToursOnTheNearestOnes() {
        // weekly tours of the same rooms (waypoints 0.2 apart), each week's moved by `step` on the plan, merged by the script
        SlideContainer timeTravel(string projectFolder, string distMethod, int weeks, float step, params string[] rooms) {
            var level8 = new FileX(Application.dataPath + projectFolder + "/level_8", true);
            for (int i = 1; i <= weeks; i++) {
                var sc = newTour("Level 8", rooms.Select(r => r + " wk" + i).ToArray());
                sc.slides[0].floorplanDetails.hotspotsV2.ForEach(h => h.y += step * i);
                sc.containerCreationDate = 1790000000 + i * 604800;
                level8.getChild("week" + i).createDir();
                level8.getChild("week" + i).getChild("slides.json").saveToJsonFile(sc);
            }
            start<IxmeFenTimeTravel>(x => { x.projectFolder = projectFolder; x.distMethod = distMethod; });
            var result = new FileX(Application.dataPath + projectFolder + "/slides_lvl7.json", true);
            Assert.True(Engine.RunUntil(() => result.exists, 10));
            return result.loadJsonFile<SlideContainer>();
        }

        var merged = timeTravel("/tt", "min", 3, 0.01f, "Kitchen", "Hall"); // about the same places each week
        Assert.Single(merged.slides);
        var waypoints = merged.slides[0].slideNodesV2;
        Assert.Equal(2, waypoints.Count);
        foreach (var w in waypoints) {
            Assert.Equal(2, w.slideNodesV2.Count);
            Assert.All(w.slideNodesV2, c => Assert.StartsWith(w.slideName.Split(' ')[0], c.slideName));
        }

        // the largest distance as the limit: waypoints a step further away than the smallest distance still stack
        var stacked = timeTravel("/tt-max", "max", 2, 0.3f, "Kitchen", "Hall", "Garage").slides[0].slideNodesV2;
        Assert.Equal(3, stacked.Count);
        Assert.All(stacked, w => Assert.StartsWith(w.slideName.Split(' ')[0], Assert.Single(w.slideNodesV2).slideName));
    }

    // Picks file in MainScreenToFix's file browser after clicking button
    static void withFile(string button, string file) {
        clickAndWait(button);
        clickAndWait(file);
        clickAndWait("Select");
    }

    [Fact]
    public void mainScreenToFix_fileButtons_writeTheirFiles_andArmob4927JoinsTheToursOfAList() {
        string folder = mergeFolder();
        var dir = new FileX(folder);
        var sc = dir.getChild("base.json").loadJsonFile<SlideContainer>();
        var photo = dir.getChild("kitchen.jpg");
        File.WriteAllBytes(photo.getFullPath(), new Texture2D(4, 2).EncodeToJPG());
        var kitchen = scene(sc, "Kitchen");
        kitchen.markerV3 = new MarkerV3 { name = "kitchen", local360PhotosToUpload = new List<LocalMarkerV3Photo> { new LocalMarkerV3Photo(photo) },
            slices = new List<SlicePack> { new SlicePack { dimX = 2, dimY = 1, localSources = new List<FileX> { photo, photo } } } };
        dir.getChild("project.json").saveToJsonFile(sc);
        var placeholders = new FileX(Application.dataPath + "/Editor/GalroLiaTests/TestData", true); // the helpers' folder
        placeholders.createDir();
        File.WriteAllBytes(placeholders.getFullPath() + "/2x1.jpg", new Texture2D(2, 1).EncodeToJPG());
        File.WriteAllBytes(placeholders.getFullPath() + "/1x1.jpg", new Texture2D(1, 1).EncodeToJPG());

        start<MainScreenToFix>(x => x.rootFolder = folder);
        withFile("Re-saved slideContainer", "project.json");
        withFile("Save not uploaded slide", "project.json");
        withFile("Replace not uploaded slides", "project.json");
        withFile("Create a copy of a project SHEETs only", "project.json");
        Assert.Equal(3, dir.getChild("project.json-resaved.json").loadJsonFile<SlideContainer>().slides[0].slideNodesV2.Count);
        Assert.Equal("Kitchen", dir.getChild("notUploadedSlides.json").loadJsonFile<List<Slide>>().Single().slideName);
        var replaced = dir.getChildren().Single(x => x.getFileName().StartsWith("replacedPath_")).loadJsonFile<SlideContainer>();
        Assert.Equal(dir.getChild("SphereV3_kitchen").getChild("slice_2_1.jpg").getFullPath(),
            scene(replaced, "Kitchen").markerV3.slices[0].localSources[1].getFullPath());
        Assert.True(dir.getChild("SphereV3_kitchen").getChild("slice_2_1.jpg").exists);
        Assert.Empty(dir.getChild("sheets_only_slides.json").loadJsonFile<SlideContainer>().slides[0].slideNodesV2);

        var history = dir.getChild("history"); // the live version and one older one with a waypoint it lacks
        history.getChild("res").createDir();
        File.Copy(Path.Combine(folder, "base.json"), history.getChild("res").getChild("currentLive.json").getFullPath());
        File.Copy(Path.Combine(folder, "online.json"), history.getChild("v2.json").getFullPath());
        start<MainScreenToFix>(x => x.rootFolder = history.getFullPath());
        clickAndWait("Finding Waypoints from History");
        Assert.True(Engine.RunUntil(() => shows("Find missing waypoints from version history"), 10));
        clickAndWait("Find missing waypoints from version history");
        Assert.True(Engine.RunUntil(() => find("Button:COPY MISSING WP") != null, 10));
        clickAndWait("COPY MISSING WP");
        var fixedSc = history.getChild("res").getChild("fixed2.json");
        Assert.True(Engine.RunUntil(() => fixedSc.exists, 10));
        Assert.Contains("Garage", names(fixedSc.loadJsonFile<SlideContainer>().slides[0]));

        // ARMOB4927 reads its fixed folder, here relative to the working folder
        string cwd = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(folder);
        try {
            var gelb = new FileX("D:/holos/ARMOB-4927/Gelb", false);
            gelb.createDir();
            foreach (var name in new[] { "base", "online" }) {
                using (var zip = ZipFile.Open(gelb.getFullPath() + "/" + name + ".holo", ZipArchiveMode.Create))
                    zip.CreateEntryFromFile(Path.Combine(folder, name + ".json"), "slides.json");
            }
            start<MainScreenARMOB4927>(x => { });
            clickAndWait("Fix gelb files");
            Assert.Equal(2, gelb.getChild("gelb_slides.json").loadJsonFile<SlideContainer>().slides.Count);
        } finally {
            Directory.SetCurrentDirectory(cwd);
        }
    }

    [Fact]
    public void history_listsTheVersionsOfHistoryJson_andTheAdminToolMergesThreeVersions() {
        string folder = mergeFolder();
        File.WriteAllText(Path.Combine(folder, "history.json"), "{\"status\":\"success\",\"data\":{\"entries\":["
            + "{\"slideJsonUrl\":\"/files/a\",\"timestamp\":1797600000,\"baseVersionTimestamp\":1797500000,\"historyEntryType\":\"CREATED\",\"userAgent\":\"jobwalkapp\",\"stats\":{\"spheres\":3,\"sheets\":1}},"
            + "{\"slideJsonUrl\":\"/files/b\",\"timestamp\":1797610000,\"baseVersionTimestamp\":1797600000,\"historyEntryType\":\"SAVED\",\"userAgent\":\"Mozilla\",\"stats\":{\"spheres\":4,\"sheets\":1}}]}}");
        start<MainScreenToFix>(x => x.rootFolder = folder);
        clickAndWait("Download holos from History");
        Assert.True(shows("Project History"));
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Text>().Count(t => t.text.StartsWith("modified by") && t.text.Contains("spheres: ")));
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Text>(), t => t.text.StartsWith("modified by Mozilla") && t.text.Contains("historyEntryType: SAVED") && t.text.Contains("spheres: 4"));

        start<AdminToolStart>(x => { });
        clickAndWait("Merge Slide Containers");
        foreach (var version in new[] { "Base", "Local", "Online" }) {
            SFB.StandaloneFileBrowser.chosen.Enqueue(new[] { Path.Combine(folder, version.ToLower() + ".json") });
            clickAndWait("Open " + version + " Slide Container");
        }
        SFB.StandaloneFileBrowser.chosen.Enqueue(new[] { folder }); // where the result goes
        clickAndWait("Merge");
        Assert.Equal("Scene Kitchen (device): Name", textOf("conflictCaption"));
        clickAndWait("useLocal");
        var merged = new FileX(folder).getChild("afterConflictsResolved_LocalSlide.json").loadJsonFile<SlideContainer>();
        Assert.Equal(new[] { "Kitchen (device)", "Hall", "Bathroom", "Garage" }, names(merged.slides[0]));
    }

    // Another device of the same user saves a new version of the project: its slides.json changed by edit.
    static void uploadFromOtherDevice(string projectId, Action<SlideContainer> edit) {
        Uri url(string u) => UnityEngine.Networking.HostMap.Route(new Uri(u));
        string api = "https://app.sitetours.example";
        using var http = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { CookieContainer = new System.Net.CookieContainer() });
        http.PostAsync(url(api + "/v1/auth/basicLogin"), new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string> {
            ["userId"] = "anna@example.com", ["password"] = "pw1" })).Result.EnsureSuccessStatusCode();
        var project = Newtonsoft.Json.Linq.JObject.Parse(http.GetStringAsync(url(api + "/v2/projects/" + projectId)).Result)["data"];
        var holo = new MemoryStream();
        http.GetStreamAsync(url((string)project["fileUrl"])).Result.CopyTo(holo);
        var slides = new ZipArchive(holo).GetEntry("slides.json");
        var sc = IO.newDefaultJsonReader().Read<SlideContainer>(new StreamReader(slides.Open()).ReadToEnd());
        edit(sc);
        var zipped = new MemoryStream();
        using (var zip = new ZipArchive(zipped, ZipArchiveMode.Create, true))
            using (var w = new StreamWriter(zip.CreateEntry("slides.json").Open())) w.Write(IO.newDefaultJsonWriter().Write(sc));
        var signed = Newtonsoft.Json.Linq.JObject.Parse(http.GetStringAsync(url(api + "/v1/file/signedUrl?contentType=application/zip")).Result)["data"];
        string uploadUrl = (string)signed["uploadUrl"];
        http.PutAsync(url(uploadUrl), new System.Net.Http.ByteArrayContent(zipped.ToArray())).Result.EnsureSuccessStatusCode();
        project["fileUrl"] = uploadUrl.Substring(0, uploadUrl.IndexOf('?'));
        var saved = http.PostAsync(url(api + "/v2/projects"), new System.Net.Http.StringContent(project.ToString(), System.Text.Encoding.UTF8, "application/json")).Result;
        Assert.Contains("success", saved.Content.ReadAsStringAsync().Result);
    }

    // Runs frames until cond holds or the real time is up (server answers take real time)
    static bool waitFor(Func<bool> cond, int seconds) {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!cond()) {
            if (DateTime.UtcNow > end) return false;
            Engine.Frame();
            Thread.Sleep(5);
        }
        return true;
    }

    [Fact]
    public void uploadOfAProjectChangedOnBothSides_mergesAfterTheConflictIsResolved_andUploadsTheMerge() {
        using var servers = startServers("--user", "anna@example.com:pw1:Anna");
        newTour(out var made, "Ground floor");
        var project = ProjectStatusManager.getTours().Select(x => x.first).Single(x => x.name == made.name); // the app's
        var tour = project.getSlideContainer();
        addWaypoints(tour, "Kitchen", "Hall", "Bath");
        Thread.Sleep(1100); // backups of slides.json are named by the second
        tour.saveSlideJsonFileWithBackups(project.getSlideContainerFileUnzipped());
        new GameObject("App").AddComponent<GalroLia.JobWalkStart>();
        Engine.RunFrames(5);
        Assert.True(waitFor(() => find("LoginButton") != null, 20));
        clickAndWait("LoginButton");
        Assert.True(waitFor(() => find("email-inputField") != null, 20));
        type("email-inputField", "anna@example.com");
        type("password-inputField", "pw1");
        click("signin-button");
        Assert.True(waitFor(() => shows(made.name), 20));
        click(project.name);
        Assert.True(waitFor(() => find("button-upload") != null, 10));
        Engine.RunFrames(3);
        clickAndWait("button-upload");
        Assert.True(waitFor(() => long.TryParse(project.id, out var n) && n > 0 && project.isStatusSynced(), 30));
        // a collaboration project (the plan that merges; given here by the test on the server's record)
        var record = Directory.GetFiles(dataDir, "project.json", SearchOption.AllDirectories).Single(f => f.EndsWith(Path.Combine("backend", "projects", "" + project.id, "project.json")));
        File.WriteAllText(record, File.ReadAllText(record).Replace("\"DEFAULT\"", "\"COLLAB\""));

        Thread.Sleep(1100); // the server's versions are stamped by the second
        uploadFromOtherDevice(project.id, sc => {
            scene(sc, "Kitchen").slideName = "Kitchen (web)";
            scene(sc, "Bath").slideName = "Bathroom";
        });
        var local = project.getSlideContainer();
        scene(local, "Kitchen").slideName = "Kitchen (device)";
        local.slides[0].floorplanDetails.hotspotsV2[1].x = 0.35f; // Hall moved
        bool saved = false;
        local.updateStatus(project, _ => saved = true); // as the app saves an edit
        Assert.True(waitFor(() => saved, 10));
        clickAndWait("button-upload");
        Assert.True(waitFor(() => find("conflictCaption") != null, 30), project.status + ": " + project.getSubtext());
        Assert.Equal("Scene Kitchen (device): Name", textOf("conflictCaption"));
        clickAndWait("useOnline");
        Assert.True(waitFor(() => project.isStatusSynced(), 30));

        SlideContainer online = null;
        uploadFromOtherDevice(project.id, sc => online = sc);
        Assert.Equal(new[] { "Kitchen (web)", "Hall", "Bathroom" }, names(online.slides[0]));
        Assert.Equal(0.35f, online.slides[0].floorplanDetails.hotspotsV2[1].x);
    }
}
