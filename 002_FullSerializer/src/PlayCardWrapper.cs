/*
 * Plays a card so that every client resolves it the same way. PlayCard fixes a random seed, the
 * augments as JSON and a start time one latency tolerance ahead. In multiplayer it sends them
 * through the server to all clients, the sender included; in singleplayer it calls the handler
 * directly.
 */
using UnityEngine;

public class PlayCardWrapper : Photon.MonoBehaviour
{
    private CotSPlayerController playerController;

    // * Unity Methods
    private void Awake()
    {
        playerController = GetComponent<CotSPlayerController>();
    }

    public void PlayCard(CardBase selectedCard, bool isTargettingOpponent)
    {
        int randomSeed = GenerateRandomSeed();
        string augments = JsonUtility.ToJson(selectedCard.augments);
        float timeStamp = CotSGameController.S_GetCurrentTime() + ConnectionSettings.LatencyTolerance;

        if (ConnectionSettings.GameMode == GAMEMODE.MULTIPLAYER)
        {
            photonView.RPC("PlayCardRPC", PhotonTargets.AllViaServer, selectedCard.cardId, isTargettingOpponent, randomSeed, augments, PhotonNetwork.player.ID, timeStamp);
        }
        else
        {
            PlayCardRPC(selectedCard.cardId, isTargettingOpponent, randomSeed, augments);
        }
    }

    [PunRPC]
    private void PlayCardRPC(string cardID, bool isTargettingOpponent, int randomSeed, string augments = null, int remoteID = -1, float timeStamp = 0.0f)
    {
        AugmentStats augmentStats = JsonUtility.FromJson<AugmentStats>(augments);

        // Only the multiplayer call passes a timestamp, so singleplayer's default of 0 selects the
        // immediate OnCardPlayed path with remoteID -1.
        if (timeStamp != 0.0f)
        {
            StartCoroutine(
                playerController.OnCardPlayedWithTimestamp(cardID, isTargettingOpponent, randomSeed, augmentStats, remoteID, timeStamp));
        }
        else
        {
            playerController.OnCardPlayed(cardID, isTargettingOpponent, randomSeed, augmentStats, remoteID);
        }
    }

    private int GenerateRandomSeed()
    {
        return Random.Range(int.MinValue, int.MaxValue);
    }
}
