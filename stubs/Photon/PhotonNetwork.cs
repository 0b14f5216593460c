// Stand-in for Photon PUN (classic)'s PhotonNetwork (the match server is not rebuilt): the local
// client of the in-process match server (PhotonServer). Operations reach the server at once; its
// answers, events and RPCs wait in a queue that a hidden handler object dispatches on later frames,
// while isMessageQueueRunning. Callbacks go by name to every live MonoBehaviour, as PUN sends them.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	enum ClientState { Disconnected, Connecting, JoinedLobby, Joining, Joined, Leaving }

	public delegate void EventCallback(byte eventCode, object content, int senderId);

	// Receives the events raised in the room.
	public static EventCallback OnEventCall;

	static ClientState s_state;
	static readonly Queue<Action> s_queue = new Queue<Action>();
	static int s_epoch;
	static PhotonHandler s_handler;
	static float s_nextViewUpdate;
	const float SerializeInterval = 0.1f;

	public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, "");
	public static string playerName { get => player.NickName; set => player.NickName = value; }
	public static bool isMessageQueueRunning { get; set; } = true;

	public static bool connected => s_state >= ClientState.JoinedLobby;
	public static bool connectedAndReady => connected;
	public static bool inRoom => s_state == ClientState.Joined;
	public static Room room => inRoom ? player.m_room : null;
	public static PhotonPlayer[] playerList => inRoom ? player.m_room.m_players.OrderBy(p => p.ID).ToArray() : new[] { player };
	public static PhotonPlayer[] otherPlayers => playerList.Where(p => p != player).ToArray();

	// Connects to the master server, which puts the client in the default lobby (OnJoinedLobby).
	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (s_state != ClientState.Disconnected)
		{
			Debug.LogWarning("ConnectUsingSettings() only works when disconnected; state: " + s_state);
			return false;
		}
		s_state = ClientState.Connecting;
		Enqueue(() => { s_state = ClientState.JoinedLobby; Player.Broadcast("OnJoinedLobby"); });
		return true;
	}

	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter)
	{
		if (!ReadyForJoin("JoinRandomRoom")) return false;
		short code = PhotonServer.MatchRandom(expectedCustomRoomProperties, expectedMaxPlayers, typedLobby, sqlLobbyFilter, out Room match);
		Answer(code == 0 ? PhotonServer.Join(player, match) : code, "OnPhotonRandomJoinFailed");
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!ReadyForJoin("CreateRoom")) return false;
		Answer(PhotonServer.Create(player, roomName, roomOptions, typedLobby, out _), "OnPhotonCreateRoomFailed");
		return true;
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!ReadyForJoin("JoinOrCreateRoom")) return false;
		Room existing = PhotonServer.Find(roomName);
		Answer(existing != null ? PhotonServer.Join(player, existing) : PhotonServer.Create(player, roomName, roomOptions, typedLobby, out _), "OnPhotonJoinRoomFailed");
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!ReadyForJoin("JoinRoom")) return false;
		Answer(PhotonServer.Join(player, PhotonServer.Find(roomName)), "OnPhotonJoinRoomFailed");
		return true;
	}

	// Leaves the room and goes back to the master server and its lobby (OnJoinedLobby).
	public static bool LeaveRoom()
	{
		if (s_state != ClientState.Joined)
		{
			Debug.LogWarning("LeaveRoom() called while not in a room");
			return false;
		}
		PhotonServer.Leave(player);
		s_state = ClientState.Leaving;
		Enqueue(() => { s_state = ClientState.JoinedLobby; Player.Broadcast("OnJoinedLobby"); });
		return true;
	}

	// Leaves any room; what was still queued is dropped and OnDisconnectedFromPhoton follows.
	public static void Disconnect()
	{
		if (s_state == ClientState.Disconnected) return;
		if (player.m_room != null) PhotonServer.Leave(player);
		s_state = ClientState.Disconnected;
		ClearQueue();
		Enqueue(() => Player.Broadcast("OnDisconnectedFromPhoton"));
	}

	public static bool RaiseEvent(byte eventCode, object content, bool reliable, RaiseEventOptions options)
	{
		if (!inRoom)
		{
			Debug.LogWarning("RaiseEvent(" + eventCode + ") not sent: the client is not in a room");
			return false;
		}
		return PhotonServer.RaiseEvent(player, eventCode, content, options);
	}

	static bool ReadyForJoin(string op)
	{
		if (s_state == ClientState.JoinedLobby) return true;
		Debug.LogError(op + "() needs a connection to the master server outside a room; state: " + s_state);
		return false;
	}

	// The server's answer to a join or create: OnJoinedRoom, or the failure callback with {code, message}.
	static void Answer(short code, string failCallback)
	{
		s_state = ClientState.Joining;
		if (code == 0)
			Enqueue(() => { s_state = ClientState.Joined; Player.Broadcast("OnJoinedRoom"); });
		else
			Enqueue(() => { s_state = ClientState.JoinedLobby; Player.Broadcast(failCallback, (object)new object[] { code, "Operation failed, code " + code }); });
	}

	internal static void Enqueue(Action message)
	{
		if (s_handler == null)
		{
			var go = new GameObject("PhotonMono") { hideFlags = HideFlags.HideInHierarchy };
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_handler = go.AddComponent<PhotonHandler>();
		}
		s_queue.Enqueue(message);
	}

	static void ClearQueue()
	{
		s_queue.Clear();
		s_epoch++;
	}

	internal static void ResetClient()
	{
		ClearQueue();
		s_state = ClientState.Disconnected;
		player = new PhotonPlayer(true, "");
		OnEventCall = null;
		isMessageQueueRunning = true;
		s_nextViewUpdate = 0f;
	}

	// One frame of the client: what arrived before this frame is dispatched (it stops when the queue
	// is paused or dropped), then the owned views send their state at the serialization rate.
	internal static void Service()
	{
		int n = s_queue.Count, epoch = s_epoch;
		while (n-- > 0 && isMessageQueueRunning && epoch == s_epoch)
		{
			try { s_queue.Dequeue()(); }
			catch (Exception e) { Debug.LogException(e); }
		}
		if (!inRoom || !isMessageQueueRunning || Time.time < s_nextViewUpdate) return;
		s_nextViewUpdate = Time.time + SerializeInterval;
		foreach (var view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
			if (view.isMine) view.Serialize();
	}
}

// The hidden object that runs the client each frame.
sealed class PhotonHandler : MonoBehaviour
{
	void Update() => PhotonNetwork.Service();
}
