// Stand-in for the Photon match server (the server is not rebuilt): the rooms of this process,
// match-making, and the routing of events, RPCs and view data between the clients in a room.
// The local game is one client (PhotonNetwork); the "server side" API below lets the start and the
// tests act as other devices: connect a player, create or join a room, raise events, send view data and
// RPCs, leave, and read what that player received.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using UnityEngine;

// A message the server delivered to another device's player: a raised event (its code and Content), an RPC
// (code RpcEvent: the ViewId, MethodName and its parameters in Data) or view data (code ViewDataEvent: the ViewId
// and the values the view's observed components wrote, in Data).
public sealed class ServerMessage
{
	public const byte RpcEvent = 200, ViewDataEvent = 201;

	public int SenderId { get; internal set; }
	public byte EventCode { get; internal set; }
	public object Content { get; internal set; }
	public int ViewId { get; internal set; }
	public string MethodName { get; internal set; }
	public object[] Data { get; internal set; }
}

public static class PhotonServer
{
	// The server's answers to a failed join or create.
	internal const short GameIdAlreadyExists = 32766, GameFull = 32765, GameClosed = 32764,
		NoRandomMatchFound = 32760, GameDoesNotExist = 32758, InvalidOperation = -2;

	static readonly List<Room> s_rooms = new List<Room>();
	static readonly Dictionary<PhotonPlayer, List<ServerMessage>> s_inbox = new Dictionary<PhotonPlayer, List<ServerMessage>>();
	static readonly Regex s_between = new Regex(@"^\s*(\w+)\s+BETWEEN\s+(-?\d+(?:\.\d+)?)\s+AND\s+(-?\d+(?:\.\d+)?)\s*$", RegexOptions.IgnoreCase);

	// Rooms in the order they were created.
	public static IReadOnlyList<Room> Rooms => s_rooms;

	// A fresh server and a fresh local client: no rooms, no other players, disconnected.
	public static void Reset()
	{
		s_rooms.Clear();
		s_inbox.Clear();
		PhotonNetwork.ResetClient();
	}

	// Another device connects with this nickname.
	public static PhotonPlayer AddPlayer(string nickName)
	{
		var p = new PhotonPlayer(false, nickName);
		s_inbox[p] = new List<ServerMessage>();
		return p;
	}

	public static IReadOnlyList<ServerMessage> Received(PhotonPlayer player) => s_inbox[player];

	// Another device creates a room (leaving its current one); null when the name is taken.
	public static Room CreateRoom(PhotonPlayer player, string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		LeaveRoom(player);
		return Create(player, roomName, roomOptions, typedLobby, out Room room) == 0 ? room : null;
	}

	// Another device joins a room by name (leaving its current one); false when it is missing, closed or full.
	public static bool JoinRoom(PhotonPlayer player, string roomName)
	{
		LeaveRoom(player);
		return Join(player, Find(roomName)) == 0;
	}

	public static void LeaveRoom(PhotonPlayer player)
	{
		if (player.m_room != null) Leave(player);
	}

	// Routes an event from a player in a room: to TargetActors when set, else to the Receivers group.
	public static bool RaiseEvent(PhotonPlayer sender, byte eventCode, object content, RaiseEventOptions options)
	{
		Room room = sender.m_room;
		if (room == null) return false;
		IEnumerable<PhotonPlayer> to = options?.TargetActors != null ? room.m_players.Where(p => options.TargetActors.Contains(p.ID))
			: options?.Receivers == ReceiverGroup.All ? room.m_players : room.m_players.Where(p => p != sender);
		foreach (var p in to.ToList())
		{
			if (p.IsLocal) PhotonNetwork.Enqueue(() => PhotonNetwork.OnEventCall?.Invoke(eventCode, content, sender.ID));
			else s_inbox[p].Add(new ServerMessage { SenderId = sender.ID, EventCode = eventCode, Content = content });
		}
		return true;
	}

	// Another device sends the values its view with this id wrote in OnPhotonSerializeView.
	public static void SendViewData(PhotonPlayer sender, int viewID, params object[] data)
	{
		if (sender.m_room == null) return;
		foreach (var p in sender.m_room.m_players.Where(p => p != sender).ToList())
		{
			if (p.IsLocal) PhotonNetwork.Enqueue(() => FindView(viewID)?.Deserialize(data));
			else s_inbox[p].Add(new ServerMessage { SenderId = sender.ID, EventCode = ServerMessage.ViewDataEvent, ViewId = viewID, Data = data });
		}
	}

