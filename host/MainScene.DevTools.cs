// The developers' overlays of the main scene, hidden in release builds (DisableInRelease; `--dev` or DEBUG_BUILD=1
// makes a development build): line, text and dot renderers, the on-screen log, the frame counter, spectator mode,
// the skin picker (the skin raced) and buttons that open the developer scenes.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class MainScene
{
    public static GameObject DevTools;

    static partial void BuildDevTools()
    {
        DevTools = Ui.Obj("DevTools");
        DevTools.AddComponent<DisableInRelease>();
        Overlay("DebugRender", DevTools).AddComponent<DebugRender>().MaxLineCount = 1000;
        var text = Ui.Obj("DebugText", DevTools).AddComponent<DebugText>();
        text.TemplateText = Ui.Obj("Template", text.gameObject, false);
        text.TemplateText.AddComponent<TextMesh>();
        Overlay("DebugDots", DevTools).AddComponent<DebugDots>().MaxDotCount = 1000;
        var log = Ui.Add<Text>("Log", DevTools);
        var onScreen = log.gameObject.AddComponent<DebugLogOnScreen>();
        onScreen.Target = log;
        onScreen.MaxLineCount = 10;
        onScreen.IgnoreFilter = new[] { "[Analytics]" };
        onScreen.FocusFilter = new string[0];
        onScreen.HiliteFilter = new[] { "[OSM]" };
        Ui.Add<Text>("FPS", DevTools).gameObject.AddComponent<FPS>().SampleCount = 30;
        var spectator = Ui.Obj("Spectator", DevTools).AddComponent<SpectatorMode>();
        spectator.enabled = false;
        Ui.Button("SpectatorMode", DevTools, () => spectator.enabled = true, "Spectator mode");
        var skins = Ui.Obj("SkinSelect", DevTools).AddComponent<VehicleDevSkinSelect>();
        skins.LocalPlayerProxy = Proxy;
        skins.SkinNameText = Ui.Add<Text>("SkinName", skins.gameObject);
        Ui.Button("NextSkin", skins.gameObject, skins.NextSkin, "Next skin");
        Ui.Button("PreviousSkin", skins.gameObject, skins.PreviousSkin, "Previous skin");
        foreach (var scene in new[] { VehicleLabScene.Name, DevScenes.Samples, DevScenes.Matchmaker })
            Ui.Button(scene, DevTools, () => SceneManager.LoadSceneAsync(scene, LoadSceneMode.Single), scene);
    }

    // An object with the overlay mesh's filter and renderer (its material).
    public static GameObject Overlay(string name, GameObject parent = null)
    {
        var go = Ui.Obj(name, parent);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/VertexColor"));
        return go;
    }
}
