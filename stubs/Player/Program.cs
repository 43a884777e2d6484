// Stand-in for the Unity player: hosts an entry MonoBehaviour on a new GameObject and runs frames (~60/s) until
// Application.Quit or `quit`. Commands from standard input run on the frame thread between frames (names may hold spaces
// except in type and pick; a name may also be a text shown; a click goes up to the nearest clickable parent, as a tap does):
// tree | click <name or path> (or <name>@<text shown>: the one next to that text) | type <name or path> <text> | pick <name or path> <index or text> | wait <N>[s] | quit
// | tap <x> <y> <name or path> (a tap at that screen point) | hold <name or path> (finger down; a long press once held
// for a while) | move <dx> <dy> <name or path> (moves the held finger by dx, dy and lifts it)
// | destroy <name or path> (deleting an object in the editor) | key <KeyCode> (a key pressed and released, e.g. key Escape). Input for the next frame: touch [<phase>,x,y[,dx,dy[,taps]] ...]
// (the fingers down; none = no finger) | mouse x y [down|up [button]] | axis <value> <axis name> | gyro <x> <y> <z> (attitude
// as Euler degrees) | compass <heading> | drag <name or path> dx,dy (a pointer drag of the object by dx,dy pixels, in 10 steps). A scene name that is no MonoBehaviour becomes an empty GameObject.
// An argument A+B puts the MonoBehaviours A and B on one GameObject. Arguments holding "://" are the URLs the app was opened with (Environment.GetCommandLineArgs), not scene names.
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
        // Class.field=value: an inspector value of the scene (or a static setting), set before the object wakes (a folder's FileX from its path)
        var values = args.Where(a => a.Contains("=")).ToList();
        args = args.Where(a => !a.Contains("=")).ToArray();
        if (args.Length < 1) { Console.Error.WriteLine("usage: Player <entry class name> [more classes of the scene]"); return 2; }
        // A+B: one GameObject carrying several MonoBehaviours (added in this order), as a scene object may
        var joined = args.Select(a => a.Split('+')).ToArray();
        args = joined.Select(j => j[0]).ToArray();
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

        Engine.Post(() => { // the further MonoBehaviours of A+B, at the start of the first frame
            for (int i = 0; i < args.Length; i++)
                foreach (var n in joined[i].Skip(1)) {
                    var t = types.FirstOrDefault(x => x.FullName == n) ?? types.FirstOrDefault(x => x.Name == n);
                    if (t == null) Console.Error.WriteLine("no MonoBehaviour named " + n);
                    else GameObject.Find(scene[i]?.Name ?? args[i]).AddComponent(t);
                }
        });

        Engine.realTime = true;
        for (int i = 0; i < args.Length; i++)
            if (scene[i] == null) new GameObject(args[i]); else addWithValues(new GameObject(scene[i].Name), scene[i], values);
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
                var press = new PointerEventData(EventSystem.current) { pointerEnter = go }; // pressed and released on go
                ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, press, ExecuteEvents.pointerDownHandler);
                ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(go, press, ExecuteEvents.pointerUpHandler);
                go = ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(go, press, ExecuteEvents.pointerClickHandler) ?? go;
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
            case "touch":
                Input.simulateTouches((arg + " " + rest).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(f => {
                    var v = f.Split(',');
                    float n(int i) => v.Length > i ? float.Parse(v[i], System.Globalization.CultureInfo.InvariantCulture) : 0f;
                    return new Touch { phase = Enum.Parse<TouchPhase>(v[0], true), position = new Vector2(n(1), n(2)), deltaPosition = new Vector2(n(3), n(4)), tapCount = v.Length > 5 ? (int)n(5) : 1 };
                }).ToArray());
                break;
            case "mouse": {
                var v = (arg + " " + rest).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Input.mousePosition = new Vector3(float.Parse(v[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(v[1], System.Globalization.CultureInfo.InvariantCulture), 0);
                if (v.Length > 2) Input.simulateMouseButton(v.Length > 3 ? int.Parse(v[3]) : 0, v[2] == "down");
                break;
            }
            case "axis":
                Input.simulateAxis(rest, float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "gyro": {
                var v = (arg + " " + rest).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                Input.gyro.attitude = Quaternion.Euler(v[0], v[1], v[2]);
                break;
            }
            case "compass":
                Input.compass.trueHeading = Input.compass.magneticHeading = float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);
                break;
            case "drag": {
                var q = (arg + " " + rest).Trim();
                var go = find(q.Substring(0, q.LastIndexOf(' ')));
                var d = q.Substring(q.LastIndexOf(' ') + 1).Split(',').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                if (go == null) { Console.WriteLine("not found: " + q); break; }
                var cam = Camera.main;
                Vector3 start = cam != null && go.GetComponent<RectTransform>() == null ? cam.WorldToScreenPoint(go.transform.position) : Input.mousePosition;
                start.z = 0;
                var e = new PointerEventData(EventSystem.current) { position = start, pressPosition = start, dragging = true };
                Input.mousePosition = start;
                ExecuteEvents.ExecuteHierarchy<IBeginDragHandler>(go, e, ExecuteEvents.beginDragHandler);
                for (int i = 1; i <= 10; i++) {
                    Input.mousePosition = start + new Vector3(d[0], d[1], 0) * (i / 10f);
                    e.delta = new Vector2(d[0], d[1]) / 10f;
                    e.position = Input.mousePosition;
                    ExecuteEvents.ExecuteHierarchy<IDragHandler>(go, e, ExecuteEvents.dragHandler);
                }
                ExecuteEvents.ExecuteHierarchy<IEndDragHandler>(go, e, ExecuteEvents.endDragHandler);
                Console.WriteLine("dragged " + path(go.transform) + " to " + go.transform.position);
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
            case "tap":
            case "hold":
            case "move": {
                var words = cmd.Split(new[] { ' ' }, parts[0] == "hold" ? 2 : 4, StringSplitOptions.RemoveEmptyEntries);
                var go = find(words[words.Length - 1]);
                if (go == null || words.Length < (parts[0] == "hold" ? 2 : 4)) { Console.WriteLine("not found: " + cmd); break; }
                var e = new PointerEventData(EventSystem.current) { pointerPress = go, pointerEnter = go };
                if (parts[0] == "hold") {
                    ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, e, ExecuteEvents.pointerDownHandler);
                    Console.WriteLine("holding " + path(go.transform));
                    break;
                }
                var v = new Vector2(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture));
                if (parts[0] == "tap") {
                    e.position = e.pressPosition = v;
                    ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, e, ExecuteEvents.pointerDownHandler);
                    ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(go, e, ExecuteEvents.pointerUpHandler);
                    go = ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(go, e, ExecuteEvents.pointerClickHandler) ?? go;
                    Console.WriteLine("tapped " + path(go.transform) + " at " + v.x + " " + v.y);
                } else {
                    e.delta = v;
                    ExecuteEvents.ExecuteHierarchy<IBeginDragHandler>(go, e, ExecuteEvents.beginDragHandler);
                    ExecuteEvents.ExecuteHierarchy<IDragHandler>(go, e, ExecuteEvents.dragHandler);
                    ExecuteEvents.ExecuteHierarchy<IEndDragHandler>(go, e, ExecuteEvents.endDragHandler);
                    ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(go, e, ExecuteEvents.pointerUpHandler);
                    Console.WriteLine("dragged " + path(go.transform) + " by " + v.x + " " + v.y);
                }
                break;
            }
            case "choose": // what the user picks in the next file dialog (paths split by |)
                SFB.StandaloneFileBrowser.chosen.Enqueue((arg + " " + rest).Trim().Split('|'));
                break;
            case "key": {
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true);
                Input.simulateKey(key, true);
                Input.simulateKey(key, false);
                Console.WriteLine("pressed " + key);
                break;
            }
            case "network": // the device's connection: wifi, data (carrier) or none
                Application.internetReachability = arg == "wifi" ? NetworkReachability.ReachableViaLocalAreaNetwork
                    : arg == "data" ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.NotReachable;
                Console.WriteLine("network " + Application.internetReachability);
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("unknown command: " + parts[0]);
                break;
        }
    }

    static void addWithValues(GameObject go, Type type, List<string> values) {
        var own = values.Where(v => v.StartsWith(type.Name + ".")).ToList();
        if (own.Count == 0) { go.AddComponent(type); return; }
        go.SetActive(false);
        var c = go.AddComponent(type);
        foreach (var v in own) {
            int eq = v.IndexOf('=');
            var f = type.GetField(v.Substring(type.Name.Length + 1, eq - type.Name.Length - 1), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null) Console.Error.WriteLine("no field: " + v.Substring(0, eq));
            else f.SetValue(c, fieldValue(v.Substring(eq + 1), f.FieldType));
        }
        go.SetActive(true);
    }

    // A value as the inspector holds it: converted, or made by the type's constructor from a string (e.g. a folder's FileX)
    static object fieldValue(string text, Type type) {
        if (typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        var k = type.GetConstructors().First(x => x.GetParameters().Length > 0 && x.GetParameters()[0].ParameterType == typeof(string) && x.GetParameters().Skip(1).All(p => p.IsOptional));
        return k.Invoke(new object[] { text }.Concat(k.GetParameters().Skip(1).Select(p => p.DefaultValue)).ToArray());
    }

    static IEnumerable<Transform> roots() {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
    }

    static string path(Transform t) { return t.parent == null ? t.name : path(t.parent) + "/" + t.name; }

    // Active objects whose name or path (or path suffix) is q, else one showing the text q; the most recently created wins.
    // "<name or path>@<text>": the one next to the text shown (in the nearest enclosing object holding both), e.g. a row's checkbox.
    static GameObject find(string q) {
        int at = q.LastIndexOf('@');
        var near = at > 0 ? UnityEngine.Object.FindObjectsOfType<Text>().LastOrDefault(t => t.text == q.Substring(at + 1))?.transform : null;
        for (var a = near; a != null; a = a.parent) {
            string n = q.Substring(0, at);
            var hit = a.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == n || path(t).EndsWith("/" + n));
            if (hit != null) return hit.gameObject;
        }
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
        if (t.GetComponent<Camera>() != null) info.Add("rotation=" + t.rotation.eulerAngles); // where the view looks
        Console.WriteLine(new string(' ', depth * 2) + t.name + (info.Count > 0 ? " " + string.Join(" ", info) : ""));
        foreach (Transform child in t) print(child, depth + 1);
    }
}