	// An RPC to the others in the sender's room (and the sender too, toSender), run on their view with this id;
	// another device sends its own this way.
	public static void SendRpc(PhotonPlayer sender, int viewID, string methodName, object[] parameters, bool toSender = false)
	{
		if (sender.m_room == null) return;
		foreach (var p in sender.m_room.m_players.Where(p => toSender || p != sender).ToList())
		{
			if (p.IsLocal)
				PhotonNetwork.Enqueue(() =>
				{
					PhotonView view = FindView(viewID);
					if (view == null) Debug.LogWarning("Received RPC \"" + methodName + "\" for view " + viewID + ", which does not exist here");
					else view.ExecuteRpc(methodName, parameters);
				});
			else s_inbox[p].Add(new ServerMessage { SenderId = sender.ID, EventCode = ServerMessage.RpcEvent, ViewId = viewID, MethodName = methodName, Data = parameters });
		}
	}

	static PhotonView FindView(int viewID) => UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == viewID);

	internal static Room Find(string roomName) => s_rooms.FirstOrDefault(r => r.Name == roomName);

	internal static short Create(PhotonPlayer player, string roomName, RoomOptions options, TypedLobby lobby, out Room room)
	{
		room = null;
		roomName = roomName ?? Guid.NewGuid().ToString();
		if (Find(roomName) != null) return GameIdAlreadyExists;
		room = new Room(roomName, options, lobby ?? new TypedLobby());
		s_rooms.Add(room);
		return Join(player, room);
	}

	// Adds the player to the room as its next actor; the others in the room are told.
	internal static short Join(PhotonPlayer player, Room room)
	{
		if (room == null) return GameDoesNotExist;
		if (!room.IsOpen) return GameClosed;
		if (room.IsFull) return GameFull;
		player.ID = room.m_nextActor++;
		player.m_room = room;
		room.m_players.Add(player);
		foreach (var p in room.m_players.Where(p => p.IsLocal && p != player))
			PhotonNetwork.Enqueue(() => Player.Broadcast("OnPhotonPlayerConnected", player));
		return 0;
	}

	// An empty room is closed down; the others in the room are told.
	internal static void Leave(PhotonPlayer player)
	{
		Room room = player.m_room;
		room.m_players.Remove(player);
		player.m_room = null;
		if (room.m_players.Count == 0) s_rooms.Remove(room);
		foreach (var p in room.m_players.Where(p => p.IsLocal))
			PhotonNetwork.Enqueue(() => Player.Broadcast("OnPhotonPlayerDisconnected", player));
	}

	// Random match: the oldest open room with space in the lobby whose lobby-listed properties equal
	// the expected ones and pass the SQL filter ("Cn BETWEEN a AND b").
	internal static short MatchRandom(Hashtable expected, byte expectedMaxPlayers, TypedLobby lobby, string sqlFilter, out Room match)
	{
		match = null;
		Match between = null;
		if (!string.IsNullOrEmpty(sqlFilter) && !(between = s_between.Match(sqlFilter)).Success) return InvalidOperation;
		lobby = lobby ?? new TypedLobby();
		foreach (Room room in s_rooms)
		{
			if (!room.IsOpen || room.IsFull || !room.m_lobby.SameAs(lobby)) continue;
			if (expectedMaxPlayers != 0 && room.m_maxPlayers != expectedMaxPlayers) continue;
			if (expected != null && expected.Any(kv => !room.TryGetLobbyProperty(kv.Key, out object v) || !Equals(v, kv.Value))) continue;
			if (between != null && !Between(room, between)) continue;
			match = room;
			return 0;
		}
		return NoRandomMatchFound;
	}

	static bool Between(Room room, Match m)
	{
		if (!room.TryGetLobbyProperty(m.Groups[1].Value, out object v) || !(v is IConvertible) || v is string) return false;
		double x = Convert.ToDouble(v, CultureInfo.InvariantCulture);
		return x >= double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) && x <= double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
	}
}
