/*
 * In multiplayer, gives each player object a PhotonView at runtime whose view and owner IDs are
 * the Photon ID of the player it represents.
 */
using UnityEngine;

public class NetworkPlayer : Photon.MonoBehaviour
{
    private CotSPlayerController playerController;

    // * Unity Methods
    private void Awake()
    {
        playerController = GetComponent<CotSPlayerController>();

        if (ConnectionSettings.GameMode != GAMEMODE.MULTIPLAYER)
        {
            return;
        }

        SetupPhotonView();
    }

    private void SetupPhotonView()
    {
        gameObject.AddComponent<PhotonView>();

        photonView.viewID = CalculatePhotonViewID();
        photonView.ownerId = CalculatePhotonViewID();
        photonView.synchronization = ViewSynchronization.UnreliableOnChange;
        // An empty list that components such as HRVWrapper add themselves to in Start, which runs
        // after this Awake.
        photonView.ObservedComponents = new System.Collections.Generic.List<Component>();
    }

    private int CalculatePhotonViewID()
    {
        if (playerController.isMainPlayer)
        {
            return PhotonNetwork.player.ID;
        }

        // For the opponent's object, takes whichever of the first two listed players isn't local;
        // for example, the list [local 1, remote 2] gives 2.
        return !PhotonNetwork.playerList[0].IsLocal ?
            PhotonNetwork.playerList[0].ID : PhotonNetwork.playerList[1].ID;
    }
}
