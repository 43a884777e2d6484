// The app's UI test scenes, started as in their scenes.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UiSceneTests : EngineTest
{
    static Text[] rows() { return Object.FindObjectsOfType<Text>().Where(t => t.name == "Caption" && int.TryParse(t.text, out _)).ToArray(); }

    [Fact]
    public void testFloorplanCRUDList_deletedSheetsLeaveTheList() {
        new GameObject("Scene").AddComponent<TestFloorplanCRUDList>();
        Engine.RunFrames(3);
        foreach (var sheet in new[] { "3", "5" }) {
            var toggle = rows().Single(t => t.text == sheet).transform.parent.parent.GetComponentInChildren<Toggle>();
            ExecuteEvents.Execute<IPointerClickHandler>(toggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Engine.RunFrames(2);
        }
        click("Delete");
        Engine.RunFrames(3);
        Assert.Equal(48, rows().Length);
        Assert.DoesNotContain(rows(), t => t.text == "3" || t.text == "5");
    }
}
