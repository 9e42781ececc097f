// The track scenes (the scenes TrackDesc.SceneName names), made in code: a rectangular loop of 2*halfX by 2*halfZ metres
// around the origin, driven anticlockwise seen from above (east along the south side first). Ground collider with walls, spawn
// points behind the finish (also the online start positions), the LevelPath nodes, trigger checkpoints across the road
// (index 0 the finish) with bobbing markers, power crystals, arcade collectable spawns with the score board, the ContentFrame and the ActiveVehiclesTracker.
using UnityEngine;

public static class TrackScenes
{
    public static void Build(float halfX, float halfZ)
    {
        var ground = Ui.Obj("Ground").AddComponent<BoxCollider>();
        ground.center = new Vector3(0f, -0.5f, 0f);
        ground.size = new Vector3(2f * halfX + 30f, 1f, 2f * halfZ + 30f);
        for (int i = 0; i < 4; i++) // walls round the ground, on the wall layer
        {
            var wall = Ui.Obj("Wall" + i).AddComponent<BoxCollider>();
            wall.gameObject.layer = GameAssets.WallLayer;
            Vector3 side = i < 2 ? Vector3.right * (i == 0 ? 1f : -1f) : Vector3.forward * (i == 2 ? 1f : -1f);
            wall.center = new Vector3(side.x * (ground.size.x + 1f) * 0.5f, 1f, side.z * (ground.size.z + 1f) * 0.5f);
            wall.size = new Vector3(side.x != 0f ? 1f : ground.size.x + 2f, 2f, side.z != 0f ? 1f : ground.size.z + 2f);
        }

        var spawns = Ui.Obj("SpawnLocations").AddComponent<SpawnLocations>();
        for (int i = 0; i < 4; i++)
            Place(Ui.Obj("Spawn" + i, spawns.gameObject).AddComponent<UnityEngine.Networking.NetworkStartPosition>().gameObject, new Vector3(-3f * (1 + i / 2), 0.3f, -halfZ + (i % 2 == 0 ? -1.5f : 1.5f)), Vector3.right);

        var path = Ui.Obj("LevelPath").AddComponent<LevelPath>();
        var corners = new[] { new Vector3(0f, 0f, -halfZ), new Vector3(halfX, 0f, -halfZ), new Vector3(halfX, 0f, halfZ), new Vector3(-halfX, 0f, halfZ), new Vector3(-halfX, 0f, -halfZ) };
        for (int i = 0, n = 0; i < corners.Length; i++)
        {
            Ui.Obj("Node" + n++, path.gameObject).transform.position = corners[i];
            if (i > 0) Ui.Obj("Node" + n++, path.gameObject).transform.position = (corners[i] + corners[(i + 1) % corners.Length]) * 0.5f;
        }

        var checkpoints = Ui.Obj("Checkpoints").AddComponent<CheckpointManager>();
        var gates = new[] { new Vector3(0f, 0f, -halfZ), new Vector3(halfX, 0f, 0f), new Vector3(0f, 0f, halfZ), new Vector3(-halfX, 0f, 0f) };
        var dirs = new[] { Vector3.right, Vector3.forward, -Vector3.right, -Vector3.forward };
        for (int i = 0; i < gates.Length; i++)
        {
            var gate = Ui.Obj("Checkpoint" + i, checkpoints.gameObject);
            Place(gate, gates[i], dirs[i]);
            gate.AddComponent<Checkpoint>();
            gate.AddComponent<MeshRenderer>();
            var box = gate.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(12f, 3f, 1f);
            Ui.Obj("Marker", gate).AddComponent<CheckpointBobber>().transform.localPosition = Vector3.up * 3f;
        }

        foreach (var at in new[] { new Vector3(halfX * 0.5f, 0.3f, -halfZ), new Vector3(-halfX * 0.5f, 0.3f, halfZ) })
        {
            var giver = Ui.Obj("PowerGiver");
            giver.transform.position = at;
            giver.AddComponent<SphereCollider>().isTrigger = true;
            giver.AddComponent<PowerGiver>().ReadyParticles = Ui.Obj("Particles", giver).AddComponent<ParticleSystem>();
        }

        var arcade = Ui.Obj("Arcade").AddComponent<ArcadeCollectionManager>();
        var board = Ui.Obj("Board", arcade.gameObject).AddComponent<ArcadeScore>();
        board.Placement1Text = Ui.Label("First", board.gameObject);
        board.Placement2Text = Ui.Label("Second", board.gameObject);
        board.Placement3Text = Ui.Label("Third", board.gameObject);
        board.Placement4Text = Ui.Label("Fourth", board.gameObject);
        foreach (var at in new[] { new Vector3(halfX, 0.5f, -halfZ * 0.5f), new Vector3(halfX * 0.5f, 0.5f, halfZ), new Vector3(-halfX, 0.5f, halfZ * 0.5f) })
        {
            var spawn = Ui.Obj("CollectableSpawn", arcade.gameObject).AddComponent<ArcadeCollectableSpawn>();
            spawn.transform.position = at;
            spawn.CollectablePrefab = GameAssets.Collectable;
        }

        var frame = Ui.Obj("ContentFrame");
        frame.transform.localScale = Vector3.one * (2f * halfX + 6f); // the cube round the track that the AR placement cube stands for
        frame.transform.position = new Vector3(0f, halfX + 3f, 0f);
        frame.AddComponent<MeshRenderer>();
        frame.AddComponent<ContentFrame>();
        Ui.Obj("Vehicles").AddComponent<ActiveVehiclesTracker>();
        MainScene.AddTrackAudio(halfX, halfZ);
    }

    // A speaker beside the road that jumps up while a car drives through the trigger in front of it (SpeakerJumpTrigger).
    public static void SpeakerJump(Vector3 at)
    {
        var trigger = Ui.Obj("SpeakerJump").AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(4f, 2f, 4f);
        trigger.transform.position = at;
        var jump = trigger.gameObject.AddComponent<SpeakerJumpTrigger>();
        jump.boomboxSpeaker = Ui.Obj("Speaker");
        jump.boomboxSpeaker.transform.position = at + new Vector3(0f, 0f, 4f);
        jump.boomboxSpeaker.AddComponent<Rigidbody>().isKinematic = true;
        jump.boopPositionCharge = Ui.Obj("SpeakerCharge");
        jump.boopPositionCharge.transform.position = at + new Vector3(0f, -0.3f, 4f);
        jump.boopPositionUp = Ui.Obj("SpeakerUp");
        jump.boopPositionUp.transform.position = at + new Vector3(0f, 1.5f, 4f);
    }

    static void Place(GameObject go, Vector3 position, Vector3 forward)
    {
        go.transform.position = position;
        go.transform.rotation = Quaternion.LookRotation(forward);
    }
}
