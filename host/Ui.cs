// Host-side builders for what a scene holds: objects, UI elements and the listeners a scene would wire.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Ui
{
    public static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(string name, GameObject parent, bool active = true) where T : Component
    {
        var go = Obj(name, parent, active);
        go.AddComponent<RectTransform>();
        return go.AddComponent<T>();
    }

    public static TextMeshProUGUI Label(string name, GameObject parent, string text = "")
    {
        var label = Add<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    // A button with an Image and a "Text" label child; onClick is the listener the scene would hold.
    public static Button Button(string name, GameObject parent, UnityAction onClick = null, string label = null, bool active = true)
    {
        var go = Obj(name, parent, active);
        go.AddComponent<RectTransform>();
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        if (label != null) Label("Text", go, label);
        return button;
    }
}
