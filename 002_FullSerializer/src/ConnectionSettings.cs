public static class ConnectionSettings
{
    // * How many points a player should get/lose after a ranked duel
    public const int MMRGainSingleplayer = 10;

    /// <summary>
    /// Points per ranked multiplayer duel, versus 10 for singleplayer.
    /// </summary>
    public const int MMRGainMultiplayer = 25;

    // * Time in seconds before switching to singleplayer game mode
    public const float SwitchToSingleplayerTimeout = 30.0f;

    // * Time in seconds before a client may create a duel room in case no one connects to it.
    // * If a multiplayer duel does not start within this time then this client will switch to singleplayer duel game mode
    public const float FindDuelTimeout = 10.0f;

    // * Time in seconds before a challenge request will time out
    public const float ChallengeDuelTimeout = 10f;

    // * Time in seconds of latency between two players that's deemed OK for gameplay
    public const float LatencyTolerance = 0.25f;

    // * No more than two players for a started duel
    public const int MaxPlayers = 2;

    // * Duel property which determines the type of the room
    public const string RoomTypeCustomPropertyName = "RoomType";

    // * Most important metric of a player, up to this point!
    public const string MMRCustomPropertyName = "C0";

    // * Typed lobby for duels with MMR
    public const string RankedDuelTypedLobbyName = "RankedDuel";

    /// <summary>
    /// RankedDuelPanel switches this to SINGLEPLAYER on fallback, and scripts in the game scene
    /// branch on it.
    /// </summary>
    public static GAMEMODE GameMode { get; set; }

    public static bool IsDebugModeOn;

}

/// <summary>
/// SINGLEPLAYER (0) is the mode at start. ONLINEMULTIPLAYER is MULTIPLAYER under its older name.
/// </summary>
public enum GAMEMODE { SINGLEPLAYER, MULTIPLAYER, ONLINEMULTIPLAYER = MULTIPLAYER }

// * Value of the RoomTypeCustomPropertyName room property
public enum RoomType { RankedDuel, ChallengeDuelLobby, ChallengeDuel }

// * Event codes raised in a duel room; ChallengeDuelController uses the codes 0-2
public enum DuelEvents : byte { Synchronization = 3 }
