// Message ids of the match (room) level that the Quickplay server sends besides NetMsg's.
public static class Match
{
    public enum MsgTypes
    {
        JoinFail = 45,  // room full: same id as UNet's MsgType.LobbyAddPlayerFailed; the client registers no handler for it
        EndRace = 70,   // forced end-race timer (NetMsg.ForcedEndRace), started when the first player finishes
    }
}
