// Stand-in for Photon PUN (classic)'s PhotonPlayer (the match server is not rebuilt): one client in
// the in-process match server; ID is its actor number in the room it last joined (-1 before any).
public class PhotonPlayer
{
	internal Room m_room;

	internal PhotonPlayer(bool isLocal, string nickName)
	{
		IsLocal = isLocal;
		NickName = nickName;
	}

	public int ID { get; internal set; } = -1;
	public string NickName { get; set; }
	public bool IsLocal { get; }
}
