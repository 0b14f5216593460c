using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Searches for a ranked opponent within a widening rating window, creates a room of its own after
/// a delay, and falls back to singleplayer when no match starts in time.
/// </summary>
public class RankedDuelPanel : Photon.MonoBehaviour
{
    [SerializeField]
    private float singleplayerSearchTime;

    private FindingDuelScreen findingDuelScreen;

    [SerializeField]
    private AnimatorTriggerer findDuelAnimatorTriggerer;

    [SerializeField]
    private string menuSceneName;

    [SerializeField]
    private GameObject cancelDuelButton;

    [SerializeField]
    private TextBouncer findingDuelText;

    [SerializeField]
    private SoundObject soundSearching;

    [SerializeField]
    private SoundObject soundFound;

    [SerializeField]
    private AudioSource soundAS;

    // * Private Members
    // * Max MMR number allowed between two players
    [SerializeField]
    private int MMRRange = 50;

    private bool isGameReady;

    // * Will be set to True if there are no rooms for a client to join to
    private bool shouldCreateRoom;

    private void Awake()
    {
        findingDuelScreen = GetComponentInParent<FindingDuelScreen>();
        // An empty inspector field falls back to the default menu scene.
        if (menuSceneName == string.Empty)
        {
            menuSceneName = "MainMenu";
        }
    }
    public void Show()
    {
        gameObject.SetActive(true);

        // The flags are reset on every Show so a second search starts afresh.
        isGameReady = false;
        shouldCreateRoom = false;

        IEnumerator duelCoroutine = (ConnectionSettings.GameMode == GAMEMODE.SINGLEPLAYER) ?
            FindSingleplayerRankedDuelCoroutine() : FindMultiplayerRankedDuelCoroutine();

        if (findDuelAnimatorTriggerer != null)
        {
            findDuelAnimatorTriggerer.gameObject.SetActive(true);
        }

        StartCoroutine(duelCoroutine);

        if (soundAS != null && soundSearching != null && soundSearching.audioClip != null)
        {
            // * Set ranked duel scene (this) object as the one to play sound on
            soundAS.clip = soundSearching.audioClip;
            soundAS.loop = true;
            soundAS.Play();
        }
        else
        {
            SoundManager.PlayAudio(soundSearching, useMainAS: false);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);

        StopAllCoroutines();
        // Hiding stops the search and also drops the Photon connection.
        ConnectionManager.Disconnect();

        if (findDuelAnimatorTriggerer != null)
        {
            findDuelAnimatorTriggerer.gameObject.SetActive(false);
        }
    }

    public void CancelFindingDuel()
    {
        SoundManager.PlayAudio("CoTS_AcceptButton", useMainAS: false);

        ConnectionManager.Disconnect();
        SceneManager.LoadScene(menuSceneName);
    }

    // * Coroutines
    private IEnumerator FindSingleplayerRankedDuelCoroutine()
    {
        yield return new WaitForSeconds(singleplayerSearchTime);

        LoadSingleplayer();
    }

    private IEnumerator FindMultiplayerRankedDuelCoroutine()
    {
        // Both timers run next to the search: after 10 s a failed join creates a room instead, and
        // after SwitchToSingleplayerTimeout (30 s) singleplayer is loaded.
        StartCoroutine(CreateRoomTimeoutCoroutine());
        StartCoroutine(SingleplayerTimeoutCoroutine());

        // Connecting fires OnJoinedLobby, which begins the room search.
        ConnectionManager.Connect();

        // * Wait for game to be ready for starting
        while (!isGameReady)
        {
            yield return null;
        }

        LoadMultiplayer();
    }

    private IEnumerator CreateRoomTimeoutCoroutine()
    {
        yield return new WaitForSeconds(ConnectionSettings.FindDuelTimeout);

        // * If game is not ready to start after 10 seconds, it should mean that there are no rooms
        // to join to. In other words, client should create a room and wait for an opponent
        if (!isGameReady)
        {
            shouldCreateRoom = true;
        }
    }

    private IEnumerator SingleplayerTimeoutCoroutine()
    {
        yield return new WaitForSeconds(ConnectionSettings.SwitchToSingleplayerTimeout);

        if (!isGameReady)
        {
            LoadSingleplayer();
        }
    }

    // * Lobby Events
    private void OnJoinedLobby()
    {
        // The first search uses the inspector rating range, 50 by default.
        LookForAFittingRoom();
    }

    private void OnPhotonRandomJoinFailed()
    {
        // Each failed join retries after half a second, widening the window or creating a room.
        StartCoroutine(FindAnotherRoomWithDelay());
    }

    private void OnJoinedRoom()
    {
        CheckGameReadyConditions();
    }

