// A new project as the user makes one from the project list: the details form, a sheet from a picked file, the preview, the HUD.
using System;
using System.IO;
using System.Linq;
using System.Text;
using GalroLia;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

public class NewProjectTests : EngineTest
{
    // A one-page PDF with a drawn frame, as a plan exported from a drawing program.
    internal static byte[] pdf() {
        var objs = new[] { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 200] /Contents 4 0 R >>" };
        var stream = "2 w 20 20 260 160 re S";
        var sb = new StringBuilder("%PDF-1.4\n");
        var offs = new System.Collections.Generic.List<int>();
        for (int i = 0; i < objs.Length; i++) { offs.Add(sb.Length); sb.Append((i + 1) + " 0 obj\n" + objs[i] + "\nendobj\n"); }
        offs.Add(sb.Length); sb.Append("4 0 obj\n<< /Length " + stream.Length + " >>\nstream\n" + stream + "\nendstream\nendobj\n");
        int xref = sb.Length;
        sb.Append("xref\n0 5\n0000000000 65535 f \n");
        foreach (var o in offs) sb.Append(o.ToString("D10") + " 00000 n \n");
        sb.Append("trailer\n<< /Size 5 /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
        return Encoding.ASCII.GetBytes(sb.ToString());
    }

    static SimpleUiScreen main { get { return SimpleUiScreen.getOrAddScreen("MainScreen"); } }

    static Project fillInDetailsAndPick(string projectName, params string[] files) {
        click("NewProjectButton");
        Engine.RunFrames(3);
        type("input-projName", projectName);
        type("input-projArea", "1200");
        type("input-projAddress", "1 Quay St");
        click("button-upload");
        Engine.RunFrames(3);
        var project = ProjectStatusManager.getTours().Select(x => x.first).First(x => x.name == projectName);
        click("Pick a file");
        Engine.RunFrames(3);
        click("user");
        Engine.RunFrames(3);
        foreach (var f in files) click(f);
        Assert.True(Engine.RunUntil(() => find("footer-text") != null && find("footer-text").activeInHierarchy, 10)); // the footer shows once a file is picked
        click("footer-text");
        return project;
    }

    [Fact]
    public void newProject_fromAJpeg_andOneFromAPdfWithAJpeg() {
        var user = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "user"));
        File.WriteAllBytes(Path.Combine(user.FullName, "ground.jpg"), new Texture2D(80, 60).EncodeToJPG());
        File.WriteAllBytes(Path.Combine(user.FullName, "site.pdf"), pdf());
        new GameObject("App").AddComponent<JobWalkStart>();
        Engine.RunFrames(5);

        // an empty name is refused with the form's message
        click("NewProjectButton");
        Engine.RunFrames(3);
        click("button-upload");
        Engine.RunFrames(2);
        Assert.IsType<UploadProjectUIV2>(main.getCurrentScreenAndUi().first);
        Assert.Equal("Please enter a project name", textOf("projectNameWarning"));
        click("button-back");
        Engine.RunFrames(3);

        // a jpg: the preview, then the project's HUD on its sheet
        var a = fillInDetailsAndPick("Harbour Hall", "ground.jpg");
        Assert.True(Engine.RunUntil(() => main.getCurrentScreenAs<SheetPreviewUIV2>() != null, 10));
        Engine.RunFrames(3);
        click("button-confirm");
        Assert.True(Engine.RunUntil(() => main.getCurrentScreenAs<VelvatroFloorplanHudV3>() != null, 10));
        Assert.Equal("ground.jpg", textOf("SheetNameCaption"));
        var sheetA = TourManager.getSlideContainer(a).getFloorplanSlides().Single();
        Assert.Equal(80, IO.loadTextureFromFile(sheetA.floorplanDetails.localPathToFloorplanImg).width);

        // a pdf and a jpg picked together: one sheet each, the pdf's first page as a jpg
        click("BackButton");
        Engine.RunFrames(3);
        click("button-back");
        Engine.RunFrames(3);
        var b = fillInDetailsAndPick("Dock Shed", "site.pdf", "ground.jpg");
        Assert.True(Engine.RunUntil(() => main.getCurrentScreenAs<VelvatroFloorplanHudV3>() != null, 30));
        var sheetsB = TourManager.getSlideContainer(b).getFloorplanSlides().ToList();
        Assert.Equal(new[] { "site", "ground" }, sheetsB.Select(s => s.slideName));
        var images = sheetsB.Select(s => s.floorplanDetails.localPathToFloorplanImg).ToList();
        Assert.NotEqual(images[0].path, images[1].path);
        Assert.True(IO.loadTextureFromFile(images[0]).width > 1000); // rendered from the pdf
    }
}
