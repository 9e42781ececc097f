/*
 * Networked lobby player component that carries no synchronized state: serialization writes
 * nothing and reports no change, and deserialization reads nothing.
 */
using UnityEngine;
using UnityEngine.Networking;

public class QuickplayLobbyPlayer : NetworkBehaviour
{
    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool dirty = false;

        return dirty;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
}