    private void OnPhotonPlayerConnected()
    {
        CheckGameReadyConditions();
    }

    private IEnumerator FindAnotherRoomWithDelay()
    {
        yield return new WaitForSeconds(0.5f);

        if (!shouldCreateRoom)
        {
            // * Increase MMR Join threshold in case the client can't find a matching room
            // The threshold is increased only when there are rooms but not viable
            MMRRange += 10;
            LookForAFittingRoom();
        }
        else
        {
            CreateRoom();
        }
    }

    private void LookForAFittingRoom()
    {
        // * Lobby properties
        ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties = new ExitGames.Client.Photon.Hashtable()
        {
            { ConnectionSettings.RoomTypeCustomPropertyName, RoomType.RankedDuel }
        };
        // For a rating of 30 and range 50 the filter reads "C0 BETWEEN 0 AND 80"; the lower bound
        // is clamped at zero.
        string sqlLikeFilter = string.Format("{0} BETWEEN {1} AND {2}", 
            ConnectionSettings.MMRCustomPropertyName, Mathf.Max(PlayerMetaData.GetPlayerMMR() - MMRRange, 0), PlayerMetaData.GetPlayerMMR() + MMRRange);

        // Only rooms of type RankedDuel within the rating window in the SQL lobby match; a
        // maxPlayers of 0 does not filter by size.
        PhotonNetwork.JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers: 0, matchingType: MatchmakingMode.FillRoom,
            typedLobby: new TypedLobby(ConnectionSettings.RankedDuelTypedLobbyName, LobbyType.SqlLobby), sqlLobbyFilter: sqlLikeFilter);
    }

    private void CreateRoom()
    {
        // * Room properties
        ExitGames.Client.Photon.Hashtable customRoomProperties = new ExitGames.Client.Photon.Hashtable()
        {
            { ConnectionSettings.MMRCustomPropertyName, PlayerMetaData.GetPlayerMMR() },
            { ConnectionSettings.RoomTypeCustomPropertyName, RoomType.RankedDuel }
        };

        // Both keys are exposed to the lobby so the SQL filter of other clients can see them.
        string[] customRoomPropertiesForLobby =
        {
            ConnectionSettings.MMRCustomPropertyName,
            ConnectionSettings.RoomTypeCustomPropertyName
        };

        RoomOptions roomOptions = new RoomOptions()
        {
            MaxPlayers = ConnectionSettings.MaxPlayers,
            CustomRoomProperties = customRoomProperties,
            CustomRoomPropertiesForLobby = customRoomPropertiesForLobby
        };

        // A null name lets the server choose a unique room name.
        PhotonNetwork.CreateRoom(roomName: null, roomOptions: roomOptions, typedLobby: new TypedLobby(ConnectionSettings.RankedDuelTypedLobbyName, LobbyType.SqlLobby));
    }

    // * Connection-related Methods
    private void CheckGameReadyConditions()
    {
        // * If the room is ready to match (i.e. 2 players in the room) then open a match
        if (PhotonNetwork.room.PlayerCount == ConnectionSettings.MaxPlayers)
        {
            StartGame();
        }
    }

    private void StartGame()
    {
        isGameReady = true;
        // Closing the room keeps a third player from joining.
        PhotonNetwork.room.IsOpen = false;
    }

    private void LoadMultiplayer()
    {
        // * Load Game Screen
        LoadGameScene();

        // * Stop coroutines
        StopAllCoroutines();
    }

    private void LoadSingleplayer()
    {
        // Singleplayer drops the connection, including a half-filled room.
        ConnectionManager.Disconnect();

        ConnectionSettings.GameMode = GAMEMODE.SINGLEPLAYER;

        // * Load Game Screen
        LoadGameScene();

        // * Stop coroutines
        StopAllCoroutines();
    }

    private void LoadGameScene()
    {
        // * GUI
        if (findDuelAnimatorTriggerer != null)
        {
            findDuelAnimatorTriggerer.TriggerEnd();
        }

        if (cancelDuelButton != null)
        {
            cancelDuelButton.gameObject.SetActive(false);
        }

        if (findingDuelText != null)
        {
            findingDuelText.text = "Opponent found";
        }

        // * Prepare for the gameplay
        if (ConnectionSettings.GameMode == GAMEMODE.MULTIPLAYER)
        {
            // Incoming network messages are paused until CountdownSynchronization in the game
            // scene resumes them.
            PhotonNetwork.isMessageQueueRunning = false;
        }

        // * Load Game Screen
        findingDuelScreen.LoadGameScene();

        // * Audio
        if (soundAS != null)
        {
            soundAS.Stop();
        }

        SoundManager.PlayAudio(soundFound, useMainAS: false);
    }


}
