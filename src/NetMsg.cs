/*
 * Defines the network message ids and the payload classes sent between quickplay clients and the
 * server. Each payload class overrides Serialize and Deserialize as mirror images: fields are
 * written and read in the same order and types, so changing one side without the other breaks
 * every receiver. SyncTimeMsg also carries the clock-sync round trip: a client sends its own time,
 * and the server fills in its time and echoes the same message back. The nested Quickplay and Race
 * classes group payloads by phase, and Quickplay.MsgType repeats several of the numeric ids as an
 * enum.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;


public class NetMsg
{
    
    //Max ID of 128, can be 254 if we go down the compact message header path
    public const short StartIndex                   = 57;
    /// <summary>
    /// StartIndex and SyncTime share 57; ids then run up to 70 with 59 unused, so a new id must not
    /// reuse one of these values.
    /// </summary>
    public const short SyncTime                     = 57;
    public const short SlotInfo                     = 58;
    public const short JoinTimeout                  = 60;   //server rejected you because you didn't transition in time
    public const short PlayerTrackList              = 61;   //player's accepted tracks for pub random
    public const short TrackSelected                = 62;   //server -> client
    public const short CancelTrackSelected          = 63;   //server -> client
    public const short RequestStartRace             = 64;   //client -> server
    public const short ReadyToRace                  = 65;   //server -> client
    public const short StartRace                    = 66;   //server -> client - final sendout
    public const short FinishedRace                 = 67;   //submitted stats end of race should be delayed after 'countdown' time if you run out in the tunnel
    public const short EndRace                      = 68;
    public const short PowerUp                      = 69;   //a player got something neat
    public const short ForcedEndRace                = 70;   //end the race for the host too

    public class SyncTimeMsg : MessageBase
    {
        public float ClientTime;
        public float ServerTime;

        /// <summary>
        /// ServerTime is sent as 0 as a placeholder the server overwrites; if the client is not
        /// connected nothing is sent and no error is raised.
        /// </summary>
        public static void SendClientRequest(NetworkClient client, float clientTime)
        {
            var msg = new SyncTimeMsg();
            msg.ClientTime = clientTime;
            msg.ServerTime = 0;
            if(client.isConnected)
            client.Send(NetMsg.SyncTime, msg);
        }

        /// <summary>
        /// The echoed message keeps the client's original ClientTime, which lets the client compute
        /// round-trip time on arrival.
        /// </summary>
        public void SendServerResponse(NetworkConnection connection, float serverTime)
        {
            ServerTime = serverTime;
            connection.Send(NetMsg.SyncTime, this); //send back original with server time
        }

        /// <summary>
        /// Wire layout is two 4-byte floats, ClientTime first.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ClientTime);
            writer.Write(ServerTime);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ClientTime = reader.ReadSingle();
            ServerTime = reader.ReadSingle();
        }
    }

    //New msgs in the quickplay namespace
    public static class Quickplay
    {
        public enum MsgType
        {
            /// <summary>
            /// These values equal the NetMsg constants of the same meaning (60, 61, 62, 65-69), so
            /// either can be used to register the same handler.
            /// </summary>
            JOIN_TIMEOUT = 60,
            PLAYERTRACKLIST = 61,
            CONTENT_SELECTED = 62,
            READY_TO_RACE = 65,
            START_RACE = 66,
            FINISHED_RACE = 67,
            END_RACE = 68,
            POWER_UP = 69,
        }

        /// <summary>
        /// Tells clients that the player at UserIndex received the power named by PowerID; the
        /// string is written before the int.
        /// </summary>
        public class PowerUpMsg : MessageBase
        {
            //To:Client
            public string PowerID;
            public int UserIndex;
            public override void Deserialize(NetworkReader reader)
            {
                PowerID = reader.ReadString();
                UserIndex = reader.ReadInt32();
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(PowerID);
                writer.Write(UserIndex);
            }
        }

        /// <summary>
        /// Carries a single float; ForcedEndRaceTimeMsg reuses this layout unchanged.
        /// </summary>
        public class TimeMsg : MessageBase
        {
            public float TimeOnServer;
            public override void Deserialize(NetworkReader reader)
            {
                TimeOnServer = reader.ReadSingle();
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(TimeOnServer);
            }
        }

        /// <summary>
        /// Wire layout is slot byte, ID string, count byte, then all track id strings, then all
        /// preference floats, which is why Deserialize reads them in two separate loops.
        /// </summary>
        public class PlayerTrackListMsg : MessageBase
        {
            public byte PlayerLobbySlotIndex;
            public string ID;

            public string[] PlayerTrackIDs;
            public float[] PlayerTrackPreferences; //aligned with ids
            public override void Deserialize(NetworkReader reader)
            {
                PlayerLobbySlotIndex = reader.ReadByte();
                ID = reader.ReadString();
                byte numTracks = reader.ReadByte();
                // A zero count only logs a warning; the arrays come out empty and reading
                // continues normally.
                if( numTracks == 0)
                {
                    Debug.LogWarning("Zero Track Count");
                }

                // Preferences are indexed in step with PlayerTrackIDs, so entry i of one belongs
                // to entry i of the other.
                PlayerTrackIDs = new string[numTracks];
                PlayerTrackPreferences = new float[numTracks];
                for (int i = 0; i < numTracks; ++i)
                {
                    PlayerTrackIDs[i] = reader.ReadString();
                }
                for (int i = 0; i < numTracks; ++i)
                {
                    PlayerTrackPreferences[i] = reader.ReadSingle();
                }
            }

            /// <summary>
            /// The count sent is the shorter array's length cast to byte, so a length above 255
            /// wraps, e.g. 300 becomes 44.
            /// </summary>
            public override void Serialize(NetworkWriter writer)
            {
                //should never be > 255 length or so
                byte numTracks = (byte)Mathf.Min(PlayerTrackIDs.Length, PlayerTrackPreferences.Length);  
                writer.Write(PlayerLobbySlotIndex);
                writer.Write(ID);
                writer.Write(numTracks);
                foreach(var s in PlayerTrackIDs)
                {
                    writer.Write(s);
                }
                foreach (float f in PlayerTrackPreferences)
                {
                    writer.Write(f);
                }
            }
        }

        //specialized string message
        public class SelectedTrackMsg : StringMessage
        {
            /// <summary>
            /// TrackID is only a named view of StringMessage.value, so it is serialized by the base
            /// class.
            /// </summary>
            public string TrackID
            {
                get
                {
                    return value;
                }
                set
                {
                    this.value = value;
                }
            }

            /// <summary>
            /// Returns a new message holding the same TrackID string.
            /// </summary>
            public NetMsg.Quickplay.SelectedTrackMsg Clone()
            {
                return new NetMsg.Quickplay.SelectedTrackMsg() { TrackID = TrackID };
            }
        }

        public class ClientToServerEventMsg : IntegerMessage
        {
            /// <summary>
            /// Named view of IntegerMessage.value; the base class handles serialization.
            /// </summary>
            public int PlayerLobbySlotIndex
            {
                get
                {
                    return this.value;
                }
                set
                {
                    this.value = value;
                }
            }
        }

        /// <summary>
        /// Has no payload; the message id alone tells the client what happened.
        /// </summary>
        public class ServerToClientEventMsg : EmptyMessage
        {
        }

        public class ForcedEndRaceTimeMsg : TimeMsg
        {
        }
    }

    public class Race
    {
        /// <summary>
        /// Holds the network time the race starts at and the countdown length, both floats in that
        /// order.
        /// </summary>
        public class StartMsg : MessageBase
        {
            public float RaceNetworkStartTime;
            public float CountdownDuration;
            public override void Deserialize(NetworkReader reader)
            {
                this.RaceNetworkStartTime = reader.ReadSingle();
                this.CountdownDuration = reader.ReadSingle();
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(RaceNetworkStartTime);
                writer.Write(CountdownDuration);
            }
        }

        /// <summary>
        /// Sent by a client with its lobby slot as one byte and its elapsed race time as a float.
        /// </summary>
        public class ClientToServerEventMsg : MessageBase
        {
            public byte PlayerLobbySlotIndex;  //roomslot of the sender
            public float RaceElapsedTime;
            public override void Deserialize(NetworkReader reader)
            {
                PlayerLobbySlotIndex = reader.ReadByte();
                RaceElapsedTime = reader.ReadSingle();
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(PlayerLobbySlotIndex);
                writer.Write(RaceElapsedTime);
            }
        }
    }
}
