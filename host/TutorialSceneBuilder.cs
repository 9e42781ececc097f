// The tutorial scene, loaded additively by the main scene's Tutorial state (StateScene): TutorialScene with the
// player's vehicle (with an indicator that points at it off the content camera's view) and the objects shown only when the
// scene runs on its own; its Finish button ends the tutorial.
using UnityEngine;

public static class TutorialSceneBuilder
{
    public const string Name = "Tutorial";

    public static void Build()
    {
        var root = Ui.Obj("TutorialScene");
        var tutorial = root.AddComponent<TutorialScene>();
        tutorial.DisableDuringMainscene = Ui.Obj("Standalone", root);
        Ui.Label("Text", tutorial.DisableDuringMainscene, "Tutorial scene on its own");
        tutorial.PlayerVehicle = Ui.Obj("PlayerVehicle", root, false);
        MainScene.Indicator("VehicleIndicator", root, null).ObjectToTrack = tutorial.PlayerVehicle.transform;
        Ui.Label("Hint", root, "Drive through the gates, then finish.");
        Ui.Button("Finish", root, tutorial.OnFinished, "Finish");
    }
}
