// The MinimalTests scene: it signs in as the test user, moves the device's projects folder aside and unpacks the
// zipped test projects of <Assets>/Editor/GalroLiaTests/TestData/MinimalTestProjects into a new one.
using System;
using System.IO;
using System.IO.Compression;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Xunit;
using ZentaFen;

public class RunnerScriptTests : EngineTest
{
    [Fact]
    public void minimalTests_unpacksTheTestProjects_andTheAppListsThemAsSyncedLongAgo() {
        using (startServers("--user", "integration-tests@tests.example:<TEST_PASSWORD>:Tester")) {
            // the test data: a project the app made from a sheet image, zipped as the one the scene keeps
            var jpg = Path.Combine(Directory.CreateDirectory(dataDir).FullName, Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(jpg, new Texture2D(8, 8).EncodeToJPG());
            TourManager.newProject(new FileX(jpg), out var project, out var sc, "Depot");
            Engine.RunFrames(2);
            var folder = project.getProjectFolder().path;
            var slides = Path.Combine(folder, "slides.json");
            File.WriteAllText(slides, File.ReadAllText(slides).Replace("\"containerFileName\":\"" + sc.containerFileName + "\"", "\"containerFileName\":\"Do not delete this Holo\""));
            var zips = Directory.CreateDirectory(Path.Combine(Application.dataPath, "Editor", "GalroLiaTests", "TestData", "MinimalTestProjects")).FullName;
            File.Delete(Path.Combine(zips, "depot.zip"));
            ZipFile.CreateFromDirectory(folder, Path.Combine(zips, "depot.zip"), System.IO.Compression.CompressionLevel.Fastest, true);

            new GameObject("Scene").AddComponent<MinimalTests>();
            var unpacked = Path.Combine(LoadProjectExtension.getHoloProjectsFolder().path, Path.GetFileName(folder), "projectDescr.json");
            Assert.True(Engine.RunUntil(() => File.Exists(unpacked) && File.ReadAllText(unpacked).Contains("\"status\":6"), 10));

            // what the project list shows for it
            Assert.Matches("^Synced Feb 0[12], 2017", new FileX(unpacked).loadJsonFile<UcHoloplayer.DataModel.Project>().getSubtext());
        }
    }
}
