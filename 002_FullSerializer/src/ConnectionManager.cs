using UnityEngine;

public static class ConnectionManager
{
    /// <summary>
    /// Connects only when fully disconnected; when already connected and in a room it leaves the
    /// room, otherwise it does nothing.
    /// </summary>
    public static void Connect()
    {
        // * If not connected, connect to Photon server
        if (PhotonNetwork.connectedAndReady == false && PhotonNetwork.connected == false)
        {
            PhotonNetwork.ConnectUsingSettings("1.2.3");
            // The nickname is set after the connect call is issued.
            PhotonNetwork.playerName = PlayerMetaData.GetUsername();
        }
        // * If already in a room, leave it
        else if (PhotonNetwork.inRoom == true)
        {
            PhotonNetwork.LeaveRoom();
        }
    }

    public static void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }
}
