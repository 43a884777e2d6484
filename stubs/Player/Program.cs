// Stand-in for the Unity player: hosts an entry MonoBehaviour on a new GameObject and runs frames (~60/s) until
// Application.Quit or `quit`. Commands from standard input run on the frame thread between frames (names may hold spaces
// except in type and pick; a name may also be a text shown; a click goes up to the nearest clickable parent, as a tap does):
// tree | click <name or path> | type <name or path> <text> | pick <name or path> <index or text> | wait <N>[s] | quit
// | destroy <name or path> (deleting an object in the editor). A scene name that is no MonoBehaviour becomes an empty GameObject.
// Arguments holding "://" are the URLs the app was opened with (Environment.GetCommandLineArgs), not scene names.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
    static int waitFrames;
    static float waitUntil;
    static volatile bool eof;

    static int Main(string[] args) {
        args = args.Where(a => !a.Contains("://")).ToArray();
        if (args.Length < 1) { Console.Error.WriteLine("usage: Player <entry class name> [more classes of the scene]"); return 2; }
        foreach (var name in new[] { "RenraVo", "GalroLia" })
            try { Assembly.Load(name); } catch (Exception e) { Console.Error.WriteLine("cannot load " + name + ": " + e.Message); }
        var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }).Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract).ToList();
        var scene = args.Select(n => types.FirstOrDefault(t => t.FullName == n) ?? types.FirstOrDefault(t => t.Name == n)).ToList();
        for (int i = 0; i < args.Length; i++)
            if (scene[i] == null) Console.Error.WriteLine("no MonoBehaviour named " + args[i] + ": the scene holds an empty GameObject of that name");
        Directory.CreateDirectory(Application.rootFolder);
        Console.Error.WriteLine("data folder: " + Application.rootFolder);

        var commands = new ConcurrentQueue<string>();
        new Thread(() => {
            string line;
            while ((line = Console.In.ReadLine()) != null) commands.Enqueue(line);
            eof = true;
        }) { IsBackground = true }.Start();

        Engine.realTime = true;
        for (int i = 0; i < args.Length; i++)
            if (scene[i] == null) new GameObject(args[i]); else new GameObject(scene[i].Name).AddComponent(scene[i]);
        while (!Engine.quitRequested) {
            Engine.Frame();
            if (waitFrames > 0) { waitFrames--; continue; }
            if (Time.time < waitUntil) continue;
            if (commands.TryDequeue(out var cmd)) {
                try { run(cmd.Trim()); } catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            } else if (eof && Console.IsInputRedirected) break;
        }
        return 0;
    }

    static void run(string cmd) {
        var parts = cmd.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        string arg = parts.Length > 1 ? parts[1] : "", rest = parts.Length > 2 ? parts[2] : "";
        switch (parts[0]) {
            case "tree":
                foreach (var t in roots()) print(t, 0);
                break;
            case "click": {
                var go = find((arg + " " + rest).Trim());
                if (go == null) { Console.WriteLine("not found: " + (arg + " " + rest).Trim()); break; }
                go = ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler) ?? go;
                Console.WriteLine("clicked " + path(go.transform));
                break;
            }
            case "type": {
                var field = find(arg)?.GetComponent<InputField>();
                if (field == null) { Console.WriteLine("no input field: " + arg); break; }
                field.text = rest;
                field.onEndEdit.Invoke(field.text);
                Console.WriteLine("typed into " + path(field.transform));
                break;
            }
            case "pick": {
                var dropdown = find(arg)?.GetComponent<Dropdown>();
                if (dropdown == null) { Console.WriteLine("no dropdown: " + arg); break; }
                int index = int.TryParse(rest, out var i) ? i : dropdown.options.FindIndex(o => o.text == rest);
                if (index < 0 || index >= dropdown.options.Count) { Console.WriteLine("no option: " + rest); break; }
                dropdown.value = index;
                Console.WriteLine("picked " + dropdown.options[index].text);
                break;
            }
            case "fields": { // the inspector's view: public and [SerializeField] fields of each project component
                var go = find((arg + " " + rest).Trim());
                if (go == null) { Console.WriteLine("not found: " + (arg + " " + rest).Trim()); break; }
                foreach (var c in go.GetComponents<MonoBehaviour>())
                    foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                            Console.WriteLine(c.GetType().Name + "." + f.Name + " = " + f.GetValue(c));
                break;
            }
            case "wait":
                if (arg.EndsWith("s")) waitUntil = Time.time + float.Parse(arg.TrimEnd('s'), System.Globalization.CultureInfo.InvariantCulture);
                else waitFrames = int.Parse(arg);
                break;
            case "destroy": {
                var go = find((arg + " " + rest).Trim());
                if (go == null) { Console.WriteLine("not found: " + (arg + " " + rest).Trim()); break; }
                Console.WriteLine("destroyed " + path(go.transform));
                UnityEngine.Object.Destroy(go);
                break;
            }
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("unknown command: " + parts[0]);
                break;
        }
    }

    static IEnumerable<Transform> roots() {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
    }

    static string path(Transform t) { return t.parent == null ? t.name : path(t.parent) + "/" + t.name; }

    // Active objects whose name or path (or path suffix) is q, else one showing the text q; the most recently created wins.
    static GameObject find(string q) {
        return UnityEngine.Object.FindObjectsOfType<Transform>().LastOrDefault(t => t.name == q || path(t) == q || path(t).EndsWith("/" + q))?.gameObject
            ?? UnityEngine.Object.FindObjectsOfType<Text>().LastOrDefault(t => t.text == q)?.gameObject;
    }

    static void print(Transform t, int depth) {
        if (!t.gameObject.activeInHierarchy) return;
        var info = new List<string>();
        var text = t.GetComponent<Text>();
        if (text != null) info.Add("\"" + text.text + "\"");
        var input = t.GetComponent<InputField>();
        if (input != null) info.Add("input=\"" + input.text + "\"");
        var toggle = t.GetComponent<Toggle>();
        if (toggle != null) info.Add("isOn=" + toggle.isOn);
        var dropdown = t.GetComponent<Dropdown>();
        if (dropdown != null && dropdown.value < dropdown.options.Count) info.Add("selected=\"" + dropdown.options[dropdown.value].text + "\"");
        Console.WriteLine(new string(' ', depth * 2) + t.name + (info.Count > 0 ? " " + string.Join(" ", info) : ""));
        foreach (Transform child in t) print(child, depth + 1);
    }
}
