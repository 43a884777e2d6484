// The plan gates of the upload (TourSyncHelper.prepareUpload) in their order, against the backend stand-in. Its users
// hold only user_role_basic; a test gives another role by writing the user's record in the server's data folder.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GalroLia;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

public class GateTests : OnlineTestBase
{
    // Sets the roles (and companies) of a backend user: only tests do this, the server gives no plan.
    static void setRoles(string mail, JsonArray roles, JsonArray companies = null) {
        foreach (var f in Directory.GetFiles(Path.Combine(serverData, "backend", "users"), "*.json")) {
            var u = JsonNode.Parse(File.ReadAllText(f)).AsObject();
            if ((string)u["mailAddress"] != mail) continue;
            u["activeRoles"] = roles;
            if (companies != null) u["companies"] = companies;
            File.WriteAllText(f, u.ToJsonString());
        }
    }

    // A project of this device that needs a paid plan (not public), opened in the details, upload clicked.
    static Project clickUploadOfUnlistedProject(string sheet) {
        var p = newProject(sheet);
        p.accessLevel = Project.ACCESS_LEVEL_UNLISTED;
        p.updateJson();
        clickUploadInDetails(p);
        return p;
    }

    static bool onServer(Project p) => p.hasValidId() && Directory.Exists(Path.Combine(serverData, "backend", "projects", p.id));

    [Fact]
    public void basicUser_projectNeedingAPlan_getsUnlistedUpgrade_andUploadsAsPublic() {
        using (startServers(user)) {
            startAppAndLogIn();
            var p = clickUploadOfUnlistedProject("Level 1");
            Assert.True(Engine.RunUntil(() => find("button-upload-public") != null, 10));
            Assert.Equal("Project name: " + p.name, textOf("text-project-name"));
            click("button-upload-public");
            Assert.True(Engine.RunUntil(() => p.isStatusSynced() && onServer(p), 30));
            Assert.Equal("public", (string)serverProject(p.id)["accessLevel"]);
        }
    }

    [Fact]
    public void cancelInThePrompt_givesUploadError() {
        using (startServers(user)) {
            startAppAndLogIn();
            var p = clickUploadOfUnlistedProject("Level 2");
            Assert.True(Engine.RunUntil(() => find("button-arrow-back") != null, 10));
            click("button-arrow-back");
            Assert.True(Engine.RunUntil(() => p.isStatusUploadErr() && find("text-status") != null, 5));
            Assert.True(Engine.RunUntil(() => textOf("text-status") == "Access level is not valid. Click refresh to try again", 5), textOf("text-status"));
            Assert.False(onServer(p));
        }
    }

    // A user without roles gets BasicUpgradeUIV2 before the unlisted gate would apply.
    [Fact]
    public void userWithoutRoles_getsBasicUpgrade_first() {
        using (startServers(user)) {
            setRoles(email, new JsonArray());
            startAppAndLogIn();
            clickUploadOfUnlistedProject("Level 3");
            Assert.True(Engine.RunUntil(() => find("button-contact-us") != null, 10));
            Assert.Null(find("button-upload-public"));
            Assert.Empty(Directory.GetDirectories(Path.Combine(serverData, "backend", "projects")));
        }
    }

    // A paid role lets the project go up unlisted without a prompt; the server refuses unlisted from a basic user.
    [Fact]
    public void paidUser_uploadsUnlisted_whileTheServerRefusesItToABasicUser() {
        using (startServers(user.Concat(new[] { "--user", "bob@site.example:pw2:Bob" }).ToArray())) {
            setRoles(email, new JsonArray("user_role_pro"));
            startAppAndLogIn();
            var p = clickUploadOfUnlistedProject("Level 4");
            Assert.True(Engine.RunUntil(() => p.isStatusSynced() && onServer(p), 30));
            Assert.Null(find("button-upload-public"));
            Assert.Equal("unlisted", (string)serverProject(p.id)["accessLevel"]);
            var bob = webSession("bob@site.example", "pw2");
            var refused = post(bob, "v2/projects", new JsonObject { ["name"] = "X", ["accessLevel"] = "unlisted", ["fileUrl"] = serverProject(p.id)["fileUrl"].ToString() });
            Assert.Equal("save_accesslevel_error", (string)refused["error_v2"]);
        }
    }

