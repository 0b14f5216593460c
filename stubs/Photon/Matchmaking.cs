// Stand-in for Photon PUN (classic)'s room and match-making types (the match server is not rebuilt):
// Room, RoomOptions, TypedLobby/LobbyType, MatchmakingMode, RaiseEventOptions/ReceiverGroup.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public enum LobbyType { SqlLobby = 1 }

// FillRoom: the oldest open room that matches is joined first.
public enum MatchmakingMode { FillRoom }

public enum ReceiverGroup { All = 1 }

public class TypedLobby
{
	public string Name { get; set; }
	public LobbyType Type { get; set; }

	public TypedLobby() { }
	public TypedLobby(string name, LobbyType type)
	{
		Name = name;
		Type = type;
	}

	internal bool SameAs(TypedLobby other) => (Name ?? "") == (other.Name ?? "") && Type == other.Type;
}

public class RoomOptions
{
	public byte MaxPlayers { get; set; }
	public Hashtable CustomRoomProperties { get; set; }
	public string[] CustomRoomPropertiesForLobby { get; set; }
}

// Who gets a raised event: TargetActors (actor numbers) when set, else the Receivers group.
public class RaiseEventOptions
{
	public ReceiverGroup Receivers { get; set; }
	public int[] TargetActors { get; set; }
}

// A room kept by the in-process server. The local client sees the server's own object.
public class Room
{
	internal readonly List<PhotonPlayer> m_players = new List<PhotonPlayer>();
	internal readonly byte m_maxPlayers;
	internal readonly TypedLobby m_lobby;
	internal readonly string[] m_lobbyKeys;
	internal int m_nextActor = 1;

	internal Room(string name, RoomOptions options, TypedLobby lobby)
	{
		Name = name;
		m_lobby = lobby;
		m_maxPlayers = options?.MaxPlayers ?? 0;
		m_lobbyKeys = options?.CustomRoomPropertiesForLobby ?? new string[0];
		CustomProperties = new Hashtable();
		if (options?.CustomRoomProperties != null)
			foreach (var kv in options.CustomRoomProperties) CustomProperties[kv.Key] = kv.Value;
	}

	public string Name { get; }
	public int PlayerCount => m_players.Count;
	public bool IsOpen { get; set; } = true;
	public Hashtable CustomProperties { get; }

	internal bool IsFull => m_maxPlayers > 0 && m_players.Count >= m_maxPlayers;

	// The lobby (and so match-making) sees only the properties listed for it.
	internal bool TryGetLobbyProperty(object key, out object value)
	{
		value = null;
		return key is string k && m_lobbyKeys.Contains(k) && CustomProperties.TryGetValue(k, out value);
	}
}
