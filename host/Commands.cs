// The typed commands of the start: click/down/up/drag/type PATH, send PATH METHOD [TEXT] (a native plug-in's
// SendMessage), key NAME, wait SECONDS, show [PATH], quit; the mouse: mouse X Y (move), press/release BUTTON,
// scroll DELTA; where PATH (world position and rotation); ar ... (the AR device, MainScene.AR.cs); touch begin X Y,
// touch move X Y, touch end (a finger on the screen itself, which the screen's TouchArea receives as on the phone).
// A pointer held on a UI element by down / drag / up is a finger on the screen too (Input.touches).
// PATH is a "/"-separated path of object names from a scene root, as GameObject.Find takes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Commands
{
    readonly TextWriter m_out;
    public bool QuitRequested { get; private set; }
    readonly Dictionary<GameObject, int> m_fingers = new Dictionary<GameObject, int>(); // the finger held on each UI element

    public Commands(TextWriter output) { m_out = output; }

    // Runs one command; returns the seconds the loop should wait before the next one. An exception that the game's
    // code throws is logged and the run goes on, as Unity's event system does.
    public float Execute(string line)
    {
        try { return Run(line); }
        catch (Exception e) { Debug.LogException(e); return 0f; }
    }

    float Run(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return 0f;
        int space = line.IndexOf(' ');
        string verb = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        switch (verb)
        {
            case "quit": QuitRequested = true; return 0f;
            case "wait": return float.Parse(rest, CultureInfo.InvariantCulture);
            case "show": m_out.Write(Show(rest)); return 0f;
            case "key": Input.SetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); return 0f;
            case "mouse":
                string[] mxy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Input.SetMousePosition(new Vector3(float.Parse(mxy[0], CultureInfo.InvariantCulture), float.Parse(mxy[1], CultureInfo.InvariantCulture), 0f));
                return 0f;
            case "press": Input.SetMouseButton(int.Parse(rest), true); return 0f;
            case "release": Input.SetMouseButton(int.Parse(rest), false); return 0f;
            case "ar": m_out.Write(MainScene.ARCommand(rest)); return 0f;
            case "scroll": Input.SetMouseScrollDelta(new Vector2(0f, float.Parse(rest, CultureInfo.InvariantCulture))); return 0f;
            case "touch": Touch(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)); return 0f;
        }
        string path = rest, arg = "";
        if (verb == "type" || verb == "drag" || verb == "send")
        {
            int s = rest.IndexOf(' ');
            path = s < 0 ? rest : rest.Substring(0, s);
            arg = s < 0 ? "" : rest.Substring(s + 1);
        }
        GameObject go = Find(path);
        if (go == null) { m_out.WriteLine("no active object at " + path); return 0f; }
        var data = new PointerEventData(null) { position = ScreenPosition(go) };
        switch (verb)
        {
            case "click":
                foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
                foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
                foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
                break;
            case "down":
                Input.SetTouch(Finger(go), TouchPhase.Began, data.position);
                foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
                break;
            case "up":
                Input.SetTouch(Finger(go), TouchPhase.Ended, data.position);
                foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
                break;
            case "drag":
                data.position = Point(arg.Split(' ', StringSplitOptions.RemoveEmptyEntries), 0);
                Input.SetTouch(Finger(go), TouchPhase.Moved, data.position);
                foreach (var h in go.GetComponents<IDragHandler>()) h.OnDrag(data);
                break;
            case "type":
                var input = go.GetComponent<TMP_InputField>();
                var slider = go.GetComponent<Slider>();
                if (input != null)
                {
                    input.text = arg;
                    input.OnDeselect(data);
                }
                else if (slider != null) slider.value = float.Parse(arg, CultureInfo.InvariantCulture);
                else m_out.WriteLine("nothing to type into at " + path);
                break;
            case "send":
                int m = arg.IndexOf(' ');
                go.SendMessage(m < 0 ? arg : arg.Substring(0, m), m < 0 ? null : arg.Substring(m + 1));
                break;
            case "where": m_out.WriteLine(path + " at " + go.transform.position + " turned " + go.transform.eulerAngles); break;
            default: m_out.WriteLine("unknown command " + verb); break;
        }
        return 0f;
    }

    int Finger(GameObject go)
    {
        if (!m_fingers.TryGetValue(go, out int finger)) m_fingers[go] = finger = m_fingers.Count + 1;
        return finger;
    }

    static Vector2 Point(string[] words, int at) => new Vector2(float.Parse(words[at], CultureInfo.InvariantCulture), float.Parse(words[at + 1], CultureInfo.InvariantCulture));

    // Finger 0 on the screen itself: a touch, and pointer events to the active TouchArea that covers the screen.
    static void Touch(string[] words)
    {
        TouchPhase phase = words[0] == "begin" ? TouchPhase.Began : words[0] == "move" ? TouchPhase.Moved : TouchPhase.Ended;
        Vector2 at = phase == TouchPhase.Ended ? Input.touches.FirstOrDefault(t => t.fingerId == 0).position : Point(words, 1);
        Input.SetTouch(0, phase, at);
        var data = new PointerEventData(null) { position = at };
        foreach (var area in UnityEngine.Object.FindObjectsOfType<EventTrigger>())
            if (area.name == "TouchArea")
            {
                if (phase == TouchPhase.Began) area.OnPointerDown(data);
                else if (phase == TouchPhase.Ended) area.OnPointerUp(data);
                else area.OnDrag(data);
            }
    }

    // As GameObject.Find; one segment "Name[i]" picks the i-th active child (or scene root) of that name (from 0, as
    // `show` lists them), for the copies a script instantiates under one parent.
    public static GameObject Find(string path)
    {
        int b = path.IndexOf('['), slash = b < 0 ? -1 : path.LastIndexOf('/', b);
        if (b < 0) return GameObject.Find(path);
        int e = path.IndexOf(']', b), n = int.Parse(path.Substring(b + 1, e - b - 1), CultureInfo.InvariantCulture);
        var parent = slash < 0 ? null : GameObject.Find(path.Substring(0, slash));
        string name = path.Substring(slash + 1, b - slash - 1), rest = path.Substring(e + 1).TrimStart('/');
        var children = slash < 0 ? Roots().Select(r => r.transform) : parent != null ? parent.transform.Cast<Transform>() : Enumerable.Empty<Transform>();
        foreach (Transform c in children)
            if (c.gameObject.activeSelf && c.name == name && n-- == 0)
                return rest.Length == 0 ? c.gameObject : c.Find(rest) is Transform t && t.gameObject.activeInHierarchy ? t.gameObject : null;
        return null;
    }

    static IEnumerable<GameObject> Roots()
    {
        for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
            foreach (var root in UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects())
                yield return root;
    }

    static Vector2 ScreenPosition(GameObject go)
    {
        var cam = Camera.main;
        if (go.GetComponent<RectTransform>() != null || cam == null) return go.transform.position;
        return cam.WorldToScreenPoint(go.transform.position);
    }

    // The active objects under PATH (every scene root when empty) with their texts, one a line, indented.
    public static string Show(string path)
    {
        var sb = new StringBuilder();
        if (path.Length > 0)
        {
            GameObject go = Find(path);
            if (go == null) return "no active object at " + path + "\n";
            Show(go.transform, 0, sb);
        }
        else
            foreach (var root in Roots())
                if (root.activeSelf) Show(root.transform, 0, sb);
        return sb.ToString();
    }

    static void Show(Transform t, int depth, StringBuilder sb)
    {
        sb.Append(' ', depth * 2).Append(t.name);
        var tmp = t.GetComponent<TMP_Text>();
        var text = t.GetComponent<Text>();
        var input = t.GetComponent<TMP_InputField>();
        var slider = t.GetComponent<Slider>();
        var button = t.GetComponent<Button>();
        if (tmp != null) sb.Append(" \"").Append(tmp.text).Append('"');
        if (text != null) sb.Append(" \"").Append(text.text).Append('"');
        if (t.GetComponent<TextMesh>() is TextMesh mesh) sb.Append(" \"").Append(mesh.text).Append('"');
        if (input != null) sb.Append(" [").Append(input.text).Append(']');
        if (slider != null) sb.Append(" =").Append(slider.value.ToString("0.##", CultureInfo.InvariantCulture));
        if (button != null && !button.interactable) sb.Append(" (disabled)");
        var image = t.GetComponent<Image>();
        if (image != null && image.sprite != null) sb.Append(" <").Append(image.sprite.name).Append('>');
        if (button != null && image != null && image.color != Color.white) sb.Append(" (tinted)");
        if (button == null && image != null && image.color != Color.white) sb.Append(' ').Append(image.color);
        if (t.GetComponent<Animator>() is Animator animator && animator.GetBool("Open")) sb.Append(" (open)");
        if (t.GetComponent<Renderer>() is Renderer renderer && renderer.sharedMaterial != null)
            foreach (var p in renderer.sharedMaterial.Floats) sb.Append(' ').Append(p.Key).Append('=').Append(p.Value.ToString("0.##", CultureInfo.InvariantCulture));
        sb.Append('\n');
        foreach (Transform child in t)
            if (child.gameObject.activeSelf) Show(child, depth + 1, sb);
    }
}
