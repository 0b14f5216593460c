using UnityEngine;

/// <summary>
/// Shares the heart-rate variability value: the owning client reads it locally and remote copies
/// receive it over the network.
/// </summary>
public class HRVWrapper : Photon.MonoBehaviour
{
    // * Public Properties
    public float HRV { get; private set; }

    // * Unity Methods
    private void OnGUI()
    {
        if (!ConnectionSettings.IsDebugModeOn)
        {
            return;
        }

        if (ConnectionSettings.GameMode != GAMEMODE.MULTIPLAYER)
        {
            return;
        }

        ShowDebugGUI();
    }

    private void Start()
    {
        if (ConnectionSettings.GameMode == GAMEMODE.MULTIPLAYER)
        {
            // * Add this wrapper to the observed components list
            photonView.ObservedComponents.Add(this);
        }
    }

    private void Update()
    {
        // * If this player is local player or is singleplayer
        if (ConnectionSettings.GameMode == GAMEMODE.SINGLEPLAYER || photonView.isMine)
        {
            // * Get HRV from HRVReader script
            HRV = HRVReader.GetHRVScore();
        }
    }

    // * Observable Interface Methods
    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The owner writes and everyone else reads; the value must go out as a float to match the
        // cast on receipt.
        if (stream.isWriting)
        {
            // * Send HRV to remote players
            stream.SendNext(HRV);
        }
        else
        {
            // * Receive HRV from local player
            HRV = (float)stream.ReceiveNext();
        }
    }

    private void ShowDebugGUI()
    {
        float x = 10f;
        // Remote labels are drawn 20 pixels lower so both labels stay visible.
        float offsetY = (!photonView.isMine) ? 20f : 0f;
        float y = 10f + offsetY;
        float width = 150f;
        float height = 20f;

        string label = (!photonView.isMine) ? "RemoteHRV: {0}" : "LocalHRV: {0}";
        GUI.Label(new Rect(x, y, width, height), string.Format(label, HRV));
    }
}