    // The owner of a collaboration plan fills the UploadProjectUIV2 form for a new project; the area left comes from
    // the company's usage (its total less the area of its projects).
    [Fact]
    public void collabOwner_newProject_fillsTheForm_andIsWarnedAboutTheAreaLeft() {
        using (startServers(user)) {
            setRoles(email, new JsonArray("user_role_fm"), new JsonArray(new JsonObject { ["id"] = "c7", ["name"] = "Builders", ["role"] = "COMPANY_MANAGER", ["sqftTotal"] = 1000 }));
            startAppAndLogIn();
            var web = webSession(email, password);
            post(web, "v3/dashboard/company/c7/project", new JsonObject { ["name"] = "Old site", ["groupId"] = "g1", ["sqft"] = 400 });
            var p = newProject("Level 5");
            clickUploadInDetails(p);
            Assert.True(Engine.RunUntil(() => find("input-projArea") != null, 10));
            var form = RenraVo.SimpleUi.SimpleUiScreen.getOrAddScreen("MainScreen").getCurrentUiModifier();
            var areaLeft = form.GetType().GetField("sqftLeftOnline", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.True(Engine.RunUntil(() => (long)areaLeft.GetValue(form) != -1, 10)); // the area left arrives
            type("input-projArea", "700");
            type("input-projAddress", "1 Harbour Road");
            click("button-upload");
            Assert.True(Engine.RunUntil(() => find("DialogText") != null, 5));
            Assert.StartsWith("You don't have enough available sq. ft in your subscription", textOf("DialogText"));
            click("ConfirmButton");
            Assert.True(Engine.RunUntil(() => p.isStatusSynced() && onServer(p), 30));
            Assert.Equal(700, (long)serverProject(p.id)["sqrftUse"]);
            Assert.Equal("1 Harbour Road", (string)serverProject(p.id)["address"]);
        }
    }

    // A save made from an older version of a project without collaboration: the server rejects it for a merge and
    // UpgradeCollabProjectUI offers the upgrade or one of the two versions; KEEP MY VERSION saves over the online one.
    [Fact]
    public void staleSaveOfADefaultProject_getsUpgradeCollabPrompt_andKeepMyVersionSaves() {
        using (startServers(user)) {
            startAppAndLogIn();
            var p = newProject("Level 6");
            Assert.True(upload(p));
            var online = serverProject(p.id);
            online["name"] = "Changed on the web";
            System.Threading.Thread.Sleep(1000 - System.DateTime.Now.Millisecond + 10);
            saveOnWeb(webSession(email, password), online);
            p.setStatus(HoloStatus.PENDING_UPLOAD);
            p.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);
            bool? done = null;
            p.startUploadingJWProject(ok => done = ok);
            Assert.True(Engine.RunUntil(() => find("KeepMyVersion") != null, 20));
            Assert.NotNull(find("UpgradeProjectToCollaboration"));
            click("KeepMyVersion");
            Assert.True(Engine.RunUntil(() => find("ConfirmButton") != null, 5));
            Assert.Equal("DELETE ONLINE CHANGES", textOf("CallToActionText"));
            click("ConfirmButton");
            Assert.True(Engine.RunUntil(() => serverHistory(p.id).Count == 3, 30));
            Assert.Equal(p.name, (string)serverProject(p.id)["name"]);
        }
    }

    // A user in several groups of a company: the server asks for the group (ChooseGroupUi); the project is made there.
    [Fact]
    public void userInSeveralGroups_choosesTheGroup() {
        using (startServers(user)) {
            setRoles(email, new JsonArray("user_role_basic"), new JsonArray(new JsonObject { ["id"] = "c9", ["name"] = "Builders", ["role"] = "PROJECT_MANAGER",
                ["groups"] = new JsonArray(new JsonObject { ["id"] = "g1", ["name"] = "North" }, new JsonObject { ["id"] = "g2", ["name"] = "South" }) }));
            startAppAndLogIn();
            var p = newProject("Level 7");
            p.setStatus(HoloStatus.PENDING_UPLOAD);
            p.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);
            p.startUploadingJWProject();
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Dropdown>().Any(d => d.options.Any(o => o.text == "South")), 20));
            var dropdown = UnityEngine.Object.FindObjectsOfType<Dropdown>().First(d => d.options.Any(o => o.text == "South"));
            dropdown.value = dropdown.options.FindIndex(o => o.text == "South");
            click("CONTINUE");
            Assert.True(Engine.RunUntil(() => p.isStatusSynced() && onServer(p), 20));
            Assert.Equal("g2", (string)serverProject(p.id)["groupId"]);
            Assert.Equal("c9", (string)serverProject(p.id)["companyId"]);
        }
    }
}
