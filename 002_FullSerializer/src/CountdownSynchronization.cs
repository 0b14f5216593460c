/*
 * Holds back the duel start until both clients have loaded the scene. Singleplayer starts at once.
 * In multiplayer, each client broadcasts a Synchronization event to every receiver, itself
 * included, and starts the game once it has counted MaxPlayers of them.
 */
using System.Collections;
using ExitGames.Client.Photon;
using UnityEngine;

public class CountdownSynchronization : MonoBehaviour
{
    private int synchronizedPlayersCount;
    private CotSGameController gameController;

    private void Awake()
    {
        gameController = GetComponent<CotSGameController>();

        synchronizedPlayersCount = 0;
    }

    private void Start()
    {
        if (ConnectionSettings.GameMode == GAMEMODE.SINGLEPLAYER)
        {
            gameController.InitStart();

            return;
        }

        PhotonNetwork.OnEventCall += OnEvent;
        // Resumes the message queue that RankedDuelPanel pauses before loading the game scene, so
        // queued network messages are dispatched again.
        PhotonNetwork.isMessageQueueRunning = true;

        StartCoroutine(SynchronizationCoroutine());
    }

    private void OnDestroy()
    {
        if (ConnectionSettings.GameMode == GAMEMODE.MULTIPLAYER)
        {
            PhotonNetwork.OnEventCall -= OnEvent;
        }
    }

    private IEnumerator SynchronizationCoroutine()
    {
        yield return null;

        RaiseSynchronizationEvent();;
    }

    private void RaiseSynchronizationEvent()
    {
        RaiseEventOptions raiseOptions = new RaiseEventOptions() { Receivers = ReceiverGroup.All };

        PhotonNetwork.RaiseEvent((byte)DuelEvents.Synchronization, content: null, reliable: true, options: raiseOptions);
    }

    private void OnEvent(byte eventCode, object content, int senderID)
    {
        if (eventCode == (byte)DuelEvents.Synchronization)
        {
            synchronizedPlayersCount++;

            // With two players, this client's own event plus the opponent's make 2; the equality
            // test keeps any later event from starting the game again.
            if (synchronizedPlayersCount == ConnectionSettings.MaxPlayers)
            {
                gameController.InitStart();
            }
        }
    }
}
