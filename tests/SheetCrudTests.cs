// A project's sheets as a CRUD list (JWSheetCRUDUI, as TestFloorplanCRUDList starts it): one removed, then the HUD on the sheets.
using System.Linq;
using GalroLia;
using GalroLia.UI;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SheetCrudTests : EngineTest
{
    static int shown(string text) { return Object.FindObjectsOfType<Text>().Count(t => t.text == text); }

    static void tick(string sheet) {
        var row = Object.FindObjectsOfType<Text>().Single(t => t.text == sheet).transform.parent.parent; // its checkbox
        UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IPointerClickHandler>(row.GetComponentInChildren<Toggle>().gameObject,
            new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Engine.RunFrames(2);
    }

    [Fact]
    public void sheetList_removesASheet_andOpensTheHud() {
        new GameObject("TestFloorplanCRUDList").AddComponent<TestFloorplanCRUDList>();
        Engine.RunFrames(5);
        var main = SimpleUiScreen.getOrAddScreen("MainScreen");
        Assert.IsType<JWSheetCRUDUI>(main.getCurrentScreenAndUi().first);
        Assert.Equal(1, shown("Available Sheets"));
        Assert.Equal(1, shown("49"));

        tick("7");
        click("Delete");
        Engine.RunFrames(2);
        Assert.Equal(0, shown("7")); // gone from the list too
        Assert.Equal(1, shown("49"));
        var caption = Object.FindObjectsOfType<Text>().Single(t => t.text == "Available Sheets");
        clickOn(caption.transform.parent.parent.GetChild(1).gameObject); // its search icon
        caption.GetComponent<InputField>().text = "9"; // part of a name
        Engine.RunFrames(3);
        Assert.Equal(1, shown("49"));
        Assert.Equal(0, shown("0"));
        caption.GetComponent<InputField>().text = "";
        Engine.RunFrames(3);
        tick("0");
        click("Select");
        Assert.True(Engine.RunUntil(() => main.getCurrentScreenAs<VelvatroFloorplanHudV3>() != null, 10));
        Assert.Equal("0", textOf("SheetNameCaption"));

        click("SheetsButton");
        Engine.RunFrames(3);
        var sheets = Object.FindObjectsOfType<Transform>().Where(t => t.name == "SheetName").Select(t => t.GetComponent<Text>().text).ToList();
        Assert.Equal(49, sheets.Count);
        Assert.DoesNotContain("7", sheets);
    }
}
