// The app's upload test scripts (001_GalroLia/src/GalroLia/TestScripts), started as a user starts them: in the app, logged in.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class UploadScriptTests : EngineTest
{
    // UploadCorruptedSlideJsonTest deletes files of its new project (a sheet image, a photo, a slice), then uploads it:
    // the app leaves out what is missing and saves the project on the server.
    [Fact]
    public void uploadCorruptedSlideJsonTest_savesItsProjectOnTheServer() {
        var testData = Path.Combine(Application.dataPath, "Editor", "GalroLiaTests", "TestData");
        Directory.CreateDirectory(testData);
        File.WriteAllBytes(Path.Combine(testData, "2x1.jpg"), new Texture2D(128, 64).EncodeToJPG());
        File.WriteAllBytes(Path.Combine(testData, "4x2.jpg"), new Texture2D(256, 128).EncodeToJPG());
        using (startServers("--user", "ann@site.example:secret1:Ann")) {
            new GameObject("App").AddComponent<GalroLia.JobWalkStart>();
            Assert.True(Engine.RunUntil(() => find("LoginButton") != null && find("LoginButton").activeInHierarchy, 10));
            click("LoginButton");
            Assert.True(logIn("ann@site.example", "secret1"));

            new GameObject("UploadCorruptedSlideJsonTest").AddComponent<GalroLia.TestScripts.UploadCorruptedSlideJsonTest>();
            var projects = Path.Combine(serverData, "backend", "projects");
            Assert.True(Engine.RunUntil(() => Directory.GetFiles(projects, "project.json", SearchOption.AllDirectories)
                .Any(f => File.ReadAllText(f).Contains("\"name\": \"Corrupted SlideJson Test\"")), 60), "no project saved");
        }
    }
}
