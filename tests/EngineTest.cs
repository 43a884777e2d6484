// Shared test setup: one data folder per test run, a fresh engine and a MainThread per test, click/find helpers.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest
{
    protected static readonly string dataDir = Path.Combine(Path.GetTempPath(), "renravo-tests-" + Guid.NewGuid().ToString("N"));

    static EngineTest() { Environment.SetEnvironmentVariable("UNITY_DATA_DIR", dataDir); }

    protected EngineTest() {
        Engine.Reset();
        MainThread.getInstance();
    }

    protected static GameObject find(string name) {
        return UnityEngine.Object.FindObjectsOfType<Transform>().LastOrDefault(t => t.name == name)?.gameObject;
    }

    // Clicks the nearest clickable object at or above the active Text showing `text` (or the named object).
    protected static void click(string textOrName) {
        var t = UnityEngine.Object.FindObjectsOfType<Text>().LastOrDefault(x => x.text == textOrName)?.transform ?? find(textOrName)?.transform;
        while (t != null && t.GetComponent<IPointerClickHandler>() == null) t = t.parent;
        Assert.True(t != null, "nothing clickable at " + textOrName);
        ExecuteEvents.Execute<IPointerClickHandler>(t.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    protected static string textOf(string name) { return find(name).GetComponent<Text>().text; }
}
